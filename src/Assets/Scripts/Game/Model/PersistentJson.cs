using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UniRx;

/// <summary>
/// A JSON file kept as one dictionary. The parts of the game read and write the dictionary in place; saving writes it whole.
/// A missing file loads as an empty root; a file that is not a JSON object throws.
/// </summary>
public class PersistentJson : IDisposable
{
    readonly string path;
    readonly object writeLock = new object();
    Subject<Unit> saving;

    public PersistentJson(string path)
    {
        this.path = path;
        Root = new Dictionary<string, object>();
    }

    public Dictionary<string, object> Root { get; private set; }

    public string Path { get { return path; } }

    public void LoadImmediate()
    {
        if (!File.Exists(path))
        {
            Root = new Dictionary<string, object>();
            return;
        }
        var root = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
        if (root == null)
        {
            throw new InvalidDataException(string.Format("{0} is not a JSON object", path));
        }
        Root = root;
    }

    /// <summary>Fires on the calling thread before each save serializes the root.</summary>
    public IObservable<Unit> ObserveSaving()
    {
        return saving ?? (saving = new Subject<Unit>());
    }

    public void SaveImmediate()
    {
        Write(Serialize());
    }

    /// <summary>Serializes now; writes the file on the scheduler.</summary>
    public void Save(IScheduler scheduler)
    {
        var text = Serialize();
        scheduler.Schedule(() => Write(text));
    }

    string Serialize()
    {
        if (saving != null)
        {
            saving.OnNext(Unit.Default);
        }
        return Json.Serialize(Root);
    }

    void Write(string text)
    {
        lock (writeLock)
        {
            var temp = path + ".tmp";
            File.WriteAllText(temp, text);
            File.Move(temp, path, true);
        }
    }

    public void Dispose()
    {
        if (saving != null)
        {
            saving.Dispose();
        }
    }
}
