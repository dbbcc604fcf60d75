/*
 * Holds a JSON file as a dictionary, Root, that callers edit in place. Both save methods raise the
 * saving notification before serializing, so subscribers can still change Root. They differ only
 * in when the text reaches disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UniRx;

/// <summary>
/// 一つの辞書として保持するJSONファイル（保存時は全体を書き込む）
/// ファイルが無ければ空の辞書、JSONオブジェクトでなければ例外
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
        // An array, scalar or null root fails the as-cast and throws below, leaving the old Root
        // in place.
        var root = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
        if (root == null)
        {
            throw new InvalidDataException(string.Format("{0} is not a JSON object", path));
        }
        Root = root;
    }

    /// <summary>
    /// 保存でシリアライズする直前に呼び出し元のスレッドで通知
    /// </summary>
    public IObservable<Unit> ObserveSaving()
    {
        return saving ?? (saving = new Subject<Unit>());
    }

    public void SaveImmediate()
    {
        Write(Serialize());
    }

    /// <summary>
    /// すぐにシリアライズし、ファイルへの書き込みはスケジューラ上で行う
    /// </summary>
    public void Save(IScheduler scheduler)
    {
        // Edits to Root after this call don't reach the scheduled write.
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
        // The lock keeps two scheduled writes from using the .tmp file at once. Moving it over
        // with overwrite replaces the target only once the whole text is written.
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
