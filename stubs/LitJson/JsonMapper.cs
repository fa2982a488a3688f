// Stand-in for LitJson's JsonMapper (ToJson / ToObject<T>), using the vendored ExporterFunc, ImporterFunc and
// PropertyMetadata. As LitJson does: objects export their public readable properties then public fields; enums as
// numbers; import fills public fields and writable properties (a private setter too), skips unknown names, converts numbers to the
// member's numeric type and throws JsonException when a value can't be assigned.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace LitJson
{
    /// <summary>
    /// Only ToJson(object) and ToObject&lt;T&gt;(string) exist here. LitJson's JsonMapper also
    /// offers RegisterExporter and RegisterImporter for custom types, the writer and reader
    /// overloads, and ToObject(string) returning JsonData; none of those are available.
    /// </summary>
    public class JsonMapper
    {
        const int MaxNesting = 100;
        /// <summary>
        /// DateTime is written with the sortable "s" pattern here, while LitJson converts it with
        /// the invariant culture's general format, so the text of exported dates differs from
        /// LitJson's.
        /// </summary>
        static readonly Dictionary<Type, ExporterFunc> BaseExporters = new Dictionary<Type, ExporterFunc>
        {
            { typeof(byte), (o, w) => w.Write((int)(byte)o) },
            { typeof(sbyte), (o, w) => w.Write((int)(sbyte)o) },
            { typeof(short), (o, w) => w.Write((int)(short)o) },
            { typeof(ushort), (o, w) => w.Write((int)(ushort)o) },
            { typeof(uint), (o, w) => w.Write((long)(uint)o) },
            { typeof(ulong), (o, w) => w.Write((ulong)o) },
            { typeof(float), (o, w) => w.Write((float)o) },
            { typeof(decimal), (o, w) => w.Write((decimal)o) },
            { typeof(char), (o, w) => w.Write(Convert.ToString((char)o)) },
            { typeof(DateTime), (o, w) => w.Write(((DateTime)o).ToString("s", DateTimeFormatInfo.InvariantInfo)) },
        };
        static readonly Dictionary<Type, ImporterFunc> StringImporters = new Dictionary<Type, ImporterFunc>
        {
            { typeof(char), s => ((string)s).Length == 1 ? ((string)s)[0] : throw new JsonException("Can't convert '" + s + "' to char") },
            { typeof(DateTime), s => DateTime.Parse((string)s, DateTimeFormatInfo.InvariantInfo) },
        };
        static readonly Dictionary<Type, List<PropertyMetadata>> ExportMeta = new Dictionary<Type, List<PropertyMetadata>>();
        static readonly Dictionary<Type, Dictionary<string, PropertyMetadata>> ImportMeta = new Dictionary<Type, Dictionary<string, PropertyMetadata>>();

        public static string ToJson(object obj)
        {
            lock (ExportMeta)
            {
                var writer = new JsonWriter();
                WriteValue(obj, writer, 0);
                return writer.ToString();
            }
        }

        public static T ToObject<T>(string json)
        {
            lock (ExportMeta)
            {
                var reader = new JsonReader(json);
                if (!reader.Read()) throw new JsonException("No JSON value to read");
                return (T)ReadValue(typeof(T), reader);
            }
        }

        static void WriteValue(object obj, JsonWriter writer, int depth)
        {
            if (depth > MaxNesting)
                throw new JsonException($"Max allowed object depth reached while trying to export from type {obj.GetType()}");
            switch (obj)
            {
                case null: writer.Write((string)null); return;
                case string s: writer.Write(s); return;
                case bool b: writer.Write(b); return;
                case int i: writer.Write(i); return;
                case long l: writer.Write(l); return;
                case double d: writer.Write(d); return;
                case Enum e:
                    var u = Enum.GetUnderlyingType(e.GetType());
                    if (u == typeof(ulong)) writer.Write(Convert.ToUInt64(e));
                    else if (u == typeof(long) || u == typeof(uint)) writer.Write(Convert.ToInt64(e));
                    else writer.Write(Convert.ToInt32(e));
                    return;
                case Array a:
                    writer.WriteArrayStart();
                    foreach (var item in a) WriteValue(item, writer, depth + 1);
                    writer.WriteArrayEnd();
                    return;
                case IList list:
                    writer.WriteArrayStart();
                    foreach (var item in list) WriteValue(item, writer, depth + 1);
                    writer.WriteArrayEnd();
                    return;
                case IDictionary dict:
                    writer.WriteObjectStart();
                    foreach (DictionaryEntry entry in dict)
                    {
                        writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        WriteValue(entry.Value, writer, depth + 1);
                    }
                    writer.WriteObjectEnd();
                    return;
            }
            if (BaseExporters.TryGetValue(obj.GetType(), out var exporter)) { exporter(obj, writer); return; }

            writer.WriteObjectStart();
            foreach (var m in ExportMembers(obj.GetType()))
            {
                writer.WritePropertyName(m.Info.Name);
                WriteValue(m.IsField ? ((FieldInfo)m.Info).GetValue(obj) : ((PropertyInfo)m.Info).GetValue(obj, null), writer, depth + 1);
            }
            writer.WriteObjectEnd();
        }

        static List<PropertyMetadata> ExportMembers(Type type)
        {
            if (ExportMeta.TryGetValue(type, out var list)) return list;
            list = new List<PropertyMetadata>();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0)
                    list.Add(new PropertyMetadata { Info = p, IsField = false, Type = p.PropertyType });
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                list.Add(new PropertyMetadata { Info = f, IsField = true, Type = f.FieldType });
            ExportMeta[type] = list;
            return list;
        }

        static Dictionary<string, PropertyMetadata> ImportMembers(Type type)
        {
            if (ImportMeta.TryGetValue(type, out var map)) return map;
            map = new Dictionary<string, PropertyMetadata>();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanWrite && p.GetIndexParameters().Length == 0)
                    map[p.Name] = new PropertyMetadata { Info = p, IsField = false, Type = p.PropertyType };
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!f.IsInitOnly) map[f.Name] = new PropertyMetadata { Info = f, IsField = true, Type = f.FieldType };
            ImportMeta[type] = map;
            return map;
        }

        // The reader is on the first token of the value.
        static object ReadValue(Type instType, JsonReader reader)
        {
            var underlying = Nullable.GetUnderlyingType(instType);
            var valueType = underlying ?? instType;
            switch (reader.Token)
            {
                case JsonToken.Null:
                    if (instType.IsValueType && underlying == null)
                        throw new JsonException($"Can't assign null to an instance of type {instType}");
                    return null;
                case JsonToken.Int: case JsonToken.Long: case JsonToken.Double:
                case JsonToken.String: case JsonToken.Boolean:
                    return ConvertValue(reader.Value, valueType);
                case JsonToken.ArrayStart:
                    return ReadArray(instType, reader);
                case JsonToken.ObjectStart:
                    return ReadObject(instType, reader);
                default:
                    throw new JsonException($"Unexpected token {reader.Token} for type {instType}");
            }
        }

        static object ConvertValue(object value, Type type)
        {
            var jsonType = value.GetType();
            if (type == typeof(object) || type.IsAssignableFrom(jsonType)) return value;
            if (type.IsEnum && (value is int || value is long))
                return Enum.ToObject(type, value);
            if (value is string s && StringImporters.TryGetValue(type, out ImporterFunc importer)) return importer(s);
            if ((value is int || value is long || value is double) && type.IsPrimitive && type != typeof(bool) && type != typeof(char))
            {
                try { return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
                catch (OverflowException) { }
            }
            if (value is double && type == typeof(decimal)) return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if ((value is int || value is long) && type == typeof(decimal)) return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            throw new JsonException($"Can't assign value '{value}' (type {jsonType}) to type {type}");
        }

        static object ReadArray(Type instType, JsonReader reader)
        {
            Type elemType;
            IList list;
            if (instType.IsArray) { elemType = instType.GetElementType(); list = new ArrayList(); }
            else if (typeof(IList).IsAssignableFrom(instType) && !instType.IsAbstract && !instType.IsInterface)
            {
                list = (IList)Activator.CreateInstance(instType);
                var indexer = instType.GetProperty("Item", new[] { typeof(int) });
                elemType = indexer != null ? indexer.PropertyType : typeof(object);
            }
            else if (instType == typeof(object)) { elemType = typeof(object); list = new ArrayList(); }
            else throw new JsonException($"Type {instType} can't act as an array");

            while (true)
            {
                if (!reader.Read()) throw new JsonException("Unexpected end of JSON in an array");
                if (reader.Token == JsonToken.ArrayEnd) break;
                list.Add(ReadValue(elemType, reader));
            }
            if (!instType.IsArray) return list;
            var arr = Array.CreateInstance(elemType, list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            return arr;
        }

        static object ReadObject(Type instType, JsonReader reader)
        {
            if (instType.IsArray || instType.IsAbstract || instType.IsInterface)
                throw new JsonException($"Type {instType} can't act as an object");
            if (instType == typeof(object)) instType = typeof(Dictionary<string, object>);
            object inst = Activator.CreateInstance(Nullable.GetUnderlyingType(instType) ?? instType);
            var dict = inst as IDictionary;
            Type dictValueType = typeof(object);
            if (dict != null && instType.IsGenericType && instType.GetGenericArguments().Length == 2) dictValueType = instType.GetGenericArguments()[1];
            var members = dict == null ? ImportMembers(inst.GetType()) : null;

            while (true)
            {
                if (!reader.Read()) throw new JsonException("Unexpected end of JSON in an object");
                if (reader.Token == JsonToken.ObjectEnd) return inst;
                string name = (string)reader.Value;
                if (!reader.Read()) throw new JsonException("Unexpected end of JSON in an object");
                if (dict != null) { dict[name] = ReadValue(dictValueType, reader); continue; }
                if (members.TryGetValue(name, out var m))
                {
                    var v = ReadValue(m.Type, reader);
                    if (m.IsField) ((FieldInfo)m.Info).SetValue(inst, v);
                    else ((PropertyInfo)m.Info).SetValue(inst, v, null);
                }
                else Skip(reader);
            }
        }

        static void Skip(JsonReader reader)
        {
            int depth = 0;
            do
            {
                if (reader.Token == JsonToken.ObjectStart || reader.Token == JsonToken.ArrayStart) depth++;
                else if (reader.Token == JsonToken.ObjectEnd || reader.Token == JsonToken.ArrayEnd) depth--;
                if (depth == 0) return;
            } while (reader.Read());
        }
    }
}
