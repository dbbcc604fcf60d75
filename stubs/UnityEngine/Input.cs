// Stand-in for UnityEngine.Input: the host (or a test) hands in clicks; they last one frame, as Unity's "down" states do.
namespace UnityEngine
{
    public enum TouchPhase { Began }
    public struct Touch { public TouchPhase phase { get; set; } public Vector2 position { get; set; } }

    public static class Input
    {
        static bool mouseDown;
        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        /// <summary>One click of the editor's mouse at a screen position, seen by the next frame.</summary>
        public static void Click(Vector3 position) { mousePosition = position; mouseDown = true; }
        internal static void EndFrame() { mouseDown = false; }
    }
}
