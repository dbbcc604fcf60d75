// The start: plays the Unity editor's part in Play mode. It loads a scene by name, runs the frame loop in real time
// (about 30 frames a second) and hands each input line to the engine stand-in; end of input quits as Unity quits.
// Input: "N" clicks IMGUI control N, "tap" is one mouse click on the screen's middle,
// "click NAME" clicks the active object NAME or path a/b (NGUI's OnClick; NAME[i] is the i-th of that name), "click NAME
// METHOD" also sends METHOD to it or its nearest parent that has it (the NGUI event binding that the scene file would
// hold; "?" when none has it), "type NAME text" sets the text of the NGUI input or label NAME, "pause"/"unpause" send
// OnApplicationPause (true/false) as a phone leaving/returning to the screen (no frame runs between them), "resume"
// unpauses after Debug.Break, "wait S" lets S seconds of frames run, an empty line redraws. After each line the host
// prints the last frame's IMGUI screen and the active NGUI labels that show text.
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
    static double lastFrame, lastTick;
    static bool away; // between "pause" and "unpause": the phone gives the game no frames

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
        if (line == "pause" || line == "unpause") { away = line == "pause"; Engine.Pause(away); RunFrames(2); return; } // the phone leaves / returns to the screen
        if (parts[0] == "type" && parts.Length == 2)
        {
            var at = parts[1].Split(' ', 2);
            var target = Find(at[0]);
            var text = at.Length > 1 ? at[1] : "";
            var input = target ? target.GetComponent(typeof(UIInput)) as UIInput : null;
            var label = target ? target.GetComponent(typeof(UILabel)) as UILabel : null;
            if (input) input.value = text;
            if (label) label.text = text;
            if (!input && !label) Console.WriteLine("? no active NGUI input or label '" + at[0] + "'");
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
            var target = Find(names[0]);
            if (target) { target.SendMessage("OnClick"); if (names.Length > 1) Bound(target, names[1])?.SendMessage(names[1]); }
            else Console.WriteLine("? no active object '" + names[0] + "'");
            RunFrames(2);
            return;
        }
        if (int.TryParse(line, out var number))
        {
            ImGuiText.Click(number);
            RunFrames(2);
            return;
        }
        Console.WriteLine("? input is: N | tap | click NAME [METHOD] | type NAME text | pause | unpause | resume | wait S | (empty line)");
    }

    /// <summary>The active object NAME or path a/b, as GameObject.Find; NAME[i] is the i-th of them (the cells of a list share a name).</summary>
    static GameObject Find(string name)
    {
        var indexed = System.Text.RegularExpressions.Regex.Match(name, @"^(.+)\[(\d+)\]$");
        if (!indexed.Success) return GameObject.Find(name);
        return GameObject.FindAll(indexed.Groups[1].Value).ElementAtOrDefault(int.Parse(indexed.Groups[2].Value));
    }
    /// <summary>The object an NGUI button's METHOD binding targets: the button's own, or the nearest parent that has METHOD.</summary>
    static GameObject Bound(GameObject button, string method)
    {
        for (var t = button.transform; t != null; t = t.parent)
            if (t.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)) return t.gameObject;
        Console.WriteLine("? no object on '" + button.name + "' or its parents has " + method);
        return null;
    }

    /// <summary>Runs frames in real time, each with the time that passed since the last one (at most 0.25 s); while away, the time passes with no frame.</summary>
    static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var wait = lastFrame + FrameSeconds - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            var now = clock.Elapsed.TotalSeconds;
            lastFrame = now;
            if (away) continue;
            Engine.Tick((float)Math.Min(now - lastTick, 0.25));
            lastTick = now;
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
