using System;

namespace Proxy.Mono.Transport.TransportDisk;

/// <summary>
/// This object contains a byte buffer target for stream read or write. Also it has read/write index which points to free buffer area.
/// </summary>
internal class MemoryBuffer
{
    /// <summary>
    /// Initialize byte buffer and reset read/write index.
    /// </summary>
    /// <param name="size">Buffer Capacity</param>
    public MemoryBuffer(int size = 16384)
    {
        // The buffer length is fixed here; only the indexes move afterwards, so capacity never
        // grows.
        Buffer = new byte[size];
        Reset();
    }

    /// <summary>
    /// Reset read/write index.
    /// </summary>
    public void Reset()
    {
        DataOffset = 0;
        DataSize = 0;
        FreeSpaceOffset = 0;
        FreeSpaceSize = Buffer.Length;
    }

    /// <summary>
    /// Move read index in relative to <code>size</code>. Also new size of unread data in buffer is adjusted.
    /// </summary>
    /// <param name="size"></param>
    public void DataRead(int size)
    {
        // Consuming more than is buffered would drive DataSize negative, so the request is
        // rejected and no index changes.
        if (size > DataSize)
        {
            throw new InvalidOperationException("Wrong buffer operation. Data size is out of range.");
        }

        // Reading frees no space at the tail; FreeSpaceSize stays the same until Optimize reclaims
        // the consumed front.
        DataSize -= size;
        DataOffset += size;
    }

    /// <summary>
    /// Move write index in relative to <code>size</code>. Also new size of free space in buffer is adjusted.
    /// </summary>
    /// <param name="size"></param>
    public void DataWritten(int size)
    {
        // Rejecting oversize writes keeps FreeSpaceOffset + FreeSpaceSize equal to the buffer
        // length.
        if (size > FreeSpaceSize)
        {
            throw new InvalidOperationException("Wrong buffer operation. Data size is out of range.");
        }

        DataSize += size;
        FreeSpaceSize -= size;
        FreeSpaceOffset += size;
    }

    /// <summary>
    /// Copy the unread data from anywhere in the buffer to beginning of the buffer and Read/Write index is adjusted.
    /// </summary>
    public void Optimize()
    {
        // The copy is skipped when there is nothing to move or the data already starts at index 0.
        if (DataSize != 0 && DataOffset != 0)
        {
            Array.Copy(Buffer, DataOffset, Buffer, 0, DataSize);
        }

        DataOffset = 0;
        // Example: with 16384 bytes, DataOffset 10000 and DataSize 300, afterwards the data sits
        // at 0..299, FreeSpaceOffset is 300 and FreeSpaceSize is 16084.
        FreeSpaceOffset = DataSize;
        FreeSpaceSize = Buffer.Length - DataSize;
    }

    /// <summary>
    /// Read index in buffer. This pointer changes according to <code>DataRead()</code> function.
    /// </summary>
    public int DataOffset { get; private set; }

    /// <summary>
    /// Size of unread data in buffer. This attribute is changed by <code>DataRead()</code> and <code>DataWritten()</code> functions.
    /// </summary>
    public int DataSize { get; private set; }

    /// <summary>
    /// Write index in buffer. This pointer changes according to <code>DataWritten()</code> function.
    /// </summary>
    public int FreeSpaceOffset { get; private set; }

    /// <summary>
    /// Size of empty buffer area to be read. This attribute is changed by <code>DataRead()</code> and <code>DataWritten()</code> functions.
    /// </summary>
    public int FreeSpaceSize { get; private set; }

    /// <summary>
    /// Byte buffer itself.
    /// </summary>
    public byte[] Buffer { get; private set; }
}
