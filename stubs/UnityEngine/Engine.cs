// Stand-in for the Unity player loop: the host (or a test) drives it; it calls the components' messages in Unity's order.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Fired once a frame, in the Update phase (UniRx's EveryUpdate runs on it).</summary>
        public static event Action Updating;
        /// <summary>Fired once a frame after LateUpdate, before OnGUI (the frame-based operators of UniRx run on it).</summary>
        public static event Action LateUpdating;
        /// <summary>Fired after each frame's OnGUI pass; the host renders IMGUI then.</summary>
        public static event Action FrameEnded;
        /// <summary>Loads a scene by name (set by the host); returns false when the host does not hold that scene.</summary>
        public static Func<string, bool> SceneLoader;
        public static string ActiveScene = "";
        /// <summary>True while Debug.Break() has paused the loop, as the editor pauses.</summary>
        public static bool Paused;
        public static bool IsEditor = true;
        /// <summary>Set by the host: the class its scene holds for a type that code takes from a blank object (null: the type itself).</summary>
        public static Func<GameObject, Type, Type> BlankClass;
        /// <summary>Set by the host: fills a component made on a blank object as its scene builder fills serialized fields.</summary>
        public static Action<Component> FillBlank;

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Tick(float deltaTime)
        {
            if (Paused) return;
            Time.Advance(deltaTime);
            var all = LiveBehaviours();
            foreach (var c in all) if (!c.started && c.awoken && Live(c)) { c.started = true; Invoke(c, "Start"); }
            foreach (var c in all) if (c.started && Live(c)) Invoke(c, "Update");
            Updating?.Invoke();
            StepCoroutines(false);
            foreach (var c in all) if (c.started && Live(c)) Invoke(c, "LateUpdate");
            LateUpdating?.Invoke();
            GUI.BeginFrame();
            foreach (var c in all) if (c.started && Live(c)) Invoke(c, "OnGUI");
            GUI.EndFrame();
            FrameEnded?.Invoke();
            StepCoroutines(true);
            Input.EndFrame();
            FlushDestroy(false);
        }

        /// <summary>Quits as Unity quits: OnApplicationQuit on every component, then OnDestroy.</summary>
        public static void Quit()
        {
            foreach (var c in LiveBehaviours()) Invoke(c, "OnApplicationQuit");
            foreach (var go in Objects.ToArray()) DestroyNow(go);
            Objects.Clear();
            pendingDestroy.Clear();
        }

        /// <summary>The phone's pause: OnApplicationPause(paused) on the live components, as the app leaves (true) or returns to (false) the screen.</summary>
        public static void Pause(bool paused) { foreach (var c in LiveBehaviours()) if (Live(c)) Invoke(c, "OnApplicationPause", paused); }

        /// <summary>Clears the scene without quitting (tests start from an empty world).</summary>
        public static void Reset()
        {
            Quit();
            Updating = null; LateUpdating = null; FrameEnded = null;
            Paused = false;
            Time.Reset();
        }

        internal static bool LoadScene(string name)
        {
            foreach (var go in Objects.ToArray()) if (go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            // The old objects are destroyed at once, even when the host does not hold the scene.
            // Unity loads on the next frame and keeps the current scene when it cannot load.
            if (SceneLoader == null || !SceneLoader(name)) { Debug.LogWarning("Scene '" + name + "' is not held by the host: not loaded"); return false; }
            ActiveScene = name;
            Time.LevelLoaded();
            return true;
        }

        static bool Live(Component c) { return !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled); }
        static List<Component> LiveBehaviours() { return Objects.ToArray().SelectMany(o => o.components.ToArray()).Where(c => c is MonoBehaviour && !c.destroyed).ToList(); }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var mb in LiveBehaviours().Cast<MonoBehaviour>())
                foreach (var co in mb.coroutines.ToArray())
                    if (!co.IsDone && mb.gameObject.activeInHierarchy && !co.Waiting(endOfFrame)) co.Step();
        }

        /// <summary>As a component becomes active: Awake the first time, then OnEnable each time.</summary>
        internal static void Awake(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (!c.awoken) { c.awoken = true; Invoke(c, "Awake"); }
            if (mb.enabled) Invoke(c, "OnEnable");
        }
        internal static void AwakeHierarchy(GameObject go) { go.ForEachInHierarchy(c => { if (c.gameObject.activeInHierarchy) Awake(c); }); }

        internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }
        static void FlushDestroy(bool all)
        {
            foreach (var p in pendingDestroy.ToArray())
                if (all || p.Value <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
        }
        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.destroyed = true;
                go.RaiseDestroyed();
                go.transform.SetParent(null, false);
                Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c.awoken) Invoke(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        /// <summary>Calls a Unity message on a component if its class declares it (public or not, as Unity finds them).</summary>
        internal static void Invoke(Component c, string message, object arg = null)
        {
            var m = FindMethod(c.GetType(), message);
            if (m == null) return;
            var ps = m.GetParameters();
            try
            {
                var result = m.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
                if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var found)) return found;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                return methods[(type, name)] = found;
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized) yield return f;
        }

        /// <summary>Serialized string fields are "", never null, as Unity deserializes them.</summary>
        internal static void BlankStrings(Component c)
        {
            if (c is MonoBehaviour)
                foreach (var f in SerializedFields(c.GetType())) if (f.FieldType == typeof(string) && f.GetValue(c) == null) f.SetValue(c, "");
        }

        /// <summary>Instantiate's copy: a new component with the original's serialized fields, as Unity copies them.</summary>
        internal static Component CopySerialized(Component original)
        {
            var copy = (Component)Activator.CreateInstance(original.GetType(), true);
            // Field values are copied as they are, so a list or serializable-class field is shared
            // with the original. Unity's Instantiate copies those by value.
            foreach (var f in SerializedFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
            return copy;
        }

        /// <summary>After Instantiate: fields that pointed into the original hierarchy point into the copy, as Unity does.</summary>
        internal static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                // Only single references and Object arrays are redirected here. Unity also
                // redirects references held in lists.
                if (f.GetValue(c) is Object v && map.TryGetValue(v, out var mapped)) f.SetValue(c, mapped);
                else if (f.GetValue(c) is Object[] a)
                {
                    var copy = (Object[])a.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy[i] is Object e && map.TryGetValue(e, out var m)) copy[i] = m;
                    f.SetValue(c, copy);
                }
            }
        }
    }
}
