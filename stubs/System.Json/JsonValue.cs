// Replacement for System.Json (not served by any registry): the JSON tree that the callers use,
// JsonValue, JsonPrimitive, JsonObject and JsonArray. Text is parsed and written by
// System.Text.Json; a JSON null is a null reference, as in System.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace System.Json
{
    public enum JsonType
    {
        String,
        Number,
        Object,
        Array,
        Boolean
    }

    public abstract class JsonValue : IEnumerable
    {
        public abstract JsonType JsonType { get; }

        public virtual int Count
        {
            get { throw new InvalidOperationException("Not a JSON object or array."); }
        }

        public virtual JsonValue this[string key]
        {
            get { throw new InvalidOperationException("Not a JSON object."); }
            set { throw new InvalidOperationException("Not a JSON object."); }
        }

        public virtual JsonValue this[int index]
        {
            get { throw new InvalidOperationException("Not a JSON array."); }
            set { throw new InvalidOperationException("Not a JSON array."); }
        }

        public virtual bool ContainsKey(string key)
        {
            throw new InvalidOperationException("Not a JSON object.");
        }

        public static JsonValue Parse(string jsonString)
        {
            using (JsonDocument doc = JsonDocument.Parse(jsonString))
                return From(doc.RootElement);
        }

        public static JsonValue Load(TextReader textReader)
        {
            return Parse(textReader.ReadToEnd());
        }

        private static JsonValue From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                        o[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonArray();
                    foreach (JsonElement item in e.EnumerateArray())
                        a.Add(From(item));
                    return a;
                case JsonValueKind.String: return new JsonPrimitive(e.GetString());
                case JsonValueKind.Number: return new JsonPrimitive(JsonType.Number, e.GetRawText());
                case JsonValueKind.True: return new JsonPrimitive(true);
                case JsonValueKind.False: return new JsonPrimitive(false);
                default: return null;
            }
        }

        internal abstract void Write(Utf8JsonWriter writer);

        internal static void Write(Utf8JsonWriter writer, JsonValue value)
        {
            if (value == null)
                writer.WriteNullValue();
            else
                value.Write(writer);
        }

        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new InvalidOperationException("Not a JSON object or array.");
        }

        public static implicit operator JsonValue(string value) { return value == null ? null : new JsonPrimitive(value); }
        public static implicit operator JsonValue(bool value) { return new JsonPrimitive(value); }
        public static implicit operator JsonValue(int value) { return new JsonPrimitive(JsonType.Number, value.ToString(CultureInfo.InvariantCulture)); }
        public static implicit operator JsonValue(long value) { return new JsonPrimitive(JsonType.Number, value.ToString(CultureInfo.InvariantCulture)); }
        public static implicit operator JsonValue(double value) { return new JsonPrimitive(JsonType.Number, value.ToString("R", CultureInfo.InvariantCulture)); }

        public static implicit operator string(JsonValue value) { return value == null ? null : ((JsonPrimitive)value).Text; }
        public static implicit operator bool(JsonValue value) { return bool.Parse(((JsonPrimitive)value).Text); }
        public static implicit operator int(JsonValue value) { return int.Parse(((JsonPrimitive)value).Text, CultureInfo.InvariantCulture); }
        public static implicit operator long(JsonValue value) { return long.Parse(((JsonPrimitive)value).Text, CultureInfo.InvariantCulture); }
        public static implicit operator double(JsonValue value) { return double.Parse(((JsonPrimitive)value).Text, CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// A string, number or boolean. Numbers keep their JSON text.
    /// </summary>
    public class JsonPrimitive : JsonValue
    {
        private readonly JsonType type;
        private readonly string text;

        public JsonPrimitive(string value) : this(JsonType.String, value) { }
        public JsonPrimitive(bool value) : this(JsonType.Boolean, value ? "true" : "false") { }

        internal JsonPrimitive(JsonType type, string text)
        {
            this.type = type;
            this.text = text;
        }

        public override JsonType JsonType
        {
            get { return type; }
        }

        internal string Text
        {
            get { return text; }
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            if (type == JsonType.String)
                writer.WriteStringValue(text);
            else if (type == JsonType.Boolean)
                writer.WriteBooleanValue(text == "true");
            else
                writer.WriteRawValue(text);
        }
    }

    public class JsonObject : JsonValue, IDictionary<string, JsonValue>
    {
        private readonly Dictionary<string, JsonValue> map = new Dictionary<string, JsonValue>();

        public override JsonType JsonType { get { return JsonType.Object; } }
        public override int Count { get { return map.Count; } }
        public override JsonValue this[string key] { get { return map[key]; } set { map[key] = value; } }
        public ICollection<string> Keys { get { return map.Keys; } }
        public ICollection<JsonValue> Values { get { return map.Values; } }
        public bool IsReadOnly { get { return false; } }

        public override bool ContainsKey(string key) { return map.ContainsKey(key); }
        public void Add(string key, JsonValue value) { map.Add(key, value); }
        public void Add(KeyValuePair<string, JsonValue> item) { map.Add(item.Key, item.Value); }
        public bool Remove(string key) { return map.Remove(key); }
        public bool TryGetValue(string key, out JsonValue value) { return map.TryGetValue(key, out value); }
        public void Clear() { map.Clear(); }
        public bool Contains(KeyValuePair<string, JsonValue> item) { return ((ICollection<KeyValuePair<string, JsonValue>>)map).Contains(item); }
        public void CopyTo(KeyValuePair<string, JsonValue>[] array, int arrayIndex) { ((ICollection<KeyValuePair<string, JsonValue>>)map).CopyTo(array, arrayIndex); }
        public bool Remove(KeyValuePair<string, JsonValue> item) { return ((ICollection<KeyValuePair<string, JsonValue>>)map).Remove(item); }
        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() { return map.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return map.GetEnumerator(); }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JsonValue> kv in map)
            {
                writer.WritePropertyName(kv.Key);
                Write(writer, kv.Value);
            }
            writer.WriteEndObject();
        }
    }

    public class JsonArray : JsonValue, IList<JsonValue>
    {
        private readonly List<JsonValue> list = new List<JsonValue>();

        public override JsonType JsonType { get { return JsonType.Array; } }
        public override int Count { get { return list.Count; } }
        public override JsonValue this[int index] { get { return list[index]; } set { list[index] = value; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(JsonValue item) { list.Add(item); }
        public void Insert(int index, JsonValue item) { list.Insert(index, item); }
        public void RemoveAt(int index) { list.RemoveAt(index); }
        public bool Remove(JsonValue item) { return list.Remove(item); }
        public int IndexOf(JsonValue item) { return list.IndexOf(item); }
        public bool Contains(JsonValue item) { return list.Contains(item); }
        public void Clear() { list.Clear(); }
        public void CopyTo(JsonValue[] array, int arrayIndex) { list.CopyTo(array, arrayIndex); }
        public IEnumerator<JsonValue> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JsonValue item in list)
                Write(writer, item);
            writer.WriteEndArray();
        }
    }
}
