// Stand-in part of the transport: the client side of ClientApplication, a web client's connection
// to an application of a host through a gateway (the web terminal's "cTM", the video relay's
// "cMP4", the clipboard's "cCL"). It rides on ClientSession and the stand-in framing: what the
// peer sends on the readable medium comes out of IncomingStream, what the application writes into
// OutgoingStream goes to the peer on the writable medium.
using System;
using System.IO;
using System.Threading.Tasks;
using Proxy.Mono.Transport.Packet;
using Proxy.Mono.Transport.PrxNetClient.Asf;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public partial class ClientApplication : IAsfApplication, IAsfMediumHandlerIncoming, IAsfMediumHandlerOutgoing
    {
        private const int BufferSize = 65536;
        private readonly Guid? processId;
        private ClientSession session;
        private MediumType readable;
        private MediumType writable;
        private int readableVersion;
        private bool incomingRequested;
        private RingBufferStream incoming;
        private RingBufferStream outgoing;

        /// <summary>
        /// A client's connection. Of the arguments the stand-in uses the process id; the flags and
        /// the context choose transport features that it does not have.
        /// </summary>
        public ClientApplication(bool flag1, object context, bool flag2, bool flag3, Guid? appSpecificProcessId)
        {
            processId = appSpecificProcessId;
            CurrentConnection = new ConnectionInfo();
        }

        public event EventHandler<ErrorEventArgs> ConnectFailed;
        public event EventHandler<ConnectedEventArgs> ConnectSucceeded;
        public event EventHandler<ConnectionProgressEventArgs> ConnectionProgress;
        public event EventHandler<ErrorEventArgs> GeneralFailureError;
        public event EventHandler MediumStart;
        public event EventHandler RequestStart;
        public event EventHandler BeginReading;
        public event EventHandler RequestStop;
        public event MediumHandlerIncomingEventHandler MediumHandlerIncomingStopped;
        public event MediumHandlerOutgoingEventHandler MediumHandlerOutgoingStopped;

        /// <summary>
        /// The frames of the messages that the session does not handle (a clipboard connection's).
        /// </summary>
        internal event Action<AsfFrame> OtherFrame;

        public bool AllowUntrustedCertificate { get; set; }
        public string ProgramName { get; set; }
        public string NetworkName { get; set; }
        public string EnduserClientAddr { get; set; }
        public ushort[] OverriddenInteroperabilityIds { get; set; }
        public int OutgoingMediumRequestedVersion { get; private set; }
        public ItemNameType TargetItemType { get; private set; }
        public string TargetItem { get; private set; }
        public Stream IncomingStream { get { return incoming; } }
        public Stream OutgoingStream { get { return outgoing; } }

        internal ClientSession Session { get { return session; } }

        /// <summary>
        /// Connects in the background to the item (a host key, a relay) through the gateway; the
        /// outcome comes as ConnectSucceeded or ConnectFailed, the end as Disconnected.
        /// </summary>
        public void Connect(string protocol, int port, string application, string gateway, string site, ItemNameType itemType,
            string item, string username, string password, MediumType readableMedium, MediumType writableMedium, int readableMediumVersion)
        {
            readable = readableMedium;
            writable = writableMedium;
            readableVersion = readableMediumVersion;
            TargetItemType = itemType;
            TargetItem = item;
            CurrentConnection.Application = application;
            CurrentConnection.Protocol = protocol;
            incoming = new RingBufferStream(BufferSize);
            outgoing = new RingBufferStream(BufferSize);
            session = new ClientSession(processId)
            {
                ProgramName = ProgramName,
                NetworkName = NetworkName,
                EnduserClientAddr = EnduserClientAddr,
                AllowUntrustedCertificate = AllowUntrustedCertificate,
                InteroperabilityIds = OverriddenInteroperabilityIds ?? InteroperabilityIds
            };
            if (CryptoV6Factory != null)
                session.SetCryptography(CryptoV6Factory.Create());
            session.SetApplication(this);
            session.ConnectFailed += (s, e) => ConnectFailed?.Invoke(this, e);
            session.ConnectSucceeded += (s, e) => ConnectSucceeded?.Invoke(this, e);
            session.GeneralFailureError += (s, e) => GeneralFailureError?.Invoke(this, e);
            session.ConnectionProgress += (s, e) => ConnectionProgress?.Invoke(this, e);
            session.Disconnected += (s, e) => Close(e.HResult);
            session.OtherFrame += f => OtherFrame?.Invoke(f);
            session.Connect(protocol, gateway, port, username, password, application);
        }

        /// <summary>
        /// Asks the peer to start its medium (the readable one); later calls do nothing.
        /// </summary>
        public void RequestStartIncoming()
        {
            if (incomingRequested)
                return;
            incomingRequested = true;
            session.SendMediumControlReqStart(readable, readableVersion);
        }

        public void SendMediumControlFyiActualProtocol(ushort protocolNumber)
        {
            session.SendMediumControlFyiActualProtocol(writable, protocolNumber);
        }

        /// <summary>
        /// Starts the writable medium: from now on the peer reads what OutgoingStream carries.
        /// </summary>
        public void SendMediumStartSequence()
        {
            session.SendMediumStart(writable);
        }

        /// <summary>
        /// The stand-in's outgoing stream keeps nothing of a start (it compresses nothing), so a
        /// restarted medium goes on with the same stream.
        /// </summary>
        public void ResetOutgoingStream()
        {
        }

        private void CloseSession()
        {
            session?.Close();
            incoming?.CancelCurrentOperations();
            outgoing?.CancelCurrentOperations();
        }

        void IAsfApplication.ProcessApplicationOptionsRequest(ASF_SYS_REQ_APPOPTIONS options) { }
        void IAsfApplication.ProcessApplicationOptions(ASF_FYI_APPOPTIONS options) { }
        void IAsfApplication.ProcessTrialInformation(DateTime trialExpirationDate, ProductTypeEnum productType) { }
        IAsfMediumHandlerIncoming IAsfApplication.MediumHandlerIncoming { get { return this; } }
        IAsfMediumHandlerOutgoing IAsfApplication.MediumHandlerOutgoing { get { return this; } }
        bool IAsfApplication.SupportsViewer() { return false; }
        IAsfApplicationViewer IAsfApplication.GetViewer() { return null; }
        void IAsfApplication.ShowHostMessage(uint info, ushort count, string message) { }
        void IAsfApplication.PeerRequestedApplication(string application) { }
        void IAsfApplication.PeerSinkAttached(string peerApplication) { }
        void IAsfApplication.LocalSinkAttached() { }

        MediumType IAsfMediumHandlerIncoming.IncomingMediumId { get { return readable; } }

        void IAsfMediumHandlerIncoming.InitIncoming(IAsfDataWriter writer)
        {
            writer.SendSysReqConnect(TargetItemType, TargetItem);
        }

        void IAsfMediumHandlerIncoming.OnStartIncoming()
        {
            MediumStart?.Invoke(this, EventArgs.Empty);
            BeginReading?.Invoke(this, EventArgs.Empty);
        }

        void IAsfMediumHandlerIncoming.OnStopIncoming()
        {
            incoming.CancelCurrentOperations();
            MediumHandlerIncomingStopped?.Invoke(this);
        }

        Task IAsfMediumHandlerIncoming.ProcessData(byte[] data, int offset, int count)
        {
            return incoming.WriteAsync(data, offset, count);
        }

        void IAsfMediumHandlerIncoming.ProcessMediumControlSetCompression(ASF_PAYLOAD_SET_COMPRESSION med) { }

        void IAsfMediumHandlerIncoming.ProcessMediumControlFyiActualProtocol(ASF_MED_FYI_ACTUAL_PROTOCOL med)
        {
            CurrentConnection.ActualProtocolVersion = med.protocolNumber;
        }

        MediumType IAsfMediumHandlerOutgoing.OutgoingMediumId { get { return writable; } }

        Stream IAsfMediumHandlerOutgoing.GetOutgoingStream()
        {
            return outgoing;
        }

        void IAsfMediumHandlerOutgoing.OnStartOutgoing(IAsfDataWriter writer, int protocolVersion)
        {
            OutgoingMediumRequestedVersion = protocolVersion;
            RequestStart?.Invoke(this, EventArgs.Empty);
        }

        void IAsfMediumHandlerOutgoing.OnRequestStopOutgoing()
        {
            RequestStop?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// An error that a connection reports by its result code.
    /// </summary>
    public class PrxNetClientExceptionHRESULT : PrxNetClientException
    {
        /// <summary>
        /// The peer asked for a medium version this side does not speak (the stand-in's code).
        /// </summary>
        public const int ErrBadVersion = unchecked((int)0x8A0D0310);

        public PrxNetClientExceptionHRESULT(int hr) : base(Utility.PrxCom.HRESULT.GetProxyErrorString(hr), hr, true)
        {
        }
    }
}
