using Ionic.Zlib;
using System;
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    // Deflate the given buffer into the given stream
    class DataStreamCompression
    {
        /// <summary>
        /// One codec per instance keeps the deflate state between calls, so output from successive
        /// calls forms a single stream and instances must not be shared across threads.
        /// </summary>
        private ZlibCodec zlib;

        public DataStreamCompression(int CompressionLevel)
        {
            zlib = new ZlibCodec(CompressionMode.Compress);
            zlib.CompressLevel = (Ionic.Zlib.CompressionLevel)CompressionLevel;
        }

        /// <summary>
        /// Compresses Count bytes from Offset and sync-flushes the deflate stream, writing compressed
        /// output to StreamDest in chunks of up to 4096 bytes.
        /// </summary>
        public void DeflateToStream(byte[] UncompressedSrc, int Offset, int Count, Stream StreamDest)
        {
            // 4K output buffer
            byte[] tmpBuffer = new byte[4096];
            int rc;

            zlib.InputBuffer = UncompressedSrc;
            zlib.NextIn = Offset;
            zlib.AvailableBytesIn = Count;
            zlib.OutputBuffer = tmpBuffer;

            // Keeps going while input remains or the last call filled the whole buffer, since a
            // full buffer means deflate may still hold pending output.
            do
            {
                zlib.NextOut = 0;
                zlib.AvailableBytesOut = tmpBuffer.Length;
                rc = zlib.Deflate(FlushType.None);
                if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END)
                {
                    throw new Exception("deflating: " + zlib.Message);
                }
                StreamDest.Write(tmpBuffer, 0, tmpBuffer.Length - zlib.AvailableBytesOut);
            } while (zlib.AvailableBytesIn > 0 || zlib.AvailableBytesOut == 0);

            // Flush output
            do
            {
                zlib.NextOut = 0;
                zlib.AvailableBytesOut = tmpBuffer.Length;
                // Sync forces out everything deflate has buffered, which the FlushType.None loop
                // can leave behind, while keeping the stream open for the next call.
                rc = zlib.Deflate(FlushType.Sync);
                if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END)
                {
                    throw new Exception("deflating: " + zlib.Message);
                }
                // Skips empty writes once the flush call has nothing left to emit.
                if (tmpBuffer.Length - zlib.AvailableBytesOut > 0)
                {
                    StreamDest.Write(tmpBuffer, 0, tmpBuffer.Length - zlib.AvailableBytesOut);
                }
            }
            while (zlib.AvailableBytesIn > 0 || zlib.AvailableBytesOut == 0);
        }
    }
}
