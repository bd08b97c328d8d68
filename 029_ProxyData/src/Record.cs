using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Proxy.Data
{
    /// <summary>
    /// A host's numbered text fields (its extension tags) in the stored form the host sends and
    /// the database keeps: per field, in number order, the number (4 bytes), the byte length
    /// (4 bytes) and the UTF-8 text, little-endian, as the host settings write it.
    /// </summary>
    public class Record
    {
        private readonly Dictionary<uint, string> fields = new Dictionary<uint, string>();

        public Record(byte[] data)
        {
            var reader = new BinaryReader(new MemoryStream(data));
            while (reader.BaseStream.Position < data.Length)
            {
                uint id = reader.ReadUInt32();
                fields[id] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            }
        }

        public bool IsFieldPresent(uint id)
        {
            return fields.ContainsKey(id);
        }

        public bool GetField(uint id, out string value)
        {
            return fields.TryGetValue(id, out value);
        }
    }
}
