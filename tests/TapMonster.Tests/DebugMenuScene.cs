using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's DebugMenu scene in a data folder of its own, driven frame by frame through the IMGUI text.</summary>
public sealed class DebugMenuScene : IDisposable
{
    /// <summary>
    /// A fresh folder per instance, so no two scenes share a save.
    /// </summary>
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "tapmonster-" + Guid.NewGuid().ToString("N"));


    public DebugMenuScene(string scene = "DebugMenu")
    {
        // Set before the first Start, so the scene's save lands under DataPath, where the tests
        // look for game_model.
        Environment.SetEnvironmentVariable("TAPMONSTER_DATA", DataPath);
        Start(scene);
    }

    /// <summary>A new play session (the game's statics fresh, as the editor's domain reload makes them) on the scene.</summary>
    public void Start(string scene = "DebugMenu")
    {
        KillAppOnException.Disable();
        Engine.Reset();
        Engine.SceneLoader = Scenes.Load;
        SceneManager.LoadScene(scene);
        // Three frames let the loaded scene start before the first click reads the screen.
        Frames(3);
    }

    public GameModel Model { get { return GameModelContainer.FindWithTag().Model.Value; } }
    /// <summary>The text of the active NGUI label at this path ("headerViewPresenter/view/coin").</summary>
    public string Label(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }
    /// <summary>Sends an NGUI message (a click, or the event binding the scene file would hold) to the active object at this path.</summary>
    public void Send(string path, string message = "OnClick")
    {
        var target = GameObject.Find(path);
        // Unity's bool conversion is false for a missing or destroyed object, so the failure names
        // the path instead of throwing on SendMessage.
        Assert.True(target, "no active object " + path);
        target.SendMessage(message);
        // Two frames so the message's effects reach the model and the screen.
        Frames(2);
    }
    public string Screen { get { return ImGuiText.Render(); } }
    /// <summary>One mouse click on the middle of the screen, as the host's "tap", seen by the next frame.</summary>
    public void Tap() { Input.Click(new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f)); }

    /// <summary>
    /// Each frame advances game time by seconds, 1/30 s by default. A count of 0 runs none.
    /// </summary>
    public void Frames(int count, float seconds = 1f / 30)
    {
        for (int i = 0; i < count; i++) Engine.Tick(seconds);
    }

    /// <summary>Clicks the control with this label (or the first containing it) as a player would, and lets two frames run.</summary>
    public void Click(string label)
    {
        Assert.True(ImGuiText.Click(label), "no control '" + label + "' on:\n" + Screen);
        Frames(2);
    }

    /// <summary>Clicks the control with this label on the screen line that starts with row.</summary>
    public void Click(string row, string label)
    {
        // A missing row gives an empty line, so the match below fails and the assertion prints the
        // screen.
        var line = Screen.Split('\n').FirstOrDefault(l => l.StartsWith(row)) ?? "";
        // Matches "[index] label". The label is escaped so "+" and "(" are literal, and the first
        // control on the line whose label starts with it wins.
        var match = Regex.Match(line, @"\[(\d+)\] " + Regex.Escape(label));
        Assert.True(match.Success, "no control '" + label + "' on the line '" + row + "' of:\n" + Screen);
        ImGuiText.Click(int.Parse(match.Groups[1].Value));
        Frames(2);
    }

    public void Dispose()
    {
        Engine.Quit();
        // Quit runs first, so a failure while saving also shows up here.
        Assert.False(Engine.Paused, "an exception paused the game");
        // the data folder stays: the 10 s autosave may still be writing into it on the thread pool
    }
}
