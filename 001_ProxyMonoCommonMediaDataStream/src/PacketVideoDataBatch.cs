/*
 * Groups several video data packets into one. The body is a count followed by each member
 * serialized in full, header included. BatchDataSize keeps a running sum of the members' Size
 * values, so PacketSize is known without serializing. Add keeps this sum current; adding to
 * VideoDataBatch directly does not update it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Proxy.Mono.Common.MediaDataStream
{
    public class PacketVideoDataBatch : MediaPacket
    {

        public PacketVideoDataBatch() : base( MediaPacketType.VIDEO_DATA_BATCH ) { }
        public PacketVideoDataBatch(List<PacketVideoData> videoDataBatch) :  base( MediaPacketType.VIDEO_DATA_BATCH )
        {
            if (videoDataBatch == null || videoDataBatch.Count == 0)
            {
                throw new ArgumentException( "Cant create an empty batch." );
            }

            VideoDataBatch = videoDataBatch;
            // Example: payloads of 100 and 200 bytes give member sizes 128 and 228, so
            // BatchDataSize is 356 and PacketSize is 360.
            BatchDataSize = VideoDataBatch.Sum( ( pkt ) => pkt.Size );
        }

        public PacketVideoDataBatch(PacketVideoData pkt) : base( MediaPacketType.VIDEO_DATA_BATCH )
        {
            VideoDataBatch = new List<PacketVideoData>();
            VideoDataBatch.Add( pkt );

            BatchDataSize = pkt.Size;
        }

        public void Add(PacketVideoData pkt)
        {
            VideoDataBatch.Add( pkt );
            BatchDataSize += pkt.Size;
        }

        public List<PacketVideoData> VideoDataBatch { get; private set; }
        public int BatchDataSize { get; private set; }

        /// <summary>
        /// A per-thread flag, set while this thread parses a batch's members, so that a nested
        /// batch is rejected without affecting parses on other threads.
        /// </summary>
        [ThreadStatic]
        private static bool parsingBatch;

        public override int PacketSize
        {
            get { return MinSize + BatchDataSize; }
        }

        static public int MinSize
        {
            get { return sizeof( int ); }
        }

        protected override void SerializePacket( BinaryWriter writer )
        {
            writer.Write( VideoDataBatch.Count );
            foreach (PacketVideoData packet in VideoDataBatch)
            {
                packet.Serialize( writer );
            }
        }

        static internal PacketVideoDataBatch ParsePacket( BinaryReader reader, int packetSize, int protocolVersion )
        {
            if (packetSize < MinSize)
            {
                throw new Exception( string.Format( "Wrong size of serialized PacketVideoDataBatch: {0}", packetSize ) );
            }

            if (parsingBatch)
            {
                throw new Exception( "Nested PacketVideoDataBatch is not allowed." );
            }

            int size = reader.ReadInt32();
            // A count of 0 leaves the list empty, and the constructor then throws
            // ArgumentException.
            List<PacketVideoData> list = new List<PacketVideoData>( size );

            parsingBatch = true;
            try
            {
                for (int count = 0; count < size; ++ count)
                {
                    // Each member goes through the general parser, so any member type other than
                    // video data fails this cast with InvalidCastException.
                    list.Add( (PacketVideoData)MediaPacket.Parse( reader, protocolVersion ) );
                }
            }
            finally
            {
                // Resetting in finally means an exception in one member does not leave this thread
                // rejecting every later batch.
                parsingBatch = false;
            }

            return new PacketVideoDataBatch( list );
        }
    }
}
