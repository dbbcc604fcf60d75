// Stand-in for UnityEngine.Object, Component, Behaviour, MonoBehaviour and GameObject: the scene's objects and their lifecycle.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// The type is written by its short name, as in "Player (GameObject)", where Unity writes
        /// the full name, as in "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return (name ?? "") + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj) Engine.ScheduleDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            // Called on a child, this stub marks the child's root to survive scene loads; Unity
            // keeps only root objects this way and only warns for a child.
            if (go) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Objects.ToArray().Where(go => go.activeInHierarchy)
                .SelectMany(go => go is T g ? new[] { g } : go.components.OfType<T>().Where(x => x).ToArray()).ToArray();
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Engine.Objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                var c = go.components.FirstOrDefault(x => type.IsInstanceOfType(x) && x);
                if (c != null) return c;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original);
            var t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return go.Clone();
            if (original is Component c) { var map = new Dictionary<Object, Object>(); c.gameObject.Clone(map); return map[c]; }
            var copy = (Object)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessageUpwards(string methodName, object value)
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components.ToArray())
                    Engine.Invoke(c, methodName, value);
        }
        internal bool awoken, started;
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            // Only disabling has an effect here: it sends OnDisable on an active object. Setting
            // enabled back to true sends nothing, where Unity calls OnEnable.
            set { if (isEnabled == value) return; isEnabled = value; if (!value && owner != null && owner.activeInHierarchy) Engine.Invoke(this, "OnDisable"); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { null }));
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.Routine == routine).ToArray()) co.Stop();
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopAllCoroutines() { foreach (var co in coroutines.ToArray()) co.Stop(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        /// <summary>A blank object (a blank prefab, its copies and their children, the host's blank scene): it holds, blank, the components and children that code takes from it.</summary>
        public bool isBlank { get; set; }
        /// <summary>Called once when the object is destroyed (UniRx's AddTo(GameObject) disposes on it).</summary>
        internal event Action Destroyed;
        internal void RaiseDestroyed() { var d = Destroyed; Destroyed = null; d?.Invoke(); }
        bool activeSelfValue = true;
        readonly Transform transformValue;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            transformValue = new Transform();
            Attach(transformValue);
            Engine.Objects.Add(this);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; }
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was && !activeInHierarchy) ForEachInHierarchy(c => { if (c is MonoBehaviour mb) mb.StopAllCoroutines(); if (c is Behaviour b && b.enabled && c.awoken) Engine.Invoke(c, "OnDisable"); });
            if (!was && activeInHierarchy) Engine.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            return Add(type, null);
        }

        /// <summary>On a blank object, the component of this type that code takes and does not find: the class the scene holds for it, filled as the scene builder fills fields, then woken.</summary>
        internal Component AddBlank(Type type)
        {
            if (!isBlank || !typeof(Component).IsAssignableFrom(type)) return null;
            type = Engine.BlankClass?.Invoke(this, type) ?? type;
            return type == null || type.IsAbstract ? null : Add(type, Engine.FillBlank);
        }
        Component Add(Type type, Action<Component> fill)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.BlankStrings(c);
            fill?.Invoke(c);
            if (activeInHierarchy) Engine.Awake(c);
            return c;
        }
        void Attach(Component c) { c.owner = this; components.Add(c); }

        /// <summary>Calls the method on every component of the object that has it, as Unity's SendMessage does.</summary>
        public void SendMessage(string methodName) { foreach (var c in components.ToArray()) if (!c.destroyed) Engine.Invoke(c, methodName); }
        /// <summary>
        /// Where no such component is found on a blank object, this stub creates one, and so do
        /// GetComponentInChildren and GetComponentInParent; Unity returns null instead.
        /// </summary>
        public T GetComponent<T>() { return (T)(object)(GetComponent(typeof(T)) ?? AddBlank(typeof(T))); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { var found = GetComponentsInChildren<T>(); return found.Length > 0 ? found[0] : (T)(object)AddBlank(typeof(T)); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.ToArray();
        }
        /// <summary>The object it is called on is searched even when inactive, as in Unity; below it, active children only unless includeInactive.</summary>
        void Collect<T>(List<T> found, bool includeInactive, bool top)
        {
            if (!top && !includeInactive && !activeSelf) return;
            found.AddRange(GetComponents<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive, false);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return (T)(object)AddBlank(typeof(T));
        }

        /// <summary>By name, or by a path of names ("parent/child"), as Unity's Find.</summary>
        public static GameObject Find(string name) { return FindAll(name).FirstOrDefault(); }
        /// <summary>Stand-in only (the host's NAME[i]): every active object that Find matches, in creation order.</summary>
        public static IEnumerable<GameObject> FindAll(string name) { return Engine.Objects.Where(o => o.activeInHierarchy && (o.name == name || name.Contains('/') && ("/" + o.Path).EndsWith("/" + name.TrimStart('/')))); }
        string Path { get { return transform.parent == null ? name : transform.parent.gameObject.Path + "/" + name; } }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// No tag is undefined in this stub, so an unknown tag gives null here, or an empty array
        /// below, where Unity throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return Engine.Objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.Objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray(); }

        internal void ForEachInHierarchy(Action<Component> action)
        {
            foreach (var c in components.ToArray()) action(c);
            foreach (var child in transform.children.ToArray()) child.gameObject.ForEachInHierarchy(action);
        }

        internal GameObject Clone(Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            var clone = CloneTree(map, null);
            clone.name = name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform)) Engine.RemapFields(c, map);
            if (clone.activeInHierarchy) Engine.AwakeHierarchy(clone);
            return clone;
        }
        GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
        {
            var clone = new GameObject(name) { tag = tag, layer = layer, activeSelfValue = activeSelfValue, isBlank = isBlank };
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.SetParent(parent, false);
            clone.transform.CopyFrom(transform);
            bool wasActive = clone.activeSelfValue;
            clone.activeSelfValue = false; // no Awake before the whole tree and its fields are copied
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var copy = Engine.CopySerialized(c);
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.CloneTree(map, clone.transform);
            clone.activeSelfValue = wasActive;
            return clone;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Routine;
        object waitingFor;
        float resumeAt;
        public bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Routine = routine; stack.Push(routine); }

        internal void Stop() { IsDone = true; stack.Clear(); owner.coroutines.Remove(this); }

        internal bool Waiting(bool endOfFrame)
        {
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.time < resumeAt;
                case WaitForEndOfFrame _: return !endOfFrame;
                case Coroutine co: return !co.IsDone;
                case AsyncOperation op: return !op.isDone;
                default: return endOfFrame;
            }
        }

        internal void Step()
        {
            while (!IsDone)
            {
                if (!owner || stack.Count == 0) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Stop(); Debug.LogException(e); return; }
                if (IsDone) return;
                if (!moved) { stack.Pop(); if (stack.Count == 0) { Stop(); return; } continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone starts true, so a coroutine that yields one never waits; in Unity it stays false
        /// until the operation completes.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
