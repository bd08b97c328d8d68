// Stand-in for the transport's client session: a viewer application's connection through a
// gateway (or to a recording on disk). It opens the transport registered for the protocol, speaks
// the stand-in framing (AsfFrame) over its stream, hands what the peer sends to the application's
// handlers and sends what the application writes.
using System;
using System.IO;
using System.Threading.Tasks;
using Proxy.Mono.Transport.Packet;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.Security;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public static partial class NetSessionMgrDef
    {
        /// <summary>
        /// Application option ids, as the host's settings send them.
        /// </summary>
        public enum ApplicationOption : uint
        {
            ConsoleSuppressedKeyboardMouse = 5,
            ConsoleBlankState = 7,
            ManagedVisualEffects = 32,
            ServiceFeatures = 40
        }

        [Flags]
        public enum InputSuppression : uint
        {
            Enabled = 1,
            RemoteControlInitiated = 2
        }
    }

    public class ConnectionProgressEventArgs : EventArgs
    {
        public ConnectionProgressEventArgs(NetSessionMgrDef.ProgressState progress)
        {
            Progress = progress;
        }

        public NetSessionMgrDef.ProgressState Progress { get; private set; }
    }

    public class WireProtocolysFyiVersionDetailEventArgs : EventArgs
    {
        public WireProtocolysFyiVersionDetailEventArgs(ushort platformId, ushort productId, ushort[] softwareVersion)
        {
            PlatformId = platformId;
            ProductId = productId;
            SoftwareVersion = softwareVersion;
        }

        public ushort PlatformId { get; private set; }
        public ushort ProductId { get; private set; }
        public ushort[] SoftwareVersion { get; private set; }
    }

    public class PeerInfoEventArgs : EventArgs
    {
        public PeerInfoEventArgs(PeerInfo peer)
        {
            Peer = peer;
        }

        public PeerInfo Peer { get; private set; }
    }

    public class UnsupportedScreenDataProtocolError : PrxNetClientException
    {
        public UnsupportedScreenDataProtocolError() : base("Unsupported screen data protocol.", true) { }
    }

    public class UnsupportedScreenModeError : PrxNetClientException
    {
        public UnsupportedScreenModeError() : base("Unsupported screen mode.", true) { }
    }

    public class UnsupportedRecordingFormatError : PrxNetClientException
    {
        public UnsupportedRecordingFormatError() : base("Unsupported recording format.", true) { }
    }

    public class AsfProtocolError : PrxNetClientException
    {
        public AsfProtocolError() : base("Application framework protocol error.", true) { }
    }

    public class ClientSession : IAsfDataWriter
    {
        private readonly object sendLock = new object();
        private readonly Guid processId;
        private IAsfApplication application;
        private ITransport transport;
        private Stream stream;
        private Stream pumpedStream;
        private volatile bool closing;

        public ClientSession(Guid? appSpecificProcessId)
        {
            processId = appSpecificProcessId ?? Guid.NewGuid();
        }

        public event EventHandler<ErrorEventArgs> ConnectFailed;
        public event EventHandler<ErrorEventArgs> GeneralFailureError;
        public event EventHandler<ErrorEventArgs> FyiNonFatalError;
        public event EventHandler<ConnectedEventArgs> ConnectSucceeded;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<ConnectionProgressEventArgs> ConnectionProgress;
        public event EventHandler<WireProtocolysFyiVersionDetailEventArgs> FyiVersionDetail;
        public event EventHandler<PeerInfoEventArgs> PeerInfoAvailable;

        public ushort[] InteroperabilityIds { get; set; } = new ushort[0];
        public string ProgramName { get; set; }
        public string NetworkName { get; set; }
        public string EnduserClientAddr { get; set; }
        public bool AllowUntrustedCertificate { get; set; }
        public ICryptoV6 Cryptography { get; private set; }

        /// <summary>
        /// The ids the peer gave this connection; control ids are compared against them.
        /// </summary>
        public long ActiveId { get; private set; }
        public Guid ActiveIdGuid { get; private set; }

        public void SetApplication(IAsfApplication application)
        {
            this.application = application;
        }

        public void SetCryptography(ICryptoV6 cryptography)
        {
            Cryptography = cryptography;
        }

        /// <summary>
        /// Connects in the background; the outcome comes as ConnectSucceeded or ConnectFailed,
        /// the end as Disconnected. "DISKREAD" opens the recording named by the gateway argument.
        /// </summary>
        public void Connect(string protocol, string gateway, int port, string user, string password, string appName)
        {
            closing = false;
            Task.Run(() => RunAsync(protocol, gateway, port, user, password, appName));
        }

        public void Close(bool Terminate = false)
        {
            closing = true;
            transport?.Close(Terminate);
        }

        private static TransportProtocols ProtocolOf(string protocol)
        {
            string p = (protocol ?? "").ToLowerInvariant();
            if (p == "diskread")
                return TransportProtocols.VodNet;
            if (p.Contains("ssl") || p == "wss")
                return TransportProtocols.SSL;
            if (p == "ws" || p.StartsWith("pcsockets") || p.Contains("websocket"))
                return TransportProtocols.WebSocket;
            return p == "tcp" ? TransportProtocols.TCP : TransportProtocols.Unknown;
        }

        private async Task RunAsync(string protocol, string gateway, int port, string user, string password, string appName)
        {
            try
            {
                TransportProtocols proto = ProtocolOf(protocol);
                transport = TransportManager.Instance.Create(proto);
                transport.AllowUntrustedCertificate = AllowUntrustedCertificate;
                await transport.OpenAsync(proto, gateway, port, null, new ProgressReport(this)).ConfigureAwait(false);
                stream = transport.GetStream();
                Send(AsfFrame.Create(AsfMessage.Connect, MediumType.None, w =>
                {
                    w.Write(appName ?? "");
                    w.Write(user ?? "");
                    w.Write(password ?? "");
                    w.Write(ProgramName ?? "");
                    w.Write(NetworkName ?? "");
                    w.Write(EnduserClientAddr ?? "");
                    w.Write(processId.ToByteArray());
                    w.Write(InteroperabilityIds.Length);
                    foreach (ushort id in InteroperabilityIds)
                        w.Write(id);
                }));
                AsfFrame answer = await AsfFrame.ReadAsync(stream).ConfigureAwait(false);
                if (answer == null)
                    throw new PrxNetClientException("The connection was closed.", true);
                BinaryReader r = answer.Reader();
                if (answer.Message == AsfMessage.Error)
                {
                    int hr = r.ReadInt32();
                    r.ReadBoolean();
                    var refused = new PrxNetClientException(r.ReadString(), hr, true);
                    ConnectFailed?.Invoke(this, new ErrorEventArgs(refused) { SupportedAuthMethods = r.ReadString() });
                    transport.Close();
                    return;
                }
                ActiveId = r.ReadInt64();
                ActiveIdGuid = new Guid(r.ReadBytes(16));
            }
            catch (Exception ex)
            {
                transport?.Close();
                ConnectFailed?.Invoke(this, new ErrorEventArgs(ex));
                return;
            }

            int result = 0;
            try
            {
                application.MediumHandlerIncoming.InitIncoming(this);
                ConnectSucceeded?.Invoke(this, new ConnectedEventArgs());
                AsfFrame frame;
                while ((frame = await AsfFrame.ReadAsync(stream).ConfigureAwait(false)) != null)
                    await DispatchAsync(frame).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (!closing)
                {
                    result = ex.HResult;
                    GeneralFailureError?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
            transport.Close();
            transport.Dispose();
            (pumpedStream as RingBufferStream)?.CancelCurrentOperations();
            Disconnected?.Invoke(this, new DisconnectedEventArgs(result));
        }

        private async Task DispatchAsync(AsfFrame f)
        {
            BinaryReader r = f.Reader();
            IAsfMediumHandlerIncoming incoming = application.MediumHandlerIncoming;
            IAsfMediumHandlerOutgoing outgoing = application.MediumHandlerOutgoing;
            IAsfApplicationViewer viewer = application.SupportsViewer() ? application.GetViewer() : null;
            switch (f.Message)
            {
                case AsfMessage.AppSinkAttached: application.PeerSinkAttached(r.ReadString()); break;
                case AsfMessage.MediumStart:
                    if (f.Medium == incoming.IncomingMediumId)
                        incoming.OnStartIncoming();
                    break;
                case AsfMessage.MediumStop:
                    if (f.Medium == incoming.IncomingMediumId)
                        incoming.OnStopIncoming();
                    break;
                case AsfMessage.SetCompression:
                    incoming.ProcessMediumControlSetCompression(new ASF_PAYLOAD_SET_COMPRESSION { idAlgorithm = (CompressionType)r.ReadByte(), dwOptions = r.ReadUInt32() });
                    break;
                case AsfMessage.ActualProtocol:
                    incoming.ProcessMediumControlFyiActualProtocol(new ASF_MED_FYI_ACTUAL_PROTOCOL { protocolNumber = r.ReadUInt16() });
                    break;
                case AsfMessage.Data: await incoming.ProcessData(f.Payload, 0, f.Payload.Length).ConfigureAwait(false); break;
                case AsfMessage.ReqStart:
                    if (f.Medium != outgoing.OutgoingMediumId)
                        break;
                    outgoing.OnStartOutgoing(this, r.ReadInt32());
                    StartPump(outgoing.GetOutgoingStream());
                    break;
                case AsfMessage.ReqStop:
                    if (f.Medium == outgoing.OutgoingMediumId)
                        outgoing.OnRequestStopOutgoing();
                    break;
                case AsfMessage.ControlId: viewer?.ProcessControlId(r.ReadInt64()); break;
                case AsfMessage.ControlIdGuid: viewer?.ProcessControlId(new Guid(r.ReadBytes(16))); break;
                case AsfMessage.FyiAppOptions: application.ProcessApplicationOptions(new ASF_FYI_APPOPTIONS(AsfFrame.ReadOptions(r))); break;
                case AsfMessage.ReqAppOptions: application.ProcessApplicationOptionsRequest(new ASF_SYS_REQ_APPOPTIONS { Options = AsfFrame.ReadOptions(r) }); break;
                case AsfMessage.Time: viewer?.ProcessTime(r.ReadUInt32()); break;
                case AsfMessage.Tick: viewer?.ProcessTick(r.ReadUInt32()); break;
                case AsfMessage.SessionLength: viewer?.ProcessSessionLength(r.ReadUInt32()); break;
                case AsfMessage.EndOfSession: viewer?.ProcessEndOfSession(); break;
                case AsfMessage.HostMessage: application.ShowHostMessage(r.ReadUInt32(), r.ReadUInt16(), r.ReadString()); break;
                case AsfMessage.TrialInformation:
                    application.ProcessTrialInformation(DateTime.FromBinary(r.ReadInt64()), (ProductTypeEnum)r.ReadInt32());
                    break;
                case AsfMessage.VersionDetail:
                    FyiVersionDetail?.Invoke(this, new WireProtocolysFyiVersionDetailEventArgs(r.ReadUInt16(), r.ReadUInt16(),
                        new[] { r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16() }));
                    break;
                case AsfMessage.PeerInfo:
                    PeerInfoAvailable?.Invoke(this, new PeerInfoEventArgs(new PeerInfo { UserName = r.ReadString(), DisplayName = r.ReadString(), Address = r.ReadString() }));
                    break;
                case AsfMessage.Error:
                    int hr = r.ReadInt32();
                    var error = new PrxNetClientException(r.ReadString(), hr, r.ReadBoolean());
                    if (error.Fatal)
                        throw error;
                    FyiNonFatalError?.Invoke(this, new ErrorEventArgs(error));
                    break;
                default:
                    OtherFrame?.Invoke(f);
                    break;
            }
        }

        /// <summary>
        /// Sends what the application writes into its outgoing medium's stream until the stream
        /// ends.
        /// </summary>
        private void StartPump(Stream source)
        {
            if (source == null || source == pumpedStream)
                return;
            pumpedStream = source;
            MediumType medium = application.MediumHandlerOutgoing.OutgoingMediumId;
            Task.Run(() =>
            {
                byte[] buffer = new byte[4096];
                int n;
                while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[n];
                    Array.Copy(buffer, data, n);
                    Send(new AsfFrame(AsfMessage.Data, medium, data));
                }
                if (pumpedStream == source)
                    pumpedStream = null;
            });
        }

        /// <summary>
        /// The frames of the messages that the session does not handle itself (a clipboard
        /// connection's requests and answers).
        /// </summary>
        internal event Action<AsfFrame> OtherFrame;

        internal void Send(AsfFrame frame)
        {
            lock (sendLock)
            {
                if (stream == null)
                    return;
                try
                {
                    byte[] bytes = frame.ToArray();
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is TransportClosedException)
                {
                    // The connection has ended; the reading side reports it.
                }
            }
        }

        private void Send(AsfMessage message, MediumType medium, Action<BinaryWriter> body = null)
        {
            Send(AsfFrame.Create(message, medium, body));
        }

        public void SendMediumControlReqGrantControl(MediumType medium, bool unconditional) { Send(AsfMessage.ReqGrantControl, medium, w => w.Write(unconditional)); }
        public void SendMediumControlReqReleaseControl(MediumType medium) { Send(AsfMessage.ReqReleaseControl, medium); }
        public void SendSysSetPlayLimit(uint milliseconds) { Send(AsfMessage.SetPlayLimit, MediumType.None, w => w.Write(milliseconds)); }
        public void SendSysSetPlayPosition(uint milliseconds) { Send(AsfMessage.SetPlayPosition, MediumType.None, w => w.Write(milliseconds)); }
        public void SendSysReqAppOptions(APPOPTION[] options) { Send(AsfMessage.ReqAppOptions, MediumType.None, w => AsfFrame.WriteOptions(w, options)); }
        public void SendMediumControlReqCommandSuppress(bool suppress) { Send(AsfMessage.CommandSuppress, MediumType.KEYBOARD_MOUSE, w => w.Write(suppress)); }
        public void SendMediumControlReqCommandBlank(bool blank) { Send(AsfMessage.CommandBlank, MediumType.DISPLAY, w => w.Write(blank)); }
        public void SendSysFyiAppSinkAttached(string application) { Send(AsfMessage.AppSinkAttached, MediumType.None, w => w.Write(application)); }
        public void SendMediumStart(MediumType medium) { Send(AsfMessage.MediumStart, medium); }
        public void SendMediumStop(MediumType medium) { Send(AsfMessage.MediumStop, medium); }
        public void SendMediumControlSetCompression(MediumType medium, CompressionType compression, int options)
        {
            Send(AsfMessage.SetCompression, medium, w => { w.Write((byte)compression); w.Write((uint)options); });
        }
        public void SendSysReqConnect(ItemNameType itemType, string item) { Send(AsfMessage.ReqConnect, MediumType.None, w => { w.Write((byte)itemType); w.Write(item ?? ""); }); }
        public void SendMediumControlReqStart(MediumType medium, int protocolVersion) { Send(AsfMessage.ReqStart, medium, w => w.Write(protocolVersion)); }
        public void SendMediumControlFyiActualProtocol(MediumType medium, ushort protocolNumber) { Send(AsfMessage.ActualProtocol, medium, w => w.Write(protocolNumber)); }

        /// <summary>
        /// Tells the peer of an error that ends the connection.
        /// </summary>
        public void SendError(int hr)
        {
            Send(AsfMessage.Error, MediumType.None, w => { w.Write(hr); w.Write(Utility.PrxCom.HRESULT.GetProxyErrorString(hr)); w.Write(true); });
        }

        /// <summary>
        /// Reports the transport's progress as it happens, in the connecting thread.
        /// </summary>
        private class ProgressReport : IProgress<NetSessionMgrDef.ProgressState>
        {
            private readonly ClientSession session;

            public ProgressReport(ClientSession session)
            {
                this.session = session;
            }

            public void Report(NetSessionMgrDef.ProgressState value)
            {
                session.ConnectionProgress?.Invoke(session, new ConnectionProgressEventArgs(value));
            }
        }
    }
}
