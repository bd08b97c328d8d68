/*
 * Inflates deflate-compressed buffers with one zlib codec that is kept between calls, so one
 * compressed stream can continue across successive input buffers. Each method points the codec at
 * the caller's bytes and calls Inflate until the input is consumed and the last call leaves output
 * space unused. The inflated data either goes to a Stream in chunks of up to 4096 bytes,
 * asynchronously, or into a caller-owned list of byte arrays. Both methods change the same codec
 * state, so calls must not overlap.
 */
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    // Inflate the given buffer into the given stream or buffer list
    class DataStreamDecompression
    {
        /// <summary>
        /// Holds the inflate state across calls: input not yet consumed and partial deflate blocks
        /// carry over to the next call.
        /// </summary>
        private ZlibCodec zlib;

        public DataStreamDecompression(int CompressionLevel)
        {
            zlib = new ZlibCodec(CompressionMode.Decompress);
            zlib.CompressLevel = (Ionic.Zlib.CompressionLevel)CompressionLevel;
        }

        /// <summary>
        /// Inflates Count bytes starting at Offset, writes every produced chunk to StreamDest and
        /// returns the total number of bytes written. The output buffer is a new 4096-byte array on
        /// each call, and each chunk is awaited before the next Inflate, which reuses that buffer.
        /// </summary>
        public async Task<int> InflateToStreamAsync(byte[] CompressedSrc, int Offset, int Count, Stream StreamDest)
        {
            int TotalBytesWritten = 0;
            zlib.InputBuffer = CompressedSrc;
            zlib.NextIn = Offset;
            zlib.AvailableBytesIn = Count;


            byte[] tmpBuffer = new byte[4096];
            zlib.OutputBuffer = tmpBuffer;

            int rc;

            // Loops while input remains or the last call filled all 4096 bytes, because a full
            // output buffer can mean more inflated data is still pending.
            do
            {
                zlib.NextOut = 0;
                zlib.AvailableBytesOut = tmpBuffer.Length;

                rc = zlib.Inflate(FlushType.None);
                if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END)
                {
                    throw new Exception("inflating: " + zlib.Message);
                }
                // The chunk length is the buffer size minus the space the codec left unused, e.g.
                // 4096 - 1000 = 3096 bytes produced.
                TotalBytesWritten += (tmpBuffer.Length - zlib.AvailableBytesOut);
                await StreamDest.WriteAsync(zlib.OutputBuffer, 0, tmpBuffer.Length - zlib.AvailableBytesOut);
            } while (zlib.AvailableBytesIn > 0 || zlib.AvailableBytesOut == 0);

            // A second pass with FlushType.Finish collects any output the codec still holds after
            // the input is used up. It uses the same loop condition and skips empty writes.
            do
            {
                zlib.NextOut = 0;
                zlib.AvailableBytesOut = tmpBuffer.Length;
                rc = zlib.Inflate(FlushType.Finish);

                if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END)
                {
                    throw new Exception("inflating: " + zlib.Message);
                }
                // Write only if any actual output
                if (tmpBuffer.Length - zlib.AvailableBytesOut > 0)
                {
                    TotalBytesWritten += (tmpBuffer.Length - zlib.AvailableBytesOut);
                    await StreamDest.WriteAsync(zlib.OutputBuffer, 0, tmpBuffer.Length - zlib.AvailableBytesOut);
                }
            } while (zlib.AvailableBytesIn > 0 || zlib.AvailableBytesOut == 0);

            return TotalBytesWritten;        
        }
        // Uses C# List<byte[]> outputBuffers.  May consume a large amount of memory "double memory" (on top of incoming buffer)
        // Limit this allocation at time of call, as necessary.
        public int InflateToBufferList(byte[] CompressedSrc, int Offset, int Count, List<byte[]> OutputBuffers)
        {
            // Inflates into OutputBuffers and returns how many bytes were produced; only that many
            // bytes, counted across the list in order, are valid. Filling always starts at offset
            // 0 of the first buffer, so earlier contents are overwritten, and existing buffers are
            // reused at their own lengths.
            int TotalBytesWritten = 0;

            zlib.InputBuffer = CompressedSrc;
            zlib.NextIn = Offset;
            zlib.AvailableBytesIn = Count;
            // An empty list gets one 4096-byte buffer so there is always a first output target.
            if (OutputBuffers.Count == 0)
                OutputBuffers.Add(new byte[4096]);
            // OutputBufferLevel is the index of the buffer being filled, and
            // OutputBufferLevelOffset is the next free byte in it.
            int OutputBufferLevel = 0;
            int OutputBufferLevelOffset = 0;

            int rc;
            // For example, 10000 inflated bytes into an empty list end in three 4096-byte buffers
            // filled with 4096, 4096 and 1808 bytes, and the method returns 10000.
            do
            {
                // Increment to next output buffer if necessary -- the current output buffer is full
                if (OutputBufferLevelOffset == OutputBuffers[OutputBufferLevel].Length)
                {
                    // A full buffer moves filling to the next list entry, and a new 4096-byte
                    // array is added only when the list has no more entries.
                    OutputBufferLevel += 1;
                    if (OutputBufferLevel >= OutputBuffers.Count)
                        // May consume a great deal more memory "double memory" - watch out with large inflate to list calls
                        OutputBuffers.Add(new byte[4096]);
                    OutputBufferLevelOffset = 0;
                }
                // Each pass points the codec at the free tail of the current buffer, so output
                // continues where the previous pass stopped.
                zlib.OutputBuffer = OutputBuffers[OutputBufferLevel];
                zlib.NextOut = OutputBufferLevelOffset;
                zlib.AvailableBytesOut = OutputBuffers[OutputBufferLevel].Length - OutputBufferLevelOffset;

                rc = zlib.Inflate(FlushType.None);
                if (rc != ZlibConstants.Z_OK && rc != ZlibConstants.Z_STREAM_END)
                {
                    throw new Exception(string.Format("InflateToBufferList Inflate() returns an error {0} {1}", rc, zlib.Message));
                }

                // The bytes produced are the free space before the call minus the space left after
                // it, and they advance the write position in the current buffer.
                int BytesWritten = OutputBuffers[OutputBufferLevel].Length - OutputBufferLevelOffset - zlib.AvailableBytesOut;
                if (BytesWritten > 0)
                {
                    TotalBytesWritten = TotalBytesWritten + BytesWritten;
                    OutputBufferLevelOffset += BytesWritten;
                }
            } while (zlib.AvailableBytesIn > 0 || zlib.AvailableBytesOut == 0);
            return TotalBytesWritten;
        }
    }
}
