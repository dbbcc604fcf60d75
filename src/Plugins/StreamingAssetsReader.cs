using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
public static partial class StreamingAssetsReader {
    public static string ReadAllText(string path) {
        return string.Join(string.Empty, ReadLines(path).ToArray());
    }

    private static string ToFullPath(string path) {
        return Path.Combine(Application.streamingAssetsPath, path);
    }
}
