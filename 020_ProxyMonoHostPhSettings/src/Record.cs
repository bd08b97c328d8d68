using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// A row of numbered text fields, as the host's tables hold them. Data is the row in its
    /// stored form (per field in number order: number, byte length, UTF-8 text), so two records
    /// with the same fields have equal Data.
    /// </summary>
    public class Record
    {
        private readonly SortedDictionary<uint, string> fields = new SortedDictionary<uint, string>();

        public void AddField(uint id, string value)
        {
            fields[id] = value ?? "";
        }

        public void AddField(uint id, bool value)
        {
            fields[id] = value ? "1" : "0";
        }

        public bool GetField(uint id, out string value)
        {
            return fields.TryGetValue(id, out value);
        }

        public byte[] Data
        {
            get
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                foreach (KeyValuePair<uint, string> f in fields)
                {
                    byte[] text = Encoding.UTF8.GetBytes(f.Value);
                    writer.Write(f.Key);
                    writer.Write(text.Length);
                    writer.Write(text);
                }
                return stream.ToArray();
            }
        }

        public void SetRecordData(byte[] data)
        {
            fields.Clear();
            var reader = new BinaryReader(new MemoryStream(data));
            while (reader.BaseStream.Position < data.Length)
            {
                uint id = reader.ReadUInt32();
                fields[id] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            }
        }
    }

    /// <summary>
    /// Typed access to the members of a JSON object: a member that is missing, null or of another
    /// type reads as the default.
    /// </summary>
    public static class JsonObjectHelper
    {
        public static string GetJsonString(JsonObject jo, string key, string defaultValue)
        {
            JsonValue jv;
            return jo.TryGetValue(key, out jv) && jv != null && jv.JsonType == JsonType.String ? (string)jv : defaultValue;
        }

        public static int GetJsonInt(JsonObject jo, string key, int defaultValue)
        {
            JsonValue jv;
            return jo.TryGetValue(key, out jv) && jv != null && jv.JsonType == JsonType.Number ? (int)jv : defaultValue;
        }

        public static bool GetJsonBool(JsonObject jo, string key, bool defaultValue)
        {
            JsonValue jv;
            return jo.TryGetValue(key, out jv) && jv != null && jv.JsonType == JsonType.Boolean ? (bool)jv : defaultValue;
        }

        public static void SetJsonString(JsonObject jo, string key, string value)
        {
            jo[key] = value;
        }

        public static void SetJsonInt(JsonObject jo, string key, int value)
        {
            jo[key] = value;
        }

        public static void SetJsonBool(JsonObject jo, string key, bool value)
        {
            jo[key] = value;
        }
    }
}
