// Stand-in for UnityEngine's built-in components (ParticleSystem, Animation, Animator, AudioSource, Camera, colliders, renderers): they hold their state; nothing is drawn or heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>No art holds particles: a system plays for `duration` seconds (0 unless set; at least the frame it started in), or until Stop when it loops.</summary>
    public sealed class ParticleSystem : Component
    {
        bool playing;
        float startedAt;
        int startFrame;
        [field: SerializeField] public float startSize { get; set; } = 1f;
        [field: SerializeField] public float duration { get; set; }
        [field: SerializeField] public bool loop { get; set; }
        public bool isPlaying { get { return playing && (loop || Time.frameCount == startFrame || Time.time - startedAt < duration); } }
        public void Play() { if (isPlaying) return; playing = true; startedAt = Time.time; startFrame = Time.frameCount; }
        public void Stop() { playing = false; }
        public void Clear() { } // there are no particles to remove
    }

    /// <summary>A clip of an Animation. No art holds the clip, so it lasts `length` seconds (0 unless set): a played clip plays in the frame it started and until time reaches length.</summary>
    public sealed class AnimationState
    {
        bool playing;
        float startedAt, heldTime;
        int startFrame = -1;
        internal AnimationState(string name) { this.name = name; }
        public string name { get; private set; }
        public float speed { get; set; } = 1f;
        public float length { get; set; }
        public float time
        {
            get { return playing ? (Time.time - startedAt) * speed : heldTime; }
            set { heldTime = value; startedAt = Time.time - (speed != 0f ? value / speed : 0f); }
        }
        internal bool isPlaying { get { return playing && (Time.frameCount == startFrame || time < length); } }
        internal void Play() { if (isPlaying) return; time = 0f; playing = true; startFrame = Time.frameCount; }
        internal void Stop() { playing = false; heldTime = 0f; }
    }

    /// <summary>Holds its clips by name (a clip is made on first use) and which of them plays; see AnimationState.</summary>
    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var state)) states[name] = state = new AnimationState(name);
                return state;
            }
        }
        public bool isPlaying { get { return states.Values.Any(s => s.isPlaying); } }
        public bool IsPlaying(string name) { return states.TryGetValue(name, out var s) && s.isPlaying; }
        public bool Play(string name)
        {
            foreach (var s in states.Values) if (s.name != name) s.Stop();
            this[name].Play();
            return true;
        }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void Rewind() { foreach (var s in states.Values) s.time = 0f; }
        public void Rewind(string name) { this[name].time = 0f; }
    }

    public class Animator : Behaviour
    {
        public string currentState { get; private set; }
        public void Play(string stateName) { currentState = stateName; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Plays silently: nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public bool mute { get; set; }
        public void Play() { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>An orthographic camera looking along +z: the screen's height spans 2 × orthographicSize world units around its position.</summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The camera on the object tagged "MainCamera", if any.</summary>
        public static Camera main { get { var go = GameObject.FindGameObjectWithTag("MainCamera"); return go ? go.GetComponent<Camera>() : null; } }
        [field: SerializeField] public float orthographicSize { get; set; } = 1f;
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var k = 2f * orthographicSize / Screen.height;
            return transform.position + new Vector3((position.x - Screen.width / 2f) * k, (position.y - Screen.height / 2f) * k, position.z);
        }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward); }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    }
    public class Collider2D : Behaviour { }
    public class CircleCollider2D : Collider2D
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
    }

    /// <summary>`material` is the renderer's own copy of sharedMaterial, made on first use, as in Unity.</summary>
    public class Renderer : Component
    {
        Material instance;
        [field: SerializeField] public Material sharedMaterial { get; set; }
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial) sharedMaterial = instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                return instance;
            }
            set { sharedMaterial = instance = value; }
        }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
}
