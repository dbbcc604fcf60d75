// Stand-in for UnityEngine.Time: advanced by the frame loop (Engine.Tick).
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Equals deltaTime here; Unity's ignores Time.timeScale, which this stub lacks.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadedAt; } }
        public static int frameCount { get; private set; }
        static float levelLoadedAt;

        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void LevelLoaded() { levelLoadedAt = time; }
        internal static void Reset() { deltaTime = 0; time = 0; frameCount = 0; levelLoadedAt = 0; }
    }
}
