// Stand-in for MiniJSON's Json.Deserialize/Serialize, handing on to System.Text.Json and keeping MiniJSON's object model.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    /// <summary>
    /// JSON objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long (double when too
    /// large), other numbers double, and strings, true/false and null themselves.
    /// </summary>
    public static class Json
    {
        /// <summary>Returns null for null or invalid JSON, as MiniJSON does (the callers test for null).</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(Read(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    var raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out var l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        /// <summary>
        /// Compact JSON: dictionaries (keys by ToString) as objects, other enumerables as arrays, numbers as numbers
        /// (floating ones round-trip, NaN and infinities as null), everything else (enums, chars, ...) as its ToString().
        /// </summary>
        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(writer, obj);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object obj)
        {
            switch (obj)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in dict) { w.WritePropertyName(entry.Key.ToString()); Write(w, entry.Value); }
                    w.WriteEndObject();
                    break;
                case IEnumerable<KeyValuePair<string, object>> pairs: // UniRx's ReactiveDictionary, a dictionary too
                    w.WriteStartObject();
                    foreach (var pair in pairs) { w.WritePropertyName(pair.Key); Write(w, pair.Value); }
                    w.WriteEndObject();
                    break;
                case IEnumerable items:
                    w.WriteStartArray();
                    foreach (var item in items) Write(w, item);
                    w.WriteEndArray();
                    break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteNumberValue(Convert.ToInt64(obj)); break;
                case ulong u: w.WriteNumberValue(u); break;
                case decimal m: w.WriteNumberValue(m); break;
                case float f: if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue(); break;
                case double d: if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNullValue(); break;
                default: w.WriteStringValue(Convert.ToString(obj, CultureInfo.InvariantCulture)); break;
            }
        }
    }
}
