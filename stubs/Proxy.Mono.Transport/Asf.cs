// Stand-in part of the transport: the application framework (ASF) that a client application such
// as the remote control implements, the data writer it sends through, and the message framing.
// The product's wire protocol is not in the repository; AsfFrame is this stand-in's own framing,
// used alike over a network transport and by the recording files of the disk transport.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.Packet;

namespace Proxy.Mono.Transport.Packet
{
    /// <summary>
    /// The product type that the server names with trial information.
    /// </summary>
    public enum ProductTypeEnum
    {
        Unknown = 0
    }
}

namespace Proxy.Mono.Transport.PrxNetClient.Asf
{
    public enum MediumType : byte
    {
        None = 0,
        DISPLAY = 1,
        KEYBOARD_MOUSE = 2,
        Runtime = 3,
        ClipboardApp = 4,
        Asf_MEDIUM_GUI_WEBTMCLIENT_READ = 5,
        Asf_MEDIUM_GUI_WEBTMCLIENT_WRITE = 6,
        Stream30 = 30,
        Stream31 = 31
    }

    public enum ItemNameType : byte
    {
        SIGNON_KEY = 0,
        SESSION_KEY = 1,
        SESSION_PATH = 2,
        relay = 3,
        Proxyport = 4
    }

    public enum CompressionType : byte
    {
        NONE = 0,
        ZLIB = 1
    }

    public class ASF_PAYLOAD_SET_COMPRESSION
    {
        public CompressionType idAlgorithm;
        public uint dwOptions;
    }

    public class ASF_MED_FYI_ACTUAL_PROTOCOL
    {
        public ushort protocolNumber;
    }

    public delegate void MediumHandlerIncomingEventHandler(IAsfMediumHandlerIncoming sender);
    public delegate void MediumHandlerOutgoingEventHandler(IAsfMediumHandlerOutgoing sender);

    /// <summary>
    /// What an application sends to its peer.
    /// </summary>
    public interface IAsfDataWriter
    {
        void SendMediumControlReqGrantControl(MediumType medium, bool unconditional);
        void SendMediumControlReqReleaseControl(MediumType medium);
        void SendSysSetPlayLimit(uint milliseconds);
        void SendSysSetPlayPosition(uint milliseconds);
        void SendSysReqAppOptions(APPOPTION[] options);
        void SendMediumControlReqCommandSuppress(bool suppress);
        void SendMediumControlReqCommandBlank(bool blank);
        void SendSysFyiAppSinkAttached(string application);
        void SendMediumStart(MediumType medium);
        void SendMediumStop(MediumType medium);
        void SendMediumControlSetCompression(MediumType medium, CompressionType compression, int options);
        void SendSysReqConnect(ItemNameType itemType, string item);
        void SendMediumControlReqStart(MediumType medium, int protocolVersion);
    }

    public interface IAsfMediumHandlerIncoming
    {
        event MediumHandlerIncomingEventHandler MediumHandlerIncomingStopped;
        MediumType IncomingMediumId { get; }
        void InitIncoming(IAsfDataWriter writer);
        void OnStartIncoming();
        void OnStopIncoming();
        Task ProcessData(byte[] data, int offset, int count);
        void ProcessMediumControlSetCompression(ASF_PAYLOAD_SET_COMPRESSION med);
        void ProcessMediumControlFyiActualProtocol(ASF_MED_FYI_ACTUAL_PROTOCOL med);
    }

    public interface IAsfMediumHandlerOutgoing
    {
        event MediumHandlerOutgoingEventHandler MediumHandlerOutgoingStopped;
        MediumType OutgoingMediumId { get; }
        int OutgoingMediumRequestedVersion { get; }
        Stream GetOutgoingStream();
        void OnStartOutgoing(IAsfDataWriter writer, int protocolVersion);
        void OnRequestStopOutgoing();
    }

    public interface IAsfApplicationViewer
    {
        void ProcessTick(uint deltaHundredths);
        void ProcessTime(uint milliseconds);
        void ProcessEndOfSession();
        void ProcessSessionLength(uint sessionLength);
        void ProcessControlId(long controlId);
        void ProcessControlId(Guid controlId);
    }

    public interface IAsfApplication
    {
        void ProcessApplicationOptionsRequest(ASF_SYS_REQ_APPOPTIONS options);
        void ProcessApplicationOptions(ASF_FYI_APPOPTIONS options);
        void ProcessTrialInformation(DateTime trialExpirationDate, ProductTypeEnum productType);
        IAsfMediumHandlerIncoming MediumHandlerIncoming { get; }
        IAsfMediumHandlerOutgoing MediumHandlerOutgoing { get; }
        bool SupportsViewer();
        IAsfApplicationViewer GetViewer();
        ItemNameType TargetItemType { get; }
        string TargetItem { get; }
        void ShowHostMessage(uint info, ushort count, string message);
        void PeerRequestedApplication(string application);
        void PeerSinkAttached(string peerApplication);
        void LocalSinkAttached();
    }

    public static class Util
    {
        /// <summary>
        /// Lays the bytes over the structure's marshalled layout.
        /// </summary>
        public static T BufferToStruct<T>(byte[] buffer)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }

    /// <summary>
    /// The messages of the stand-in framing, in both directions.
    /// </summary>
    public enum AsfMessage : byte
    {
        Connect = 1, Connected, Error, AppSinkAttached, ReqConnect, ReqStart, ReqStop, MediumStart, MediumStop,
        SetCompression, ActualProtocol, Data, ReqGrantControl, ReqReleaseControl, ControlId, ControlIdGuid,
        SetPlayLimit, SetPlayPosition, ReqAppOptions, FyiAppOptions, CommandSuppress, CommandBlank,
        Time, Tick, SessionLength, EndOfSession, HostMessage, TrialInformation, VersionDetail, PeerInfo,
        ClipboardEnable, ClipboardGetFormats, ClipboardFormats, ClipboardGetData, ClipboardData, ClipboardPut
    }

    /// <summary>
    /// One message: a byte for the message, a byte for the medium, the payload length (4 bytes,
    /// little endian) and the payload, whose values BinaryWriter writes (strings length-prefixed
    /// UTF-8).
    /// </summary>
    public class AsfFrame
    {
        public const int HeaderSize = 6;

        public AsfFrame(AsfMessage message, MediumType medium, byte[] payload)
        {
            Message = message;
            Medium = medium;
            Payload = payload ?? new byte[0];
        }

        public AsfMessage Message { get; private set; }
        public MediumType Medium { get; private set; }
        public byte[] Payload { get; private set; }

        public static AsfFrame Create(AsfMessage message, MediumType medium = MediumType.None, Action<BinaryWriter> body = null)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.UTF8))
                body?.Invoke(w);
            return new AsfFrame(message, medium, ms.ToArray());
        }

        public BinaryReader Reader()
        {
            return new BinaryReader(new MemoryStream(Payload), Encoding.UTF8);
        }

        public byte[] ToArray()
        {
            byte[] bytes = new byte[HeaderSize + Payload.Length];
            bytes[0] = (byte)Message;
            bytes[1] = (byte)Medium;
            BitConverter.GetBytes(Payload.Length).CopyTo(bytes, 2);
            Payload.CopyTo(bytes, HeaderSize);
            return bytes;
        }

        /// <summary>
        /// The frame at the start of the bytes, or null while they hold less than a whole frame.
        /// </summary>
        public static AsfFrame Parse(byte[] buffer, int offset, int count, out int used)
        {
            used = 0;
            if (count < HeaderSize)
                return null;
            int length = BitConverter.ToInt32(buffer, offset + 2);
            if (count < HeaderSize + length)
                return null;
            byte[] payload = new byte[length];
            Array.Copy(buffer, offset + HeaderSize, payload, 0, length);
            used = HeaderSize + length;
            return new AsfFrame((AsfMessage)buffer[offset], (MediumType)buffer[offset + 1], payload);
        }

        /// <summary>
        /// The next frame of the stream, or null at its end.
        /// </summary>
        public static async Task<AsfFrame> ReadAsync(Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            byte[] header = new byte[HeaderSize];
            if (!await ReadFullAsync(stream, header, cancellationToken).ConfigureAwait(false))
                return null;
            byte[] payload = new byte[BitConverter.ToInt32(header, 2)];
            if (!await ReadFullAsync(stream, payload, cancellationToken).ConfigureAwait(false))
                throw new EndOfStreamException();
            return new AsfFrame((AsfMessage)header[0], (MediumType)header[1], payload);
        }

        private static async Task<bool> ReadFullAsync(Stream stream, byte[] buffer, CancellationToken cancellationToken)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int n = await stream.ReadAsync(buffer, done, buffer.Length - done, cancellationToken).ConfigureAwait(false);
                if (n == 0)
                {
                    if (done == 0)
                        return false;
                    throw new EndOfStreamException();
                }
                done += n;
            }
            return true;
        }

        public static void WriteOptions(BinaryWriter w, APPOPTION[] options)
        {
            w.Write(options.Length);
            foreach (APPOPTION option in options)
            {
                w.Write(option.AppOptionId);
                w.Write(option.AppOptionData.Length);
                w.Write(option.AppOptionData);
            }
        }

        public static APPOPTION[] ReadOptions(BinaryReader r)
        {
            var options = new APPOPTION[r.ReadInt32()];
            for (int i = 0; i < options.Length; i++)
                options[i] = new APPOPTION { AppOptionId = r.ReadUInt32(), AppOptionData = r.ReadBytes(r.ReadInt32()) };
            return options;
        }
    }
}
