using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.WebApps.ClientSDK.WebApps
{
    /// <summary>
    /// One web app session: the pump between a browser's WebSocket and a host's application,
    /// reached through a gateway. The browser speaks the control protocol of ClientProtocol (JSON
    /// objects with "msg_type") and the app's own messages (msg_type 50 and up, or binary). The
    /// app reads the host's stream (ReadIncomingMediaData) and hands it to the browser
    /// (ProcessIncomingMediaData); what the browser sends for the host goes into the outgoing
    /// stream (OnClientAppDataText, OnClientAppDataBinary).
    ///
    /// The browser is told each ConnectionState. When the host asks for the app's stream with a
    /// version of at least MinAcceptedProtocolVersion, the browser gets ReqStart with the version
    /// decided (at most MaxAcceptedProtocolVersion) and answers Start; then both streams run until
    /// the browser stops or closes, or the host disconnects. Ping is answered with Pong; errors
    /// are reported with FYIError.
    /// </summary>
    public abstract class WebAppGeneric
    {
        /// <summary>
        /// What the app's reader made of the host's stream.
        /// </summary>
        public class InternalMessageUp
        {
            public enum InternalMessageUpType
            {
                DisconnectTransport,
                DataMessage,
                Error
            }

            public InternalMessageUp(InternalMessageUpType messageType) : this(messageType, null)
            {
            }

            public InternalMessageUp(InternalMessageUpType messageType, object attachedObject)
            {
                MessageType = messageType;
                AttachedObject = attachedObject;
            }

            public InternalMessageUpType MessageType { get; private set; }

            /// <summary>
            /// The CPMessage of a DataMessage, the WebAppError of an Error.
            /// </summary>
            public object AttachedObject { get; private set; }
        }

        private const int BufferGranularity = 4096;
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(5);

        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);
        private ClientApplication clientApp;
        private WebSocket webSocket;
        private CancellationTokenSource stopping;
        private Task incomingTask;
        private int decidedProtocolVersion;
        private InstanceLogger instanceLogger;

        /// <param name="connectionId">internal client id</param>
        /// <param name="appParams">the app's streams, versions and buffer sizes</param>
        /// <param name="programName">the program/logical unit name</param>
        /// <param name="enduserClientAddr">end user client ip address</param>
        /// <param name="workstationid">the client workstation id</param>
        /// <param name="processid">the client process id (a Guid)</param>
        protected WebAppGeneric(string connectionId, WebAppParams appParams, string programName, string enduserClientAddr, string workstationid, string processid)
        {
            ConnectionId = connectionId;
            AppParams = appParams;
            ProgramName = programName;
            EnduserClientAddr = enduserClientAddr;
            WorkstationId = workstationid;
            ProcessId = processid;
            State = ConnectionState.NotConnected;
        }

        public string ConnectionId { get; private set; }
        public WebAppParams AppParams { get; private set; }
        public string ProgramName { get; private set; }
        public string EnduserClientAddr { get; private set; }
        public string WorkstationId { get; private set; }
        public string ProcessId { get; private set; }
        public ConnectionState State { get; private set; }

        /// <summary>
        /// Rounds up to whole 4 KiB blocks: 1 gives 4096, 4097 gives 8192.
        /// </summary>
        public static int CalculateBufferSize(int requestedSize)
        {
            return ((requestedSize + BufferGranularity - 1) / BufferGranularity) * BufferGranularity;
        }

        /// <summary>
        /// Runs the session of one browser WebSocket: connects to the host (hostKey) through the
        /// gateway and pumps until either side ends it.
        /// </summary>
        public async Task Run(WebSocket webSocket, string protocol, string gateway, int port, string hostKey,
            string username, string password, CancellationToken cancellationToken)
        {
            this.webSocket = webSocket;
            stopping = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            Guid processId;
            clientApp = new ClientApplication(false, null, false, false, Guid.TryParse(ProcessId, out processId) ? processId : (Guid?)null)
            {
                ProgramName = ProgramName,
                EnduserClientAddr = EnduserClientAddr
            };
            clientApp.ConnectSucceeded += (s, e) => SetState(ConnectionState.Connected, null);
            clientApp.ConnectFailed += (s, e) => SetState(ConnectionState.ConnectFailed, new WebAppError(e.Exception, e.PimSignonInfo));
            clientApp.Disconnected += (s, e) => SetState(ConnectionState.Disconnected, new WebAppError(e.HResult));
            clientApp.RequestStart += OnRequestStart;
            clientApp.BeginReading += (s, e) => incomingTask = Task.Run(IncomingLoop);

            Log.WriteInfo("Run(Protocol: {0}, Gateway: {1}, Port: {2}, HostKey: {3}, Username: {4})", protocol, gateway, port, hostKey, username);
            SetState(ConnectionState.Connecting, null);
            clientApp.Connect(protocol, port, AppParams.Application, gateway, "", ItemNameType.Proxyport, hostKey, username, password,
                AppParams.ReadableStream, AppParams.WritableStream, AppParams.ReadableStreamProtocolVersion);
            try
            {
                await ReceiveLoop().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (WebSocketException ex)
            {
                Log.WriteError("Run: the browser's connection failed: {0}", ex.Message);
            }
            finally
            {
                clientApp.Close();
                if (incomingTask != null)
                    await incomingTask.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends one whole message to the browser; sends are taken one at a time.
        /// </summary>
        protected async Task Send(WebSocketMessageType messageType, byte[] data, WebSocket webSocket)
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseReceived)
                    await webSocket.SendAsync(new ArraySegment<byte>(data), messageType, true, CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Reads the next message of the host's stream.
        /// </summary>
        protected abstract Task<InternalMessageUp> ReadIncomingMediaData(Stream incomingStream, CancellationToken cancellationToken);

        /// <summary>
        /// Hands a message of the host to the browser; false ends the reading.
        /// </summary>
        protected abstract Task<bool> ProcessIncomingMediaData(InternalMessageUp dataMsg, WebSocket webSocket);

        protected abstract Task OnClientAppDataText(Dictionary<string, dynamic> msgDict, WebSocket webSocket);

        protected abstract Task OnClientAppDataBinary(ArraySegment<byte> message, WebSocket webSocket);

        protected abstract void OnNewOutgoingStream(Stream outgoingStream);

        private async Task ReceiveLoop()
        {
            byte[] buffer = new byte[CalculateBufferSize(AppParams.InputBufferSize)];
            var message = new MemoryStream();
            while (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseSent)
            {
                WebSocketReceiveResult result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping.Token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await CloseOutput().ConfigureAwait(false);
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                try
                {
                    var data = new ArraySegment<byte>(message.GetBuffer(), 0, (int)message.Length);
                    if (result.MessageType == WebSocketMessageType.Binary)
                        await OnClientAppDataBinary(data, webSocket).ConfigureAwait(false);
                    else if (!await OnClientMessage(JsonSerializer.Deserialize<Dictionary<string, dynamic>>(data)).ConfigureAwait(false))
                        return;
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Log.WriteError("ReceiveLoop: the browser's message failed: {0}", ex.Message);
                    await SendMessage(new CPFYIError(ex.HResult, new WebAppError(ex).ErrorMessage)).ConfigureAwait(false);
                }
                message.SetLength(0);
            }
        }

        /// <summary>
        /// A control or app message of the browser; false when the browser stops the session.
        /// </summary>
        private async Task<bool> OnClientMessage(Dictionary<string, dynamic> msgDict)
        {
            dynamic type;
            if (msgDict == null || !msgDict.TryGetValue(ClientProtocol.MSG_TYPE_NAME, out type))
                throw new SessionProtocolException("The message has no " + ClientProtocol.MSG_TYPE_NAME + ".");
            int msgType = ((JsonElement)type).GetInt32();
            switch ((ClientProtocol.MSGTYPE)msgType)
            {
                case ClientProtocol.MSGTYPE.Start:
                    StartStreams();
                    break;
                case ClientProtocol.MSGTYPE.Stop:
                    return false;
                case ClientProtocol.MSGTYPE.Ping:
                    await SendMessage(new CPSimpleMessage((int)ClientProtocol.MSGTYPE.Pong)).ConfigureAwait(false);
                    break;
                case ClientProtocol.MSGTYPE.Pong:
                    break;
                default:
                    if (msgType < (int)ClientProtocol.MSGTYPE.AppData)
                        throw new SessionProtocolException($"Unexpected message type: {msgType}");
                    await OnClientAppDataText(msgDict, webSocket).ConfigureAwait(false);
                    break;
            }
            return true;
        }

        /// <summary>
        /// The host asks for the app's stream: the browser is asked to start with the version
        /// decided, or the host is refused a version below the accepted ones.
        /// </summary>
        private void OnRequestStart(object sender, EventArgs e)
        {
            int requested = clientApp.OutgoingMediumRequestedVersion;
            if (requested < AppParams.MinAcceptedProtocolVersion)
            {
                Log.WriteError("OnRequestStart: the host asks for version {0}, below {1}", requested, AppParams.MinAcceptedProtocolVersion);
                clientApp.SendError(PrxNetClientExceptionHRESULT.ErrBadVersion);
                return;
            }
            decidedProtocolVersion = Math.Min(requested, AppParams.MaxAcceptedProtocolVersion);
            Post(new CPReqStart(decidedProtocolVersion));
        }

        private void StartStreams()
        {
            if (decidedProtocolVersion == 0)
                throw new SessionException("The host has not asked for the stream.");
            clientApp.RequestStartIncoming();
            OnNewOutgoingStream(clientApp.OutgoingStream);
            clientApp.SendMediumControlFyiActualProtocol((ushort)decidedProtocolVersion);
            clientApp.SendMediumStartSequence();
        }

        private async Task IncomingLoop()
        {
            try
            {
                Stream incoming = clientApp.IncomingStream;
                while (true)
                {
                    InternalMessageUp msg = await ReadIncomingMediaData(incoming, stopping.Token).ConfigureAwait(false);
                    if (msg.MessageType == InternalMessageUp.InternalMessageUpType.DisconnectTransport)
                        return;
                    if (msg.MessageType == InternalMessageUp.InternalMessageUpType.Error)
                        throw ((WebAppError)msg.AttachedObject).InnerException ?? new SessionException("The host's stream failed.");
                    if (!await ProcessIncomingMediaData(msg, webSocket).ConfigureAwait(false))
                        return;
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("IncomingLoop: {0}", ex.Message);
                await SendMessage(new CPFYIError(ex.HResult, new WebAppError(ex).ErrorMessage)).ConfigureAwait(false);
                clientApp.Close();
            }
        }

        private void SetState(ConnectionState state, WebAppError error)
        {
            Log.WriteInfo("SetState {0}", state);
            State = state;
            Post(new CPConnectionState((int)state, error?.ErrorCode ?? 0, error?.ErrorMessage ?? "", error?.PimSignonInfo));
            if (state == ConnectionState.ConnectFailed || state == ConnectionState.Disconnected)
            {
                // The host's side has ended: the browser is told and has a while to close.
                CloseOutput().GetAwaiter().GetResult();
                stopping.CancelAfter(CloseTimeout);
            }
        }

        private Task SendMessage(CPMessage msg)
        {
            return Send(WebSocketMessageType.Text, JsonSerializer.SerializeToUtf8Bytes(msg, msg.GetType()), webSocket);
        }

        /// <summary>
        /// Sends from an event of the connection, in order with the other messages.
        /// </summary>
        private void Post(CPMessage msg)
        {
            try
            {
                SendMessage(msg).GetAwaiter().GetResult();
            }
            catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
            {
                Log.WriteError("Post: the browser's connection failed: {0}", ex.Message);
            }
        }

        private async Task CloseOutput()
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseReceived)
                    await webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                sendLock.Release();
            }
        }

        private InstanceLogger Log
        {
            get { return instanceLogger ?? (instanceLogger = new InstanceLogger(Debug.Log, this)); }
        }
    }
}
