using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Utility.PrxLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Proxy.Mono.Transport.TransportDisk;

/// <summary>
/// <para>A recording file seen as the stream of a gateway that plays it back. What the viewer writes
/// is taken as its requests (connect, sink attached, target, display start, play limit and play
/// position); reading gives the answers and the recorded frames from the play position on, each
/// new time preceded by a time mark, up to the play limit, and the end of the session.</para>
/// <para>The file holds a header (RecordingInfo), records of a time in milliseconds and an AsfFrame,
/// and an index tree of RecNodes whose level-0 slots (RecSlot) give the file position and time of
/// every record where the display medium starts; a play position starts at the last such record
/// at or before it.</para>
/// </summary>
internal class AsfRecordingFileStream : Stream
{
    private const ulong LogCategory = 256;
    private const int HeaderSize = 32;
    private const uint ReadableVersion = 1;

    private readonly object WriteLock = new();
    private readonly Stream File;
    private readonly BinaryReader FileReader;
    private readonly RecordingInfo Info = new();
    private readonly MemoryBuffer Requests = new();
    private readonly MPSCMessageQueue<AsfFrame?> RequestQueue = new();
    private readonly Queue<AsfFrame> Answers = new();
    private InstanceLogger? instanceLogger;
    private byte[] Pending = [];
    private int PendingOffset;
    private long RecordPos;
    private uint PlayLimit;
    private uint LastTime = uint.MaxValue;
    private bool Playing;
    private bool AtEnd;
    private volatile bool Closed;

    public AsfRecordingFileStream(Stream file)
    {
        File = file;
        FileReader = new BinaryReader(file, Encoding.UTF8, true);
        File.Position = 0;
        Info.FileType = FileReader.ReadUInt16();
        Info.Version = FileReader.ReadUInt32();
        Info.MinVersion = FileReader.ReadUInt32();
        Info.RootNodePos = FileReader.ReadUInt32();
        Info.SlotsPerNode = FileReader.ReadUInt32();
        Info.NodeSize = FileReader.ReadUInt32();
        Info.ElapsedTime = FileReader.ReadUInt32();
        Info.Levels = FileReader.ReadUInt32();
        Info.ActualProtocol = FileReader.ReadUInt16();
        if (Info.MinVersion > ReadableVersion)
        {
            throw new UnsupportedRecordingFormatError();
        }
        Log.WriteInfo(LogCategory, "Recording: version {0}, {1} ms, {2} index levels", Info.Version, Info.ElapsedTime, Info.Levels);
    }

    public bool Connected => !Closed;

    public override int Read(byte[] buffer, int offset, int count)
    {
        while (PendingOffset == Pending.Length)
        {
            AsfFrame? frame = NextFrame();
            if (frame == null)
            {
                return 0;
            }
            Pending = frame.ToArray();
            PendingOffset = 0;
        }
        int n = Math.Min(count, Pending.Length - PendingOffset);
        Array.Copy(Pending, PendingOffset, buffer, offset, n);
        PendingOffset += n;
        return n;
    }

    /// <summary>
    /// A read waits for the viewer's writes, so it is not serialized with asynchronous writes as the
    /// base class would.
    /// </summary>
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        return Task.Run(() => Read(buffer, offset, count), cancellationToken);
    }

    /// <summary>
    /// The viewer's bytes are gathered until they make whole frames, which are queued for the
    /// reading side.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
        lock (WriteLock)
        {
            while (count > 0)
            {
                Requests.Optimize();
                int n = Math.Min(count, Requests.FreeSpaceSize);
                if (n == 0)
                {
                    throw new InvalidDataException("Request too large.");
                }
                Array.Copy(buffer, offset, Requests.Buffer, Requests.FreeSpaceOffset, n);
                Requests.DataWritten(n);
                offset += n;
                count -= n;

                AsfFrame? frame;
                while ((frame = AsfFrame.Parse(Requests.Buffer, Requests.DataOffset, Requests.DataSize, out int used)) != null)
                {
                    Requests.DataRead(used);
                    RequestQueue.Enqueue(frame);
                }
            }
        }
    }

    /// <summary>
    /// Requests are handled first, then answers given, then the next record played; with nothing
    /// to do, this waits for a request. Null once closed.
    /// </summary>
    private AsfFrame? NextFrame()
    {
        while (!Closed)
        {
            while (!RequestQueue.Empty)
            {
                Handle(RequestQueue.Dequeue(0));
            }
            if (Answers.Count > 0)
            {
                return Answers.Dequeue();
            }
            if (Playing && !AtEnd && NextRecord())
            {
                continue;
            }
            Handle(RequestQueue.Dequeue(Timeout.Infinite));
        }
        return null;
    }

    private void Handle(AsfFrame? request)
    {
        if (request == null)
        {
            return;
        }
        BinaryReader r = request.Reader();
        switch (request.Message)
        {
            case AsfMessage.Connect:
                Answers.Enqueue(AsfFrame.Create(AsfMessage.Connected, MediumType.None, w => { w.Write(0L); w.Write(Guid.Empty.ToByteArray()); }));
                break;
            case AsfMessage.AppSinkAttached:
                string application = r.ReadString();
                Answers.Enqueue(AsfFrame.Create(AsfMessage.AppSinkAttached, MediumType.None, w => w.Write(application)));
                break;
            case AsfMessage.ReqConnect:
                Answers.Enqueue(AsfFrame.Create(AsfMessage.SessionLength, MediumType.None, w => w.Write(Info.ElapsedTime)));
                break;
            case AsfMessage.ReqStart when request.Medium == MediumType.DISPLAY:
                Answers.Enqueue(AsfFrame.Create(AsfMessage.ActualProtocol, MediumType.DISPLAY, w => w.Write(Info.ActualProtocol)));
                break;
            case AsfMessage.SetPlayLimit:
                PlayLimit = r.ReadUInt32();
                break;
            case AsfMessage.SetPlayPosition:
                uint position = r.ReadUInt32();
                RecordPos = FindStart(position);
                Log.WriteInfo(LogCategory, "Play position {0} ms starts at byte {1}", position, RecordPos);
                LastTime = uint.MaxValue;
                Playing = true;
                AtEnd = false;
                break;
        }
    }

    /// <summary>
    /// Queues the next record with its time mark; false while the record lies past the play
    /// limit. A display start is followed by a time mark, since the viewer counts time anew there.
    /// </summary>
    private bool NextRecord()
    {
        File.Position = RecordPos;
        byte[] head = FileReader.ReadBytes(4 + AsfFrame.HeaderSize);
        AsfFrame? frame = null;
        uint time = LastTime;
        if (head.Length == 4 + AsfFrame.HeaderSize)
        {
            time = BitConverter.ToUInt32(head, 0);
            if (time > PlayLimit)
            {
                return false;
            }
            byte[] payload = FileReader.ReadBytes(BitConverter.ToInt32(head, 6));
            if (payload.Length == BitConverter.ToInt32(head, 6))
            {
                frame = new AsfFrame((AsfMessage)head[4], (MediumType)head[5], payload);
                RecordPos = File.Position;
            }
        }
        frame ??= AsfFrame.Create(AsfMessage.EndOfSession);

        bool start = frame.Message == AsfMessage.MediumStart;
        if (start)
        {
            Answers.Enqueue(frame);
        }
        if (start || time != LastTime)
        {
            LastTime = time;
            Answers.Enqueue(AsfFrame.Create(AsfMessage.Time, MediumType.None, w => w.Write(time)));
        }
        if (!start)
        {
            Answers.Enqueue(frame);
        }
        AtEnd = frame.Message == AsfMessage.EndOfSession;
        return true;
    }

    /// <summary>
    /// Walks the index from the root, at each level taking the last slot at or before the time.
    /// Each level's node is kept in RecordingInfo until another node of that level is needed.
    /// </summary>
    private long FindStart(uint time)
    {
        if (Info.Levels == 0)
        {
            return HeaderSize;
        }
        uint pos = Info.RootNodePos;
        for (int level = (int)Info.Levels - 1; level >= 0; level--)
        {
            if (Info.Nodes[level] == null || Info.NodePos[level] != pos)
            {
                File.Position = pos;
                var node = new RecNode(Info.SlotsPerNode) { Level = FileReader.ReadByte(), NumberOfSlots = FileReader.ReadByte() };
                foreach (RecSlot slot in node.Slots)
                {
                    slot.Pos = FileReader.ReadUInt32();
                    slot.Time = FileReader.ReadUInt32();
                }
                Info.Nodes[level] = node;
                Info.NodePos[level] = pos;
            }
            RecNode current = Info.Nodes[level];
            int i = 0;
            while (i + 1 < current.NumberOfSlots && current.Slots[i + 1].Time <= time)
            {
                i++;
            }
            pos = current.Slots[i].Pos;
        }
        return pos;
    }

    protected override void Dispose(bool disposing)
    {
        if (!Closed)
        {
            Closed = true;
            RequestQueue.Enqueue(null);
        }
        base.Dispose(disposing);
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    private InstanceLogger Log => instanceLogger ??= new InstanceLogger(Debug.Log, this);
}
