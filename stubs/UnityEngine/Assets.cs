// Stand-in for UnityEngine's assets (Material, Texture, Texture2D, TextAsset) and Resources: no art ships, so a load gives a blank placeholder of the asked type (a text asset that ships, its text).
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Material : Object
    {
        internal Material() { }
        public Material(Material source) { name = source.name; renderQueue = source.renderQueue; }
        public int renderQueue { get; set; } = -1;
        public void SetTextureOffset(string propertyName, Vector2 offset) { } // nothing is drawn
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Keeps its size only; LoadImage reads the size from PNG or JPEG data.</summary>
    public sealed class Texture2D : Texture
    {
        Texture2D() : this(2, 2, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        public void ReadPixels(Rect source, int destX, int destY) { } // nothing is rendered to read
        public void Apply() { }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { width = BigEndian(data, 16, 4); height = BigEndian(data, 20, 4); return true; }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
            {
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                { height = BigEndian(data, i + 5, 2); width = BigEndian(data, i + 7, 2); return true; }
            }
            return false;
        }
        static int BigEndian(byte[] d, int at, int count) { int v = 0; for (int i = 0; i < count; i++) v = v << 8 | d[at + i]; return v; }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; private set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>
    /// Makes blanks (missing art is a blank placeholder): Load(path, type) gives a blank of that type (a GameObject or component
    /// on a blank prefab kept out of the scene), the same one for the same path until UnloadUnusedAssets; Load(path) a blank of
    /// the type its caller casts the result to, else a blank prefab. A TextAsset whose file ships (Resources/PATH.txt beside
    /// the build) gives that file's text.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> blanks = new Dictionary<(string, Type), Object>();
        static GameObject shelf;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object Load(string path)
        {
            return Load(path, CastType(new StackFrame(1).GetMethod()) ?? typeof(GameObject));
        }
        public static Object Load(string path, Type type)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (type == typeof(TextAsset) && File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            if (blanks.TryGetValue((path, type), out var blank) && blank) return blank;
            return blanks[(path, type)] = Blank(Path.GetFileName(path), type);
        }
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type) }; }
        public static AsyncOperation UnloadUnusedAssets() { blanks.Clear(); return new AsyncOperation(); }

        static Object Blank(string name, Type type)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = Prefab(name);
                return type == typeof(GameObject) ? go : go.GetComponent(type) ?? go.AddBlank(type);
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>The type that the calling method casts Load(path)'s result to (castclass right after the call), read from its IL.</summary>
        static Type CastType(MethodBase caller)
        {
            var il = caller?.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            for (int i = 0; i + 10 <= il.Length; i++)
            {
                if (il[i] != 0x28 || il[i + 5] != 0x74) continue; // call Load; castclass T
                try
                {
                    if (caller.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1)) is MethodInfo m && m.DeclaringType == typeof(Resources) && m.Name == "Load" && m.GetParameters().Length == 1)
                        return caller.Module.ResolveType(BitConverter.ToInt32(il, i + 6));
                }
                catch (ArgumentException) { }
            }
            return null;
        }

        /// <summary>A blank prefab: a GameObject kept under an inactive holder outside the scene, so it never wakes and is never found; Instantiate gives live copies.</summary>
        internal static GameObject Prefab(string name)
        {
            if (!shelf) { shelf = new GameObject("Resources"); Engine.Objects.Remove(shelf); shelf.SetActive(false); }
            var go = new GameObject(name) { isBlank = true };
            Engine.Objects.Remove(go);
            go.transform.SetParent(shelf.transform, false);
            return go;
        }
    }
}
