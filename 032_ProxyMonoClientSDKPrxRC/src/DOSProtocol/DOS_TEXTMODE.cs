/*
 * Reads a text mode description as four single bytes in fixed order: mode, column count, row
 * count, then mono.
 */
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC.DOSProtocol
{
    public struct DOS_TEXTMODE : DOSDeserializable
    {
        public byte mode, ncols, nrows, mono;

        public void Deserialize(BinaryReader reader)
        {
            mode  = reader.ReadByte();
            ncols = reader.ReadByte();
            nrows = reader.ReadByte();
            mono  = reader.ReadByte();
        }
    }
}
