/*
 * Describes a media stream: its source kind, stream ID, screen ID and placement, size,
 * orientation, frame rate and codec. The body is a fixed 36-byte block of these fields. Only when
 * the codec is H264 does it add the SPS and PPS lengths, followed by the SPS and PPS bytes. For
 * any other codec, SPS and PPS are neither counted nor written, and they parse back as null.
 */
using System.IO;

namespace Proxy.Mono.Common.MediaDataStream
{
    /// <summary>
    /// Sent as an int. Only H264 makes the descriptor carry SPS and PPS.
    /// </summary>
    public enum CodecID
    {
        None    = 0,
        H264    = 1,
        VP8     = 2,
        AAC     = 3,
    }

    public enum CodecPixelFormat
    {
        None       = 0,
        YUV420P    = 1
    }

    /// <summary>
    /// Sent as an int in the first field of the descriptor body.
    /// </summary>
    public enum MediaType
    {
        None        = 0,
        Screen      = 1,
        Microphone  = 2,
        Camera      = 3
    }

    /// <summary>
    /// Sent as an int. The numbers are wire values and must keep their current assignments.
    /// </summary>
    public enum VideoOrientation
    {
        None        = 0,
        Up          = 1,
        UpMirrored  = 2,
        Down        = 3,
        DownMirrored    = 4,
        LeftMirrored    = 5,
        Right       = 6,
        RightMirrored   = 7,
        Left        = 8
    }

    public class PacketVideoDescriptor : MediaPacket
    {
        public PacketVideoDescriptor() : base( MediaPacketType.VIDEO_DESCRIPTOR ) { }
        public PacketVideoDescriptor( MediaType media, short mediaStreamID, short screenID, int screenOriginX, int screenOriginY, int screenWidth, int screenHeight, VideoOrientation orientation, int frameRate, CodecID codec, byte[] sps, byte[] pps)
            : base( MediaPacketType.VIDEO_DESCRIPTOR )
        {
            Media = media;

            MediaStreamID = mediaStreamID;

            ScreenID = screenID;
            ScreenOriginX = screenOriginX;
            ScreenOriginY = screenOriginY;
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;

            Orientation = orientation;

            FrameRate = frameRate;

            Codec = codec;

            SPS = sps;
            PPS = pps;
        }

        public MediaType Media { get; set; }

        public short MediaStreamID { get; set; }

        public short ScreenID { get; set; }
        public int ScreenOriginX { get; set; }
        public int ScreenOriginY { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }

        public VideoOrientation Orientation { get; set; }

        public int FrameRate { get; set; }

        public CodecID Codec { get; set; }

        public byte[] SPS { get; set; }
        public byte[] PPS { get; set; }

        public override int PacketSize
        {
            get
            {
                int size = MinSize;
                if (Codec == CodecID.H264)
                {
                    // H264 adds two 4-byte lengths plus the array bytes; e.g. a 20-byte SPS and a
                    // 4-byte PPS give 36 + 8 + 24 = 68, and Size 72.
                    size += sizeof( int ) + sizeof( int ) + ((SPS != null) ? SPS.Length : 0) + ((PPS != null) ? PPS.Length : 0);
                }
                return size;
            }
        }

        static public int MinSize
        {
            get
            {
                // One int for Media, two shorts for the stream and screen IDs, then seven ints
                // (origin X and Y, width, height, orientation, frame rate, codec): 4 + 2 + 2 + 28
                // = 36.
                return sizeof( int ) + sizeof( short ) + sizeof( short ) + sizeof( int ) + sizeof( int ) + sizeof( int ) + sizeof( int ) + sizeof( int ) + sizeof( int ) + sizeof( int );
            }
        }

        protected override void SerializePacket( BinaryWriter writer )
        {
            writer.Write( (int)Media );

            writer.Write( MediaStreamID );

            writer.Write( ScreenID );
            writer.Write( ScreenOriginX );
            writer.Write( ScreenOriginY );
            writer.Write( ScreenWidth );
            writer.Write( ScreenHeight );

            writer.Write( (int)Orientation );

            writer.Write( FrameRate );

            writer.Write( (int)Codec );

            // Both lengths come before both arrays, which is the order ParsePacket expects. A null
            // or empty array is written as length 0 with no bytes, matching the 0 that PacketSize
            // counts for it.
            if (Codec == CodecID.H264)
            {
                if (SPS != null && SPS.Length > 0)
                {
                    writer.Write( SPS.Length );
                }
                else
                {
                    writer.Write( (int)0 );
                }

                if (PPS != null && PPS.Length > 0)
                {
                    writer.Write( PPS.Length );
                }
                else
                {
                    writer.Write( (int)0 );
                }

                if (SPS != null && SPS.Length > 0)
                {
                    writer.Write( SPS );
                }

                if (PPS != null && PPS.Length > 0)
                {
                    writer.Write( PPS );
                }
            }
        }

        // Packed must be already parsed ( Type and Size );
        static internal PacketVideoDescriptor ParsePacket( BinaryReader reader, int packetSize, int protocolVersion )
        {
            if (packetSize < MinSize)
            {
                throw new System.Exception( string.Format( "Wrong size of serialized PacketVideoDescriptor: {0}", packetSize ) );
            }

            // Fields are read in the same order SerializePacket writes them. The enum casts accept
            // any int without checking that it is a defined value.
            MediaType media = (MediaType)reader.ReadInt32();

            short mediaStreamID = reader.ReadInt16();

            short screenID = reader.ReadInt16();
            int screenOriginX = reader.ReadInt32();
            int screenOriginY = reader.ReadInt32();
            int screenWidth = reader.ReadInt32();
            int screenHeight = reader.ReadInt32();

            VideoOrientation orientation = (VideoOrientation)reader.ReadInt32();

            int frameRate = reader.ReadInt32();

            CodecID codec = (CodecID)reader.ReadInt32();

            byte[] sps = null;
            byte[] pps = null;
            if (codec == CodecID.H264)
            {
                int spsSize = reader.ReadInt32();
                int ppsSize = reader.ReadInt32();

                // A length of 0 or below leaves that array null.
                if (spsSize > 0)
                {
                    sps = reader.ReadBytes( spsSize );
                }

                if (ppsSize > 0)
                {
                    pps = reader.ReadBytes( ppsSize );
                }
            }

            return new PacketVideoDescriptor( media, mediaStreamID, screenID, screenOriginX, screenOriginY, screenWidth, screenHeight, orientation, frameRate, codec, sps, pps );
        }
    }
}
