// The start: plays the Unity editor's part in Play mode. It loads a scene by name, runs the frame loop in real time
// (about 30 frames a second) and hands each input line to the engine stand-in; end of input quits as Unity quits.
// Input: "N" clicks IMGUI control N, "N text" types into text field N, "tap" is one mouse click on the screen's middle,
// "click NAME" clicks the active object NAME or path a/b (NGUI's OnClick), "click NAME METHOD" also calls METHOD (no
// arguments) on it or else on its nearest parent that has it (the NGUI event binding that the scene file would hold), "type NAME text" sets the text of the NGUI input
// or label NAME, "pause"/"unpause" send OnApplicationPause(true/false) as a phone leaving/returning to the screen, "resume"
// unpauses after Debug.Break, "wait S" lets S seconds of frames run, an empty line redraws. After each line the host prints
// the last frame's IMGUI screen and the active NGUI labels that show text.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const float FrameSeconds = 1f / 30;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;

    static int Main(string[] args)
    {
        Engine.IsEditor = true;
        Engine.SceneLoader = Scenes.Load;
        SceneManager.LoadScene(args.Length > 0 ? args[0] : "DebugMenu");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        RunFrames(2);
        Print();
        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var line, (int)(FrameSeconds * 1000)))
            {
                Handle(line.Trim());
                Print();
            }
            else RunFrames(1);
        }
        Engine.Quit();
        return 0;
    }

    static void Handle(string line)
    {
        var parts = line.Split(' ', 2);
        if (line.Length == 0) return;
        if (parts[0] == "wait" && parts.Length == 2 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
        {
            RunFrames((int)Math.Ceiling(seconds / FrameSeconds));
            return;
        }
        if (line == "resume") { Engine.Paused = false; RunFrames(2); return; } // the editor's pause button, after Debug.Break
        if (line == "pause" || line == "unpause") { Engine.Pause(line == "pause"); RunFrames(2); return; } // the phone leaves / returns to the screen
        if (parts[0] == "type" && parts.Length == 2)
        {
            var at = parts[1].Split(' ', 2);
            var target = GameObject.Find(at[0]);
            var text = at.Length > 1 ? at[1] : "";
            if (target && target.GetComponent(typeof(UIInput)) is UIInput input) input.value = text; // the typed GetComponent would add a blank input
            else if (target && target.GetComponent(typeof(UILabel)) is UILabel label) label.text = text;
            else Console.WriteLine("? no active NGUI input or label '" + at[0] + "'");
            RunFrames(2);
            return;
        }
        if (line == "tap")
        {
            Input.Click(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            RunFrames(2);
            return;
        }
        if (parts[0] == "click" && parts.Length == 2)
        {
            var names = parts[1].Split(' ');
            var target = GameObject.Find(names[0]);
            if (target) { target.SendMessage("OnClick"); if (names.Length > 1) Bound(target.transform, names[1])?.SendMessage(names[1]); }
            else Console.WriteLine("? no active object '" + names[0] + "'");
            RunFrames(2);
            return;
        }
        if (int.TryParse(parts[0], out var number))
        {
            if (parts.Length == 2) ImGuiText.Type(number, parts[1]);
            else ImGuiText.Click(number);
            RunFrames(2);
            return;
        }
        Console.WriteLine("? input is: N | N text | tap | click NAME [METHOD] | type NAME text | pause | unpause | resume | wait S | (empty line)");
    }

    /// <summary>The object an NGUI binding of METHOD on this button calls: itself or its nearest parent with a component that has METHOD().</summary>
    static GameObject Bound(Transform t, string method)
    {
        for (; t != null; t = t.parent)
            if (t.gameObject.GetComponents<Component>().Any(c => c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)) return t.gameObject;
        return null;
    }

    /// <summary>Runs frames in real time, each with the time that passed since the last one.</summary>
    static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var wait = lastFrame + FrameSeconds - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            var now = clock.Elapsed.TotalSeconds;
            Engine.Tick((float)Math.Min(now - lastFrame, 0.25));
            lastFrame = now;
        }
    }

    static void Print()
    {
        Console.WriteLine("---- " + Engine.ActiveScene + (Engine.Paused ? " (paused by Debug.Break)" : ""));
        var imgui = ImGuiText.Render();
        if (imgui.Length > 0) Console.WriteLine(imgui);
        foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            if (label.enabled && !string.IsNullOrEmpty(label.text)) Console.WriteLine(label.name + ": " + label.text);
    }
}
