// Stand-in for the Unity engine: UnityEngine.JsonUtility, over the fields the engine serializes (System.Text.Json reads and writes underneath).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>Writes the serialized fields; enums as numbers, UnityEngine.Object references left out.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj is Object && !(obj is MonoBehaviour) && !(obj is ScriptableObject))
            {
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            }

            var type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || type.IsEnum)
            {
                return "{}";
            }

            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    WriteObject(writer, obj, 0);
                }

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static List<FieldInfo> Fields(Type type)
        {
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
            {
                return new List<FieldInfo>(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            }

            return FieldSerializer.SerializedFields(type);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            writer.WriteStartObject();
            if (depth <= 10)
            {
                foreach (var field in Fields(obj.GetType()))
                {
                    // Fields of a UnityEngine.Object type are skipped, so they never appear in
                    // this stub's output; Unity's ToJson records such references by the referenced
                    // object's instance ID instead.
                    if (typeof(Object).IsAssignableFrom(field.FieldType)) continue;
                    writer.WritePropertyName(field.Name);
                    WriteValue(writer, field.GetValue(obj), field.FieldType, depth + 1);
                }
            }

            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
                return;
            }

            if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }

            switch (value)
            {
                case bool b:
                    writer.WriteBooleanValue(b);
                    return;
                case float f:
                    if (float.IsNaN(f) || float.IsInfinity(f)) writer.WriteStringValue(f.ToString(CultureInfo.InvariantCulture));
                    else writer.WriteNumberValue(f);
                    return;
                case double d:
                    if (double.IsNaN(d) || double.IsInfinity(d)) writer.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                    else writer.WriteNumberValue(d);
                    return;
                case char c:
                    writer.WriteNumberValue(c);
                    return;
                case ulong ul:
                    writer.WriteNumberValue(ul);
                    return;
            }

            if (type.IsPrimitive)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }

            var elementType = ElementType(type);
            if (elementType != null)
            {
                writer.WriteStartArray();
                if (value != null && !typeof(Object).IsAssignableFrom(elementType))
                {
                    foreach (var item in (IEnumerable)value) WriteValue(writer, item, elementType, depth + 1);
                }

                writer.WriteEndArray();
                return;
            }

            WriteObject(writer, value ?? FieldSerializer.CreateInstance(type), depth);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Only MonoBehaviour and ScriptableObject types are rejected here. Unity's FromJson
            // also throws ArgumentException for abstract types and every other UnityEngine.Object
            // type, where this stub goes on to build an instance.
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }

            var result = FieldSerializer.CreateInstance(type);
            return Overwrite(json, result);
        }

        /// <summary>Sets the fields named in the JSON; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // A null objectToOverwrite returns silently in this stub, unlike Unity, which throws
            // ArgumentNullException.
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            if (objectToOverwrite is Object && !(objectToOverwrite is MonoBehaviour) && !(objectToOverwrite is ScriptableObject))
            {
                throw new ArgumentException("Engine types cannot be overwritten from JSON.");
            }

            Overwrite(json, objectToOverwrite);
        }

        private static object Overwrite(string json, object target)
        {
            using (var document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: the document root must be an object.");
                return ReadObject(document.RootElement, target, target.GetType(), 0);
            }
        }

        private static object ReadObject(JsonElement element, object target, Type type, int depth)
        {
            target = target ?? FieldSerializer.CreateInstance(type);
            if (element.ValueKind != JsonValueKind.Object || depth > 10) return target;
            foreach (var field in Fields(type))
            {
                // Object-typed fields are never read, so an instance ID written for such a field
                // is ignored and the field keeps its current value.
                if (typeof(Object).IsAssignableFrom(field.FieldType)) continue;
                if (!TryGetProperty(element, field, out var property)) continue;
                field.SetValue(target, ReadValue(property, field.FieldType, field.GetValue(target), depth + 1));
            }

            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        private static bool TryGetProperty(JsonElement element, FieldInfo field, out JsonElement property)
        {
            if (element.TryGetProperty(field.Name, out property)) return true;
            foreach (FormerlySerializedAsAttribute former in field.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
            {
                if (element.TryGetProperty(former.oldName, out property)) return true;
            }

            return false;
        }

        private static object ReadValue(JsonElement element, Type type, object current, int depth)
        {
            if (type == typeof(string))
            {
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Null ? "" : element.GetRawText();
            }

            if (type == typeof(bool))
            {
                return element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.Number && element.GetDouble() != 0;
            }

            if (type.IsEnum)
            {
                if (element.ValueKind == JsonValueKind.String) return Enum.Parse(type, element.GetString(), true);
                return Enum.ToObject(type, element.ValueKind == JsonValueKind.Number ? element.GetInt64() : 0L);
            }

            if (type.IsPrimitive)
            {
                double number;
                if (element.ValueKind == JsonValueKind.Number) number = element.GetDouble();
                else if (element.ValueKind == JsonValueKind.String) double.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                else number = 0;
                if (type == typeof(float)) return (float)number;
                if (type == typeof(double)) return number;
                if (type == typeof(char)) return (char)number;
                return Convert.ChangeType(Math.Truncate(number), type, CultureInfo.InvariantCulture);
            }

            var elementType = ElementType(type);
            if (elementType != null)
            {
                var items = new List<object>();
                if (element.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in element.EnumerateArray()) items.Add(ReadValue(item, elementType, null, depth + 1));
                }

                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }

                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }

            if (element.ValueKind != JsonValueKind.Object) return current ?? FieldSerializer.CreateInstance(type);
            return ReadObject(element, current, type, depth);
        }
    }
}
