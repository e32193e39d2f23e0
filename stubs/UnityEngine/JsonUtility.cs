// Stand-in for UnityEngine's JsonUtility: Unity's serialization rules (public or [SerializeField] fields,
// nested [Serializable] types, lists/arrays, enums as numbers) on top of System.Text.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10; // Unity stops nesting serializable classes at depth 10
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            // Only objects can be the root; Unity gives "{}" for primitives, strings and collections.
            if (IsLeaf(t) || IsCollection(t, out _)) return "{}";
            using var ms = new MemoryStream();
            var opts = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(ms, opts)) { if (t == typeof(Rect)) WriteValue(w, obj, t, 0); else WriteObject(w, obj, t, 0); }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (type == typeof(Rect)) { using var d = Parse(json); TryRead(d.RootElement, type, null, 0, out object rect); return rect; }
            object obj = CreateInstance(type);
            Overwrite(json, obj, type);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            Overwrite(json, objectToOverwrite, objectToOverwrite.GetType());
        }

        static void Overwrite(string json, object target, Type type)
        {
            using JsonDocument doc = Parse(json);
            ReadObject(doc.RootElement, target, type, 0);
        }

        static JsonDocument Parse(string json)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (doc.RootElement.ValueKind != JsonValueKind.Object) { doc.Dispose(); throw new ArgumentException("JSON must represent an object type."); }
            return doc;
        }

        // ---- which fields and types take part ----

        // Serialized fields of t in declaration order, base class fields first. Engine base classes
        // (MonoBehaviour, Component, ...) contribute nothing.
        static FieldInfo[] Fields(Type t) => fieldCache.GetOrAdd(t, type =>
        {
            var chain = new List<Type>();
            for (Type c = type; c != null && c != typeof(object) && c != typeof(ValueType) && !IsEngineObjectType(c); c = c.BaseType) chain.Insert(0, c);
            var result = new List<FieldInfo>();
            var names = new HashSet<string>();
            foreach (Type c in chain)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue; // Unity skips readonly fields too
                    if (!IsSupported(f.FieldType, true) || !names.Add(f.Name)) continue;
                    result.Add(f);
                }
            return result.ToArray();
        });

        static bool IsEngineObjectType(Type c) => c.Assembly == typeof(JsonUtility).Assembly && typeof(UnityEngine.Object).IsAssignableFrom(c);

        static bool IsLeaf(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum;

        static bool IsCollection(Type t, out Type element)
        {
            element = null;
            if (t.IsArray) { if (t.GetArrayRank() != 1) return false; element = t.GetElementType(); return true; }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { element = t.GetGenericArguments()[0]; return true; }
            return false;
        }

        static bool IsSupported(Type t, bool allowCollection)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t == typeof(string) || t.IsEnum || t == typeof(Rect)) return true;
            // Such fields are dropped entirely in this stub, unlike Unity, which writes a field
            // referencing a UnityEngine.Object as an object holding its instance ID.
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return false; // object references are not written
            if (IsCollection(t, out Type e)) return allowCollection && e != null && IsSupported(e, false);
            if (t.IsArray || t.IsPointer || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
            // Custom classes/structs need [Serializable]; .NET library types (DateTime, Dictionary, ...) are never written.
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))) return false;
            return true;
        }

        static object CreateInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- writing ----

        static void WriteObject(Utf8JsonWriter w, object obj, Type t, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (FieldInfo f in Fields(t))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) WriteReal(w, (float)v, ((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) WriteReal(w, (double)v, ((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) w.WriteNumberValue((int)(char)v);
            else if (t == typeof(ulong) || (t.IsEnum && Enum.GetUnderlyingType(t) == typeof(ulong))) w.WriteNumberValue(Convert.ToUInt64(v));
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v)); // enums as their number, like Unity
            else if (t == typeof(Rect))
            {
                var r = (Rect)v;
                w.WriteStartObject();
                w.WritePropertyName("x"); WriteValue(w, r.x, typeof(float), depth);
                w.WritePropertyName("y"); WriteValue(w, r.y, typeof(float), depth);
                w.WritePropertyName("width"); WriteValue(w, r.width, typeof(float), depth);
                w.WritePropertyName("height"); WriteValue(w, r.height, typeof(float), depth);
                w.WriteEndObject();
            }
            else if (IsCollection(t, out Type e))
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IEnumerable)v) WriteValue(w, item, e, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? CreateInstance(t), t, depth + 1); // a null nested object is written with default values
        }

        // Whole numbers keep a ".0" as Unity writes them; JSON has no Infinity/NaN, so those go as strings.
        static void WriteReal(Utf8JsonWriter w, double d, string text)
        {
            if (double.IsNaN(d)) { w.WriteStringValue("NaN"); return; }
            if (double.IsInfinity(d)) { w.WriteStringValue(d > 0 ? "Infinity" : "-Infinity"); return; }
            if (text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) text += ".0";
            w.WriteRawValue(text, true);
        }

        // ---- reading ----

        static void ReadObject(JsonElement e, object target, Type t, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in Fields(t))
                if (e.TryGetProperty(f.Name, out JsonElement v) && TryRead(v, f.FieldType, f.GetValue(target), depth, out object value))
                    f.SetValue(target, value);
        }

        // Reads v as a value of type t; false leaves the field untouched (wrong kind of JSON value).
        static bool TryRead(JsonElement v, Type t, object existing, int depth, out object result)
        {
            result = null;
            JsonValueKind k = v.ValueKind;
            if (t == typeof(string))
            {
                if (k == JsonValueKind.String) result = v.GetString();
                else if (k == JsonValueKind.Null) result = "";
                else if (k == JsonValueKind.Number || k == JsonValueKind.True || k == JsonValueKind.False) result = v.GetRawText();
                return result != null;
            }
            if (t == typeof(bool))
            {
                if (k == JsonValueKind.True || k == JsonValueKind.False) result = k == JsonValueKind.True;
                else if (k == JsonValueKind.Number) result = v.GetDouble() != 0;
                else if (k == JsonValueKind.String && bool.TryParse(v.GetString(), out bool b)) result = b;
                return result != null;
            }
            if (t == typeof(float) || t == typeof(double))
            {
                double d;
                if (k == JsonValueKind.Number) { if (t == typeof(float) && v.TryGetSingle(out float f)) { result = f; return true; } d = v.GetDouble(); }
                else if (k == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                else return false;
                result = t == typeof(float) ? (object)(float)d : d;
                return true;
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                Type target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                object n = null;
                if (k == JsonValueKind.Number)
                {
                    if (v.TryGetInt64(out long l)) n = l;
                    else if (v.TryGetUInt64(out ulong ul)) n = ul;
                    else n = Math.Truncate(v.GetDouble()); // e.g. 3.0 into an int field
                }
                else if (k == JsonValueKind.String)
                {
                    string s = v.GetString();
                    if (t.IsEnum && Enum.TryParse(t, s, true, out object ev)) { result = ev; return true; }
                    if (t == typeof(char) && s.Length == 1) { result = s[0]; return true; }
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) n = Math.Truncate(d);
                }
                if (n == null) return false;
                try { result = Convert.ChangeType(n, target == typeof(char) ? typeof(ushort) : target, CultureInfo.InvariantCulture); }
                catch (OverflowException) { return false; }
                if (target == typeof(char)) result = (char)(ushort)result;
                if (t.IsEnum) result = Enum.ToObject(t, result);
                return true;
            }
            if (t == typeof(Rect))
            {
                if (k != JsonValueKind.Object) return false;
                Rect r = existing is Rect er ? er : default;
                if (v.TryGetProperty("x", out var p) && TryRead(p, typeof(float), null, depth, out object o)) r.x = (float)o;
                if (v.TryGetProperty("y", out p) && TryRead(p, typeof(float), null, depth, out o)) r.y = (float)o;
                if (v.TryGetProperty("width", out p) && TryRead(p, typeof(float), null, depth, out o)) r.width = (float)o;
                if (v.TryGetProperty("height", out p) && TryRead(p, typeof(float), null, depth, out o)) r.height = (float)o;
                result = r;
                return true;
            }
            if (IsCollection(t, out Type e))
            {
                if (k != JsonValueKind.Array && k != JsonValueKind.Null) return false;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                if (k == JsonValueKind.Array)
                    foreach (JsonElement item in v.EnumerateArray())
                        list.Add(TryRead(item, e, null, depth, out object iv) ? iv : Default(e));
                if (t.IsArray) { Array a = Array.CreateInstance(e, list.Count); list.CopyTo(a, 0); result = a; }
                else result = list;
                return true;
            }
            // Nested [Serializable] class or struct: filled in place, so missing keys keep their values.
            if (k != JsonValueKind.Object && k != JsonValueKind.Null) return false;
            result = existing ?? CreateInstance(t);
            if (k == JsonValueKind.Object) ReadObject(v, result, t, depth + 1);
            return true;
        }

        static object Default(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            return IsCollection(t, out _) ? null : CreateInstance(t);
        }
    }
}
