// Part of the System.Json replacement: JsonValue.Save, as the Mac agent's configuration store
// calls it.
using System.IO;

namespace System.Json
{
    public static class JsonValueSave
    {
        /// <summary>
        /// Writes the value as JSON text.
        /// </summary>
        public static void Save(this JsonValue value, TextWriter textWriter)
        {
            textWriter.Write(value.ToString());
        }
    }
}
