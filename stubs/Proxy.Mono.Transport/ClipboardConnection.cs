// Stand-in part of the transport: the client side of a clipboard connection ("cCL"), on which a
// remote control client shares the clipboard with the host, in the stand-in framing: the host's
// formats are asked for (ClipboardGetFormats, answered by ClipboardFormats: count, then per format
// its id u16, name, index i32 and size u32), a format's data likewise (ClipboardGetData: id and
// index, answered by ClipboardData: the bytes), the local clipboard is sent (ClipboardPut: count,
// then per format its id, name, index and length-prefixed data, a file's contents read out
// through the data object) and sharing is switched (ClipboardEnable: a bool).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Common.PrxClipboard;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;

namespace Proxy.Mono.Transport.MsgServer
{
    public partial class ClipboardMessageServer : IClipboardDataset
    {
        private readonly Guid? processId;
        private readonly SemaphoreSlim requests = new SemaphoreSlim(1);
        private ClientApplication connection;
        private TaskCompletionSource<AsfFrame> reply;

        public ClipboardMessageServer()
        {
        }

        public ClipboardMessageServer(Guid? appSpecificProcessId)
        {
            processId = appSpecificProcessId;
        }

        /// <summary>
        /// Kept as the client sets them; the stand-in shares the clipboard only when asked
        /// (EnableClipboard, GetClipboard, PutClipboard).
        /// </summary>
        public bool AutoStart { get; set; }
        public bool AutoShareClipboard { get; set; }

        public bool AllowUntrustedCertificate { get; set; }
        public string ProgramName { get; set; }
        public string DisplayName { get; set; }
        public string EnduserClientAddr { get; set; }
        public ushort[] OverriddenInteroperabilityIds { get; set; }

        /// <summary>
        /// Connects in the background; the outcome comes as ConnectSucceeded, or Disconnected.
        /// </summary>
        public void Connect(string protocol, int port, string application, string gateway, ItemNameType itemType, string item,
            string username, string password, MediumType readableMedium, MediumType writableMedium, int version)
        {
            connection = new ClientApplication(false, null, false, false, processId)
            {
                AllowUntrustedCertificate = AllowUntrustedCertificate,
                ProgramName = ProgramName,
                NetworkName = string.IsNullOrEmpty(DisplayName) ? null : DisplayName,
                EnduserClientAddr = EnduserClientAddr,
                OverriddenInteroperabilityIds = OverriddenInteroperabilityIds
            };
            connection.ConnectSucceeded += (s, e) =>
            {
                CurrentConnection = connection.CurrentConnection;
                Start();
            };
            connection.ConnectFailed += (s, e) => Disconnect();
            connection.Disconnected += (s, e) =>
            {
                reply?.TrySetException(new TransportClosedException());
                if (!IsClosed)
                    Disconnect();
            };
            connection.OtherFrame += f =>
            {
                if (f.Message == AsfMessage.ClipboardFormats || f.Message == AsfMessage.ClipboardData)
                    reply?.TrySetResult(f);
            };
            connection.Connect(protocol, port, application, gateway, "", itemType, item, username, password, readableMedium, writableMedium, version);
        }

        protected override void OnDisconnect()
        {
            base.OnDisconnect();
            connection?.Close();
        }

        public void EnableClipboard(bool enable)
        {
            connection.Session.Send(AsfFrame.Create(AsfMessage.ClipboardEnable, MediumType.None, w => w.Write(enable)));
        }

        /// <summary>
        /// The host's clipboard is taken into the local clipboard services.
        /// </summary>
        public Task<int> GetClipboard(IClientClipboardServices services)
        {
            return services.GetClientClipboard(this);
        }

        /// <summary>
        /// Sends the local clipboard to the host.
        /// </summary>
        public async Task PutClipboard(ClipboardServices services)
        {
            ProxyDataObject dobj = await services.CaptureLocalClipboard().ConfigureAwait(false);
            DataObject = dobj;
            var formats = new List<KeyValuePair<FormatEtc, byte[]>>();
            dobj.BeginEnumFormats();
            while (dobj.EnumNext(out FormatEtc fmt))
                formats.Add(new KeyValuePair<FormatEtc, byte[]>(fmt, fmt.name_ == "FileContents" ? ReadContents(dobj, fmt) : fmt.data_ ?? new byte[0]));
            connection.Session.Send(AsfFrame.Create(AsfMessage.ClipboardPut, MediumType.None, w =>
            {
                w.Write(formats.Count);
                foreach (var f in formats)
                {
                    w.Write(f.Key.format_);
                    w.Write(f.Key.name_ ?? "");
                    w.Write(f.Key.index_);
                    w.Write(f.Value.Length);
                    w.Write(f.Value);
                }
            }));
        }

        private static byte[] ReadContents(ProxyDataObject dobj, FormatEtc fmt)
        {
            if (dobj.BeginEnumData(fmt) != 0)
                return new byte[0];
            var contents = new MemoryStream();
            for (long left = fmt.size_; left > 0; left -= 65536)
            {
                int n = (int)Math.Min(left, 65536);
                contents.Write(dobj.EnumNextData(n), 0, n);
            }
            dobj.EndEnumData();
            return contents.ToArray();
        }

        public async Task<List<FormatEtc>> GetFormats()
        {
            BinaryReader r = (await Request(AsfFrame.Create(AsfMessage.ClipboardGetFormats)).ConfigureAwait(false)).Reader();
            var formats = new List<FormatEtc>();
            for (int n = r.ReadInt32(); n > 0; n--)
                formats.Add(new FormatEtc(r.ReadUInt16(), r.ReadString(), r.ReadInt32(), false, Tymed.TYMED_HGLOBAL, (int)Dvaspect.DVASPECT_CONTENT) { size_ = r.ReadUInt32() });
            return formats;
        }

        public async Task<byte[]> GetData(FormatEtc fmt)
        {
            AsfFrame answer = await Request(AsfFrame.Create(AsfMessage.ClipboardGetData, MediumType.None, w =>
            {
                w.Write(fmt.format_);
                w.Write(fmt.index_);
            })).ConfigureAwait(false);
            return answer.Payload;
        }

        private async Task<AsfFrame> Request(AsfFrame request)
        {
            await requests.WaitAsync().ConfigureAwait(false);
            try
            {
                reply = new TaskCompletionSource<AsfFrame>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (IsClosed)
                    throw new TransportClosedException();
                connection.Session.Send(request);
                return await reply.Task.ConfigureAwait(false);
            }
            finally
            {
                requests.Release();
            }
        }
    }
}

namespace Proxy.Mono.Common.PrxClipboard
{
    /// <summary>
    /// The part of a platform clipboard that takes a peer's clipboard through a clipboard
    /// connection (the Windows and Mac clipboard services have it).
    /// </summary>
    public interface IClientClipboardServices
    {
        Task<int> GetClientClipboard(Proxy.Mono.Transport.MsgServer.ClipboardMessageServer clsmsgserver);
    }
}
