using System;
using Proxy.Mono.Transport.PrxNetClient;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// Implemented by whatever needs to know how far a consumer has read through a
    /// RingBufferStreamWithReadTracking.
    /// </summary>
    public interface IRingBufferStreamWithReadTrackingReceiver
    {
        /// <summary>
        /// Receives the stream's Position after each Read call, including a read that returned zero
        /// bytes.
        /// </summary>
        void BytesRead(long CurrentPosition);
    }

    /// <summary>
    /// Ring buffer stream that notifies when bytes are read.
    /// </summary>
    public class RingBufferStreamWithReadTracking : RingBufferStream
    {
        /// <summary>
        /// This delegate is declared but the class reports reads through the receiver interface,
        /// not through an event.
        /// </summary>
        public delegate void BytesReadEventHandler(int ByteCount, long CurrentPosition);

        /// <summary>
        /// At most one receiver at a time; SetReceiver throws while one is set.
        /// </summary>
        IRingBufferStreamWithReadTrackingReceiver receiver;

        /// <summary>
        /// Initializes a new instance of the RingBufferStreamWithReadTracking class.
        /// </summary>
        public RingBufferStreamWithReadTracking()
            : base(4096)
        {
            // No receiver until SetReceiver is called, so reads notify nobody.
            receiver = null;
        }

        /// <summary>
        /// Initializes a new instance of the RingBufferStreamWithReadTracking class.
        /// </summary>
        public RingBufferStreamWithReadTracking(int Capacity)
            : base(Capacity)
        {
            receiver = null;
        }

        /// <summary>
        /// Reads bytes from the ring buffer.  Notifies receiver that it read some bytes.
        /// </summary>
        /// <param name="buffer">Buffer in which to write read bytes.</param>
        /// <param name="offset">Offset in buffer at which to start writing.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <returns>Number of bytes actually read.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // The base read runs first so that the position passed to the receiver already
            // includes these bytes.
            int retVal = base.Read(buffer, offset, count);
            NotifyBytesRead();
            return retVal;
        }

        /// <summary>
        /// Sets the receiver.  This can only be set once.  To change the receiver object, 
        /// call ClearReceiver, then call SetReceiver again.
        /// </summary>
        /// <param name="Receiver"></param>
        public void SetReceiver(IRingBufferStreamWithReadTrackingReceiver Receiver)
        {
            // Replacing a receiver needs an explicit ClearReceiver first, so a second caller
            // cannot silently take over notifications.
            if (receiver != null)
                throw new Exception("IRingBufferStreamWithReadTrackingReceiver already defined");

            receiver = Receiver;
        }

        /// <summary>
        /// Removes the current receiver.
        /// </summary>
        public void ClearReceiver()
        {
            receiver = null;
        }

        /// <summary>
        /// Notifies receiver that data has been read, and tells it where the current "reader" pointer is in the buffer.
        /// </summary>
        private void NotifyBytesRead()
        {
            // The field is copied to a local so that a concurrent ClearReceiver between the null
            // check and the call cannot cause a null dereference.
            IRingBufferStreamWithReadTrackingReceiver r = receiver;
            if (r != null)
            {
                r.BytesRead(base.Position);
            }
        }
    }
}
