/*
 * Carries one chunk of encoded video for a stream. The body is stream ID, flags, presentation
 * time, decode time and payload length, followed by the payload bytes. The seven-argument
 * constructor lets a slice of a larger buffer be sent, because SerializePacket writes only
 * DataSize bytes of Data starting at DataOffset. Parsing always yields a fresh array with offset
 * 0.
 */
using System;
using System.IO;

namespace Proxy.Mono.Common.MediaDataStream
{
    public class PacketVideoData : MediaPacket
    {
        /// <summary>
        /// Bit flags that can be combined and are sent as a short; e.g. KeyFrame | EndOfStream is
        /// 5.
        /// </summary>
        [Flags]
        public enum MediaFlags : short
        {
            None            = 0,
            KeyFrame        = 1,
            CodecConfig     = 2,
            EndOfStream     = 4,
            PartialFrame    = 8
        }

        public PacketVideoData() : base( MediaPacketType.VIDEO_DATA ) { }
        public PacketVideoData( short mediaStreamID, MediaFlags flags, Int64 presentationTimeUs, Int64 decodeTimeUs, byte[] data ) : base( MediaPacketType.VIDEO_DATA )
        {
            if (data == null && DataSize != 0)
            {
                throw new ArgumentException( "Data size should be zero if data is missing." );
            }

            MediaStreamID = mediaStreamID;
            Flags = flags;
            PresentationTimeUs = presentationTimeUs;
            DecodeTimeUs = decodeTimeUs;
            Data = data;
            DataOffset = 0;
            // With a null array, DataSize and the payload length sent on the wire are both 0.
            DataSize = data != null ? data.Length : 0;
        }
        public PacketVideoData( short mediaStreamID, MediaFlags flags, Int64 presentationTimeUs, Int64 decodeTimeUs, byte[] data, int dataOffset, int dataSize ) : base( MediaPacketType.VIDEO_DATA )
        {
            if (data == null && DataSize != 0)
            {
                throw new ArgumentException( "Data size should be zero if data is missing." );
            }

            MediaStreamID = mediaStreamID;
            Flags = flags;
            PresentationTimeUs = presentationTimeUs;
            DecodeTimeUs = decodeTimeUs;
            Data = data;
            DataOffset = dataOffset;
            // Offset and size are stored as given and passed straight to BinaryWriter.Write, so
            // they must lie within data.
            DataSize = dataSize;
        }

        public short MediaStreamID { get; set; }

        public MediaFlags Flags { get; private set; }
        public Int64 PresentationTimeUs { get; private set; }
        public Int64 DecodeTimeUs { get; private set; }
        public byte[] Data { get; private set; }
        public int DataOffset { get; private set; }
        public int DataSize { get; private set; }

        public override int PacketSize
        {
            get { return MinSize + DataSize; }
        }

        static public int MinSize
        {
            // 2 + 2 + 8 + 8 + 4 = 24 fixed bytes, so a 1,000-byte payload gives PacketSize 1,024
            // and Size 1,028.
            get { return sizeof( short) + sizeof( short ) + sizeof( Int64 ) + sizeof( Int64 ) + sizeof( int ); }
        }

        protected override void SerializePacket( BinaryWriter writer )
        {
            writer.Write( MediaStreamID );

            writer.Write( (short)Flags );

            writer.Write( PresentationTimeUs );

            writer.Write( DecodeTimeUs );

            writer.Write( DataSize );

            if (DataSize > 0)
            {
                // Send the payload.
                writer.Write( Data, DataOffset, DataSize );
            }
        }

        // Packed must be already parsed ( Type and Size );
        static internal PacketVideoData ParsePacket( BinaryReader reader, int packetSize, int protocolVersion )
        {
            if (packetSize < MinSize)
            {
                throw new Exception( string.Format( "Wrong size of serialized PacketVideoData: {0}", packetSize ) );
            }

            short mediaStreamID = reader.ReadInt16();

            MediaFlags flags = (MediaFlags)reader.ReadInt16();

            Int64 presentationTimeUs = reader.ReadInt64();

            Int64 decodeTimeUs = reader.ReadInt64();

            int dataSize = reader.ReadInt32();
            byte[] data = null;
            // A length of 0 or below leaves data null.
            if (dataSize > 0)
            {
                // Read data buffer.
                data = reader.ReadBytes( dataSize );
            }

            // The five-argument constructor takes DataSize from the length of the array that
            // ReadBytes returned.
            return new PacketVideoData( mediaStreamID, flags, presentationTimeUs, decodeTimeUs, data );
        }
    }
}
