// Stand-in part of the transport: the blocking ring buffer that carries a medium's bytes between
// the session and an application's reader or writer.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Proxy.Mono.Transport.PrxNetClient
{
    /// <summary>
    /// A bounded byte pipe: Read waits for data, Write waits for room. Position counts the bytes
    /// read so far and Length the bytes waiting. After CancelCurrentOperations, Read returns what
    /// is left and then 0 (end of stream), and Write drops its data, until ResetCancel.
    /// </summary>
    public class RingBufferStream : Stream
    {
        private readonly object sync = new object();
        private readonly byte[] buffer;
        private int head;
        private int count;
        private long position;
        private bool cancelled;

        public RingBufferStream(int capacity)
        {
            buffer = new byte[capacity];
        }

        public override int Read(byte[] destination, int offset, int size)
        {
            lock (sync)
            {
                while (count == 0 && !cancelled)
                    Monitor.Wait(sync);
                int n = Math.Min(size, count);
                for (int i = 0; i < n; i++)
                    destination[offset + i] = buffer[(head + i) % buffer.Length];
                head = (head + n) % buffer.Length;
                count -= n;
                position += n;
                Monitor.PulseAll(sync);
                return n;
            }
        }

        public override void Write(byte[] source, int offset, int size)
        {
            lock (sync)
            {
                while (size > 0)
                {
                    while (count == buffer.Length && !cancelled)
                        Monitor.Wait(sync);
                    if (cancelled)
                        return;
                    int n = Math.Min(size, buffer.Length - count);
                    for (int i = 0; i < n; i++)
                        buffer[(head + count + i) % buffer.Length] = source[offset + i];
                    count += n;
                    offset += n;
                    size -= n;
                    Monitor.PulseAll(sync);
                }
            }
        }

        /// <summary>
        /// Writes in the caller's thread, so a full buffer holds the caller back.
        /// </summary>
        public override Task WriteAsync(byte[] source, int offset, int size, CancellationToken cancellationToken)
        {
            Write(source, offset, size);
            return Task.CompletedTask;
        }

        public void CancelCurrentOperations()
        {
            lock (sync)
            {
                cancelled = true;
                Monitor.PulseAll(sync);
            }
        }

        public void ResetCancel()
        {
            lock (sync)
                cancelled = false;
        }

        public override void Flush()
        {
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }

        public override long Length
        {
            get { lock (sync) return count; }
        }

        public override long Position
        {
            get { lock (sync) return position; }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
