/*
 * Reads one text row: a row index byte, then two bytes per column.
 */
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC.DOSProtocol
{
    internal struct DOS_ROWDATA : DOSDeserializable
    {
        public byte row;
        public byte[] data;
        /// <summary>
        /// A default-constructed value has 0 columns, so it reads only the row byte.
        /// </summary>
        private int numberOfColumns;

        public DOS_ROWDATA(int NumberOfColumns)
        {
            numberOfColumns = NumberOfColumns;
            row = 0;
            data = null;
        }

        public void Deserialize(BinaryReader reader)
        {
            row = reader.ReadByte();
            data = reader.ReadBytes(numberOfColumns * 2);
            // ReadBytes returns fewer bytes at end of stream rather than throwing, so a short row
            // is caught here.
            if (data.Length < (numberOfColumns * 2))
            {
                throw new System.IO.EndOfStreamException("DOS_ROWDATA Deserialize: got EOF.");
            }
        }
    }
}
