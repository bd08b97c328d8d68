/*
 * Frames media packets for a byte stream. Each packet is a four-byte header, with the type in its
 * top byte and the body length in its low 24 bits, followed by a body that each subclass writes
 * and reads. Serialize writes the header from PacketType and PacketSize, then calls the subclass's
 * SerializePacket, so PacketSize must equal the bytes SerializePacket writes. Parse and ParseAsync
 * split the header and pass the reader to ParsePacketWithType, which picks the matching subclass
 * parser. ParseAsync first buffers exactly the announced body length, so the body parser reads
 * that copy rather than the live stream.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Proxy.Mono.Common.MediaDataStream
{
    /// <summary>
    /// Values are wire codes stored in the header's top byte, so they must fit in a byte and keep
    /// their numbers.
    /// </summary>
    public enum MediaPacketType : byte
    {
        NONE                = 0,
        ERROR               = 1,
        VIDEO_DESCRIPTOR    = 2,
        VIDEO_DATA          = 3,
        VIDEO_DATA_BATCH    = 4
    }

    public abstract class MediaPacket
    {
        public MediaPacket( MediaPacketType packetType )
        {
            PacketType = packetType;
        }
        public MediaPacketType PacketType { get; }

        /// <summary>
        /// Bytes on the wire: 4 header bytes plus the body, e.g. 4 + 100 = 104 for a 100-byte body.
        /// </summary>
        public int Size
        {
            get { return HeaderSize + PacketSize; }
        }
        public abstract int PacketSize { get; }
        static public int HeaderSize { get { return sizeof( uint ); } }

        protected abstract void SerializePacket( BinaryWriter writer );

        static public int GetPacketSizeFromHeader( byte[] buffer, int offset, int count )
        {
            if (count < HeaderSize)
            {
                // Missing header
                return 0;
            }

            // The header is written little-endian, so its first three bytes hold the 24-bit size
            // and the fourth byte, the type, is skipped; e.g. bytes 64 00 00 03 give 0x64 = 100.
            return buffer[offset] + ( buffer[offset + 1] << 8 ) + ( buffer[offset + 2] << 16 );
        }

        public void Serialize( BinaryWriter writer )
        {
            // Write Packet header
            SerializeHeader( writer );

            // Write Packet body.
            SerializePacket( writer );
        }

        /// <summary>
        /// Builds the whole packet in memory and sends it with a single WriteAsync of Size bytes
        /// taken from the MemoryStream's internal array, so Size must match what Serialize
        /// produced.
        /// </summary>
        public async Task SerializeAsync( Stream stream, CancellationToken cancellationToken = new CancellationToken() )
        {
            using (MemoryStream mstream = new MemoryStream( Size ))
            using (BinaryWriter writer = new BinaryWriter( mstream ))
            {
                Serialize( writer );

                // Reset MemoryStream.
                mstream.Position = 0;

                await stream.WriteAsync( mstream.GetBuffer(), 0, Size, cancellationToken );
            }
        }

        static public MediaPacket Parse( Stream stream, int protocolVersion )
        {
            // leaveOpen is true, so disposing the reader does not close the caller's stream.
            using (BinaryReader reader = new BinaryReader( stream, new System.Text.UTF8Encoding(), true ))
            {
                return Parse( reader, protocolVersion );
            }
        }

        // Parse packet
        static public MediaPacket Parse( BinaryReader reader, int protocolVersion )
        {
            // Read packet header
            uint value = reader.ReadUInt32();

            // Packet type ( most segnificant byte )
            byte packetType = (byte)( ( value & 0xff000000 ) >> 24 );
            // Packet size ( remaining bytes )
            int packetSize = (int)( value & 0x00ffffff );

            return ParsePacketWithType( reader, (MediaPacketType)packetType, packetSize, protocolVersion );
        }

        // Async version of Parse
        static public async Task<MediaPacket> ParseAsync( Stream stream, int protocolVersion, CancellationToken cancellationToken = new CancellationToken() )
        {
            // Read packet header
            byte[] headerBuffer = await ReadSizeInBytesAsync( stream, HeaderSize, cancellationToken );
            // Example: header 0x03000064 splits into type 3 (VIDEO_DATA) and body size 100.
            uint value = BitConverter.ToUInt32( headerBuffer, 0 );

            // Packet type ( most segnificant byte )
            byte packetType = (byte)( ( value & 0xff000000 ) >> 24 );
            // Packet size ( remaining bytes )
            int packetSize = (int)( value & 0x00ffffff );

            // Copying exactly packetSize bytes keeps the body parser inside this packet and leaves
            // the stream at the next header.
            byte[] packetBuffer = await ReadSizeInBytesAsync( stream, packetSize, cancellationToken );
            using (MemoryStream mstream = new MemoryStream( packetBuffer ))
            using (BinaryReader reader = new BinaryReader( mstream ))
            {
                return ParsePacketWithType( reader, (MediaPacketType)packetType, packetSize, protocolVersion );
            }
        }

        /// <summary>
        /// NONE and any value outside the enum reach the default branch and throw, because the cast
        /// from byte itself never fails.
        /// </summary>
        static private MediaPacket ParsePacketWithType( BinaryReader reader, MediaPacketType packetType, int packetSize, int protocolVersion )
        {
            switch (packetType)
            {
                case MediaPacketType.ERROR:              return PacketMediaError.ParsePacket( reader, packetSize, protocolVersion );
                case MediaPacketType.VIDEO_DESCRIPTOR:   return PacketVideoDescriptor.ParsePacket( reader, packetSize, protocolVersion );
                case MediaPacketType.VIDEO_DATA:         return PacketVideoData.ParsePacket( reader, packetSize, protocolVersion );
                case MediaPacketType.VIDEO_DATA_BATCH:   return PacketVideoDataBatch.ParsePacket( reader, packetSize, protocolVersion );
                default:
                    throw new Exception( string.Format( "Wrong Packet Type: {0}.", packetType ) );
            }
        }

        private void SerializeHeader( BinaryWriter writer )
        {
            // Check if packet size is bigger than packet header representation.
            if ((PacketSize & 0xff000000) != 0)
            {
                // A size of 16,777,216 (2^24) or more, or a negative size, has bits in the top
                // byte that would overwrite the type, so it is rejected before anything is
                // written.
                throw new Exception( "Packet size can't be greater than 16MB." );
            }

            // Packet type - MSB, Packet size - remaining bytes.
            uint header = ( (uint)PacketType << 24 ) | (uint)PacketSize;
            writer.Write( header );
        }

        static private async Task<byte[]> ReadSizeInBytesAsync( Stream stream, int sizeInBytes, CancellationToken cancellationToken = new CancellationToken() )
        {
            byte[] ret = new byte[sizeInBytes];

            int sizeRead = 0;
            // ReadAsync may return fewer bytes than asked for, so the loop continues until
            // sizeInBytes are filled. A return of 0 means the stream ended mid-packet and raises
            // IOException, and a size of 0 returns an empty array without reading.
            while (sizeRead < sizeInBytes)
            {
                int readCount = await stream.ReadAsync( ret, sizeRead, (int)sizeInBytes - sizeRead, cancellationToken );
                if (readCount == 0)
                {
                    throw new IOException( "End of the reading stream." );
                }

                sizeRead += readCount;
            }

            return ret;
        }
    }
}
