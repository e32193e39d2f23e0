// Stand-in for UnityEngine's PlayerPrefs: key/value settings kept in a JSON file
// ($PLAYERPREFS_PATH, else PlayerPrefs.json in the working directory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, int> ints;
        static Dictionary<string, float> floats;
        static Dictionary<string, string> strings;

        static string FilePath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                return string.IsNullOrEmpty(p) ? Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json") : p;
            }
        }

        /// <summary>
        /// Each setter rewrites the whole file at once, whereas Unity keeps changes in memory and
        /// writes them to disk only on Save or when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { lock (gate) { Load(); Remove(key); ints[key] = value; Write(); } }
        public static void SetString(string key, string value) { lock (gate) { Load(); Remove(key); strings[key] = value ?? ""; Write(); } }

        // A key holds one type; asking for another type gives the default, as in Unity.
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (gate) { Load(); return ints.TryGetValue(key, out var v) ? v : defaultValue; } }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (gate) { Load(); return strings.TryGetValue(key, out var v) ? v : defaultValue; } }

        public static bool HasKey(string key) { lock (gate) { Load(); return ints.ContainsKey(key) || floats.ContainsKey(key) || strings.ContainsKey(key); } }
        public static void Save() { lock (gate) { Load(); Write(); } }

        // Drops the in-memory copy; the next call reads the file again (a "restart").
        public static void Reload() { lock (gate) { ints = null; floats = null; strings = null; } }

        static void Remove(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            ints.Remove(key); floats.Remove(key); strings.Remove(key);
        }

        static void Load()
        {
            if (ints != null) return;
            ints = new Dictionary<string, int>();
            floats = new Dictionary<string, float>();
            strings = new Dictionary<string, string>();
            string path = FilePath;
            if (!File.Exists(path)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return;
                foreach (var p in Section(doc.RootElement, "ints"))
                    if (p.Value.ValueKind == JsonValueKind.Number) ints[p.Name] = p.Value.TryGetInt32(out int i) ? i : (int)p.Value.GetDouble();
                foreach (var p in Section(doc.RootElement, "floats"))
                {
                    if (p.Value.ValueKind == JsonValueKind.Number) floats[p.Name] = p.Value.TryGetSingle(out float number) ? number : (float)p.Value.GetDouble();
                    else if (p.Value.ValueKind == JsonValueKind.String && float.TryParse(p.Value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed)) floats[p.Name] = parsed;
                }
                foreach (var p in Section(doc.RootElement, "strings"))
                    if (p.Value.ValueKind == JsonValueKind.String) strings[p.Name] = p.Value.GetString();
            }
            catch (JsonException) { } // unreadable file: start empty, as Unity does with corrupt prefs
        }

        static IEnumerable<JsonProperty> Section(JsonElement root, string name)
            => root.TryGetProperty(name, out var s) && s.ValueKind == JsonValueKind.Object ? s.EnumerateObject().ToList() : new List<JsonProperty>();

        static void Write()
        {
            string path = FilePath;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                w.WriteStartObject("ints");
                foreach (var k in ints.Keys.OrderBy(k => k, StringComparer.Ordinal)) w.WriteNumber(k, ints[k]);
                w.WriteEndObject();
                w.WriteStartObject("floats");
                foreach (var k in floats.Keys.OrderBy(k => k, StringComparer.Ordinal))
                {
                    float f = floats[k];
                    // JSON has no Infinity/NaN: those are kept as strings.
                    if (float.IsFinite(f)) w.WriteNumber(k, f); else w.WriteString(k, f.ToString(CultureInfo.InvariantCulture));
                }
                w.WriteEndObject();
                w.WriteStartObject("strings");
                foreach (var k in strings.Keys.OrderBy(k => k, StringComparer.Ordinal)) w.WriteString(k, strings[k]);
                w.WriteEndObject();
                w.WriteEndObject();
            }
            File.WriteAllBytes(path, stream.ToArray());
        }
    }
}
