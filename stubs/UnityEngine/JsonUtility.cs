// Stand-in for UnityEngine.JsonUtility: serialized fields to and from JSON (System.Text.Json underneath).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            ReadFields(doc.RootElement, objectToOverwrite, 0);
        }

        static bool IsStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly != typeof(object).Assembly;
        static bool IsDataClass(Type t) =>
            t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && ((t.Attributes & System.Reflection.TypeAttributes.Serializable) != 0 || t.Assembly == typeof(Object).Assembly);
        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && Supported(e);
            return IsStruct(t) || IsDataClass(t);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth < 10)
                foreach (var f in Placeholders.SerializedFields(obj.GetType()))
                    if (Supported(f.FieldType)) { w.WritePropertyName(f.Name); WriteValue(w, f.FieldType, f.GetValue(obj), depth); }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                w.WriteRawValue(double.IsFinite(d) ? (t == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture)) : "0");
            }
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                var o = v as Object;
                // A live object reference is written as its Resources path string, while Unity's
                // JsonUtility writes references as instance IDs.
                if (o) w.WriteStringValue(Resources.PathOf(o)); else w.WriteNullValue();
            }
            else if (ElementType(t) is Type et)
            {
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) WriteValue(w, et, x, depth + 1);
                w.WriteEndArray();
            }
            else
            {
                v ??= t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
                if (v == null) w.WriteNullValue(); else WriteObject(w, v, depth + 1);
            }
        }

        static void ReadFields(JsonElement e, object obj, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object || depth > 20) return;
            foreach (var f in Placeholders.SerializedFields(obj.GetType()))
                if (Supported(f.FieldType) && e.TryGetProperty(f.Name, out var pe))
                    f.SetValue(obj, Read(pe, f.FieldType, f.GetValue(obj), depth));
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
        static object Read(JsonElement e, Type t, object existing, int depth)
        {
            var k = e.ValueKind;
            if (t == typeof(string)) return k == JsonValueKind.String ? e.GetString() : k == JsonValueKind.Null ? "" : e.GetRawText();
            if (t == typeof(bool)) return k == JsonValueKind.True || (k == JsonValueKind.Number && e.GetDouble() != 0) || (k == JsonValueKind.String && bool.TryParse(e.GetString(), out var b) && b);
            if (t.IsEnum)
            {
                if (k == JsonValueKind.String) return Enum.Parse(t, e.GetString(), true);
                return Enum.ToObject(t, k == JsonValueKind.Number ? (long)e.GetDouble() : 0);
            }
            if (t.IsPrimitive)
            {
                double d = k == JsonValueKind.Number ? e.GetDouble() : k == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : 0;
                return t == typeof(char) ? (char)d : Convert.ChangeType(t == typeof(float) || t == typeof(double) ? d : Math.Truncate(d), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
                return k == JsonValueKind.String && e.GetString().Length > 0 ? Resources.Load(e.GetString(), t) : null;
            if (ElementType(t) is Type et)
            {
                var items = new List<object>();
                if (k == JsonValueKind.Array) foreach (var x in e.EnumerateArray()) items.Add(Read(x, et, null, depth + 1));
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in items) l.Add(x);
                return l;
            }
            if (k == JsonValueKind.Null) return existing;
            var obj = existing ?? Activator.CreateInstance(t, true);
            ReadFields(e, obj, depth + 1);
            return obj;
        }
    }
}
