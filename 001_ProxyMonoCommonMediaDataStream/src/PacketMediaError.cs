/*
 * Carries an error code and an optional message. The body is the code, then the message's UTF-8
 * byte length, then those bytes. A null or empty message is written as length 0 and parses back as
 * null.
 */
using System;
using System.IO;
using System.Text;

namespace Proxy.Mono.Common.MediaDataStream
{
    public class PacketMediaError : MediaPacket
    {

        public PacketMediaError() : base( MediaPacketType.ERROR ) { }
        public PacketMediaError( int errorCode, string errorString ) : base( MediaPacketType.ERROR )
        {
            ErrorCode = errorCode;
            ErrorString = errorString;
        }

        public int ErrorCode { get; private set; }
        public string ErrorString { get; private set;  }

        public override int PacketSize
        {
            // Counts UTF-8 bytes, not characters, to match what SerializePacket writes; e.g. "abc"
            // gives 8 + 3 = 11, and Size 15.
            get { return MinSize + ( string.IsNullOrEmpty( ErrorString ) ? 0 : Encoding.UTF8.GetByteCount( ErrorString ) ); }
        }
        static public int MinSize
        {
            get { return sizeof( int) + sizeof( int ); }
        }

        protected override void SerializePacket( BinaryWriter writer )
        {
            writer.Write( ErrorCode );
            if (string.IsNullOrEmpty( ErrorString ))
            {
                // Write ErrorStringLength.
                writer.Write( (int)0 );
            }
            else
            {
                // Encode ErrorString to byte[].
                byte[] errorString = Encoding.UTF8.GetBytes( ErrorString );

                // Write ErrorStringLength.
                writer.Write( errorString.Length );

                // Write ErrorString buffer.
                writer.Write( errorString );
            }
        }

        static internal PacketMediaError ParsePacket( BinaryReader reader, int packetSize, int protocolVersion)
        {
            // The 8-byte minimum covers the code and length fields, which are always present.
            if (packetSize < MinSize)
            {
                throw new Exception( string.Format( "Wrong size of serialized PacketMediaError: {0}", packetSize ) );
            }

            int errorCode = reader.ReadInt32();
            int errorStringSize = reader.ReadInt32();

            string errorString = null;
            // A length of 0 or below leaves the message null, and no further bytes are read.
            if (errorStringSize > 0)
            {
                byte[] buffer = reader.ReadBytes( errorStringSize );

                // Decode byte[] with error description.
                errorString = Encoding.UTF8.GetString( buffer );
            }

            return new PacketMediaError( errorCode, errorString );
        }
    }
}
