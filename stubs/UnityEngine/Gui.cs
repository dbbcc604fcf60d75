// Stand-in for Unity's IMGUI (GUI, GUILayout, GUIStyle, GUILayoutOption): each frame's controls are recorded in draw order and shown as text by ImGuiText.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class GUIStyle
    {
        public GUIStyle(string name) { this.name = name; }
        public string name { get; set; }
        public static implicit operator GUIStyle(string name) { return new GUIStyle(name); }
    }

    public sealed class GUILayoutOption { internal GUILayoutOption() { } }

    /// <summary>State (enabled, color, matrix) is reset at the start of each frame's OnGUI pass, which the engine brackets with BeginFrame/EndFrame.</summary>
    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static bool Button(Rect position, string text) { return ImGuiText.Button(text); }

        internal static void BeginFrame() { enabled = true; color = Color.white; matrix = Matrix4x4.identity; ImGuiText.BeginFrame(); }
        internal static void EndFrame() { ImGuiText.EndFrame(); }
    }

    /// <summary>Layout is not computed (areas and scroll views only bracket); horizontal groups put their controls on one text line.</summary>
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { ImGuiText.Label(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return ImGuiText.Button(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return ImGuiText.Toggle(value, text); }
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return ImGuiText.SelectionGrid(selected, texts, xCount); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { ImGuiText.BeginGroup(); }
        public static void EndHorizontal() { ImGuiText.EndGroup(); }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    /// <summary>
    /// The IMGUI screen as text (stand-in only, for the host and tests). Render() shows the last finished frame, one control a line
    /// (a horizontal group's controls, and each row of a selection grid, share a line): buttons "[7] text", toggles "[8] [x] text",
    /// grid options "[3] (o) text", disabled controls end in " (off)", labels are unnumbered.
    /// Controls are numbered in draw order, so identical frames number alike. Click acts on the next frame.
    /// </summary>
    public static class ImGuiText
    {
        enum Kind { Label, Button, Toggle, GridOption }
        sealed class Entry { public Kind Kind; public string Text; public bool Enabled, Value; public int Number, Line; }

        static readonly object gate = new object();
        static List<Entry> frame = new List<Entry>(), last = new List<Entry>();
        static Dictionary<int, string> pending = new Dictionary<int, string>(), active = new Dictionary<int, string>();
        static int numbers, lines, depth, groupLine;

        public static string Render()
        {
            lock (gate)
            {
                var sb = new StringBuilder();
                int previousLine = -1;
                foreach (var e in last)
                {
                    if (previousLine >= 0) sb.Append(e.Line != 0 && e.Line == previousLine ? "  " : "\n");
                    sb.Append(Show(e));
                    previousLine = e.Line;
                }
                return sb.ToString();
            }
        }

        /// <summary>In the next frame, control N is clicked: a button returns true once, a toggle returns the flipped value, a grid option is chosen.</summary>
        public static void Click(int number) { lock (gate) pending[number] = null; }
        /// <summary>Clicks the first numbered control of the last frame whose text is label, else the first that contains it; false if none.</summary>
        public static bool Click(string label)
        {
            lock (gate)
            {
                var numbered = last.Where(e => e.Number > 0).ToList();
                var found = numbered.FirstOrDefault(e => e.Text == label) ?? numbered.FirstOrDefault(e => e.Text.Contains(label));
                if (found == null) return false;
                pending[found.Number] = null;
                return true;
            }
        }

        static string Show(Entry e)
        {
            string shown;
            switch (e.Kind)
            {
                case Kind.Label: return e.Text;
                case Kind.Toggle: shown = (e.Value ? "[x] " : "[ ] ") + e.Text; break;
                case Kind.GridOption: shown = (e.Value ? "(o) " : "( ) ") + e.Text; break;
                default: shown = e.Text; break;
            }
            return "[" + e.Number + "] " + shown + (e.Enabled ? "" : " (off)");
        }

        internal static void BeginFrame()
        {
            lock (gate) { active = pending; pending = new Dictionary<int, string>(); }
            frame = new List<Entry>();
            numbers = 0; depth = 0; groupLine = 0;
        }
        internal static void EndFrame() { lock (gate) { last = frame; active = new Dictionary<int, string>(); } }

        internal static void BeginGroup() { if (depth++ == 0) groupLine = ++lines; }
        internal static void EndGroup() { if (depth > 0 && --depth == 0) groupLine = 0; }

        static Entry Add(Kind kind, string text, bool value = false, int line = 0)
        {
            var e = new Entry { Kind = kind, Text = (text ?? "").Replace("\r", "").Replace('\n', ' '), Enabled = GUI.enabled, Value = value, Line = line != 0 ? line : groupLine };
            if (kind != Kind.Label) e.Number = ++numbers;
            frame.Add(e);
            return e;
        }
        static bool Take(Entry e, out string typed)
        {
            typed = null;
            if (!e.Enabled || !active.TryGetValue(e.Number, out typed)) return false;
            active.Remove(e.Number);
            return true;
        }

        internal static void Label(string text) { Add(Kind.Label, text); }
        internal static bool Button(string text) { return Take(Add(Kind.Button, text), out _); }
        internal static bool Toggle(bool value, string text) { return Take(Add(Kind.Toggle, text, value), out _) ? !value : value; }
        internal static int SelectionGrid(int selected, string[] texts, int xCount)
        {
            int result = selected, line = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                if (groupLine == 0 && i % Math.Max(1, xCount) == 0) line = ++lines;
                if (Take(Add(Kind.GridOption, texts[i], i == selected, groupLine != 0 ? groupLine : line), out _)) result = i;
            }
            return result;
        }
    }
}
