/*
 * Reads the whole file at once, as lines, from the path that ToFullPath resolves.
 */
using System.Collections.Generic;
using System.IO;

public static partial class StreamingAssetsReader {
    public static IEnumerable<string> ReadLines(string path) {
        return File.ReadAllLines(ToFullPath(path));
    }
}
