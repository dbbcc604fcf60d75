// Stand-in for UnityEngine.SceneManagement and UnityEngine.Assertions, and the empty namespaces UnityEngine.UI, .Events and .SocialPlatforms (only imported by the code).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Scenes are loaded by the host (Engine.SceneLoader) at once; a scene the host does not hold is reported and not loaded.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveScene }; }
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { Engine.LoadScene(sceneName); return new AsyncOperation(); }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions;
    }
}

namespace UnityEngine.UI { static class NamespacePlaceholder { } }
namespace UnityEngine.Events { static class NamespacePlaceholder { } }
namespace UnityEngine.SocialPlatforms { static class NamespacePlaceholder { } }
