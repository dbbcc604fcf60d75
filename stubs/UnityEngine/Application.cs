// Stand-in for UnityEngine's static services: Application, PlayerPrefs (a JSON file), Screen, SystemInfo, WWW, Physics, Physics2D.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        [ThreadStatic] static bool raising;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (raising) return; // a handler that logs does not call itself again
            raising = true;
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            finally { raising = false; }
        }

        public static bool isEditor { get { return Engine.IsEditor; } }
        /// <summary>The folder named by TAPMONSTER_DATA, else ./save; absolute, created when read.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("TAPMONSTER_DATA");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "save" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        /// <summary>Set by the host or a test; reachable unless told otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void OpenURL(string url) { Console.Error.WriteLine("[Application.OpenURL] " + url); }
    }

    /// <summary>Kept in playerprefs.json in persistentDataPath (re-read when that folder changes) and written on every change and on Save.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static Store store;
        static string file;

        static Store Current
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (path != file)
                {
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options) ?? new Store() : new Store();
                    file = path;
                }
                return store;
            }
        }

        public static bool HasKey(string key) { var s = Current; return s.Ints.ContainsKey(key) || s.Strings.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Current.Ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Current.Strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Without(key).Ints[key] = value; Save(); }
        public static void SetString(string key, string value) { Without(key).Strings[key] = value ?? ""; Save(); }
        public static void Save() { var s = Current; File.WriteAllText(file, JsonSerializer.Serialize(s, options)); }

        static Store Without(string key) { var s = Current; s.Ints.Remove(key); s.Strings.Remove(key); return s; }
    }

    /// <summary>Size set by the host (default 640 × 1136, a portrait phone).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Desktop (" + RuntimeInformation.ProcessArchitecture + ")"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    public class WWW
    {
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    /// <summary>No 3D collider is simulated: raycasts miss.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default(RaycastHit); return false; }
    }

    /// <summary>The 2D colliders are circles: a point overlaps the enabled, active one whose radius (times scale) holds it.</summary>
    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Object.FindObjectsOfType<CircleCollider2D>().FirstOrDefault(c => c.enabled
                && ((Vector3)(Vector2)(c.transform.position - (Vector3)point)).magnitude <= c.radius * Math.Max(Math.Abs(c.transform.lossyScale.x), Math.Abs(c.transform.lossyScale.y)));
        }
    }
}
