/*
 * Bridges one remote host connection, opened through a gateway by a ClientApplication, to a caller
 * that asks for media to start and reads media packets. ConnectToHostViaGateway must come first.
 * Its connection events move one shared ConnectionState, guarded by ThisLock, from Idle through
 * Connecting to Connected, ConnectError, Disconnecting or Disconnected, and each event is raised
 * again as this class's own event. SendReqStart starts a background outgoing task that takes
 * Start, Restart and Stop messages from one queue and drives the medium start sequence and the
 * final close. When the peer begins sending, a background incoming task cuts the byte stream into
 * media packets and passes them through a second queue to ReadIncomingMedia, ending with a Stopped
 * marker.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. ... is unsupported on: ''Windows' 10.0'


using Nito.AsyncEx;
using Proxy.Mono.CommonInterfaces.VersionNumbering;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


namespace Proxy.WebApps.ClientSDK.WebRC
{
    /// <summary>
    /// Connects to a JavaScript client and handles its media using Medianet.
    /// </summary>
    public class WebMediaRC
    {
        /// <summary>
        /// Per-session state of the outgoing side. The first Start or Restart handled by the
        /// outgoing task creates it, and it goes back to null when that task ends.
        /// </summary>
        private class OutgoingDataState
        {
            /// <summary>
            /// The outgoing stream is cached to allow the neccessary reset during the media restat.
            /// </summary>
            public Stream OutgoingStream;

            /// <summary>
            /// A cached memory buffer used for serializing the media packets.
            /// </summary>
            public MemoryStream CachedSerializationStream;

            /// <summary>
            /// Caches the MediaError that might come up during Start... from there 
            /// to the outcomingDataTask has an unknown duration.
            /// </summary>
            public int LastError;

            /// <summary>
            /// Starts with no outgoing stream and no cached error. The serialization buffer starts
            /// with OUTPUT_BUFFER_SIZE bytes of capacity and grows like any expandable MemoryStream
            /// if a packet is larger.
            /// </summary>
            public OutgoingDataState()
            {
                OutgoingStream = null;
                CachedSerializationStream = new MemoryStream(OUTPUT_BUFFER_SIZE);
                LastError = 0;
            }
        }

        /// <summary>
        /// Minimum capacity of the incoming read buffer. CalculateBufferSize leaves it at 65536
        /// because that is already a multiple of 4096.
        /// </summary>
        private const int INPUT_BUFFER_SIZE = 65536;
        /// <summary>
        /// Serves as the initial serialization capacity and as the rounding step of
        /// CalculateBufferSize, so every incoming buffer size is a multiple of it.
        /// </summary>
        private const int OUTPUT_BUFFER_SIZE = 4096;

        /// <summary>
        /// Used only by the outgoing task's message handling and SendMediaPacket. It is null before
        /// the first Start or Restart and again after the outgoing task finishes.
        /// </summary>
        OutgoingDataState CurrentOutgoingDataState;

        /// <summary>
        /// Commands for the outgoing task: Close enqueues Stop, and SendReqStartToPeer enqueues
        /// Start or Restart. The task's loop ends at Stop or Error.
        /// </summary>
        private AsyncProducerConsumerQueue<InternalMessage> QueueToOutgoingDataTask = new AsyncProducerConsumerQueue<InternalMessage>();
        /// <summary>
        /// Carries parsed packets and the final Stopped marker from the incoming task to
        /// ReadIncomingMedia. It is created without a size limit, so packets stay queued until a
        /// caller reads them.
        /// </summary>
        private AsyncProducerConsumerQueue<InternalMessage> QueueFromIncomingDataTask = new AsyncProducerConsumerQueue<InternalMessage>();

        /// <summary>
        /// Envelope used by both queues. MessageType says what happened, and Value carries the
        /// media packet for the packet and Error messages.
        /// </summary>
        private class InternalMessage
        {
            public InternalMessage(InternalMessageType messageType)
            {
                this.MessageType = messageType;
            }
            public InternalMessage(InternalMessageType messageType, string error) {
                this.MessageType = messageType;
                this.Error = error;
            }
            public InternalMessage(InternalMessageType messageType, bool flag)
            {
                this.MessageType = messageType;
                this.Flag = flag;
            }
            public InternalMessage(InternalMessageType messageType, object value)
            {
                this.MessageType = messageType;
                this.Value = value;
            }
            public InternalMessageType MessageType { get; private set; }
            public string Error { get; private set; }
            public bool Flag { get; private set; }
            public object Value { get; private set; }


            /// <summary>
            /// Start, Stop and Restart are commands for the outgoing task, and Stopped marks the
            /// end of the incoming side. The last four values tag what was read from the peer, and
            /// Error also stops the outgoing task.
            /// </summary>
            public enum InternalMessageType
            {
                Start = 0,
                Started = 1,
                Stop = 2,
                Stopped = 3,
                /// <summary>
                /// A restart is necessary when the start/stop cycle has been performed already
                /// before and the connection is still alive. This causes a call to ClientApplication.Start
                /// but is prohibited to do later on.
                /// </summary>
                Restart = 4,

                VideoParameters = 5,
                VideoData = 6,
                VideoDataBatch = 7,
                Error = 8
            }
        }

        /// <summary>
        /// Only stores identity values, and nothing connects until ConnectToHostViaGateway. The
        /// protocol version defaults to the current major version until a peer request decides it.
        /// </summary>
        public WebMediaRC(string programName, string enduserClientAddr, Guid? appSpecificProcessId = null)
        {
            this.ProgramName = programName;
            this.EnduserClientAddr = enduserClientAddr;
            this.AppSpecificProcessId = appSpecificProcessId;
            this.DecidedProtocolVersion = CommonProtocolVersions.CurrentMajorVersion;
        }

        public string ProgramName { get; private set; }

        public string EnduserClientAddr { get; private set; }

        public Guid? AppSpecificProcessId { get; private set; }

        private ConnectionParams CurrentConnectionParams { get; set; }

        public string HostKey { get; private set; }

        /// <summary>
        /// Announced to the peer on every Start or Restart, and set by OnAppRequestStart.
        /// </summary>
        public int DecidedProtocolVersion { get; private set; }

        /// <summary>
        /// Created once per instance in ConnectToHostViaGateway. Every event handler and both data
        /// tasks use it.
        /// </summary>
        private ClientApplication ClientApp;
        /// <summary>
        /// Read and written only under ThisLock. ConnectToHostViaGateway accepts only Idle, so an
        /// instance connects at most once.
        /// </summary>
        private ConnectionState CurrentConnectionState = ConnectionState.Idle;
        /// <summary>
        /// Guards the connection state, the task fields and the start and close flags. The caller's
        /// threads, the ClientApplication events and the data tasks all touch these.
        /// </summary>
        private readonly object ThisLock = new object();

        /// <summary>
        /// Started at most once, by the first SendReqStart that runs before Close. Close checks
        /// whether it exists to decide who closes the connection.
        /// </summary>
        private Task outgoingDataTask;
        /// <summary>
        /// Replaced on each BeginReading event, once the previous reader has finished.
        /// </summary>
        private Task incomingDataTask;

        /// <summary>
        /// Be careful about repeated cycles of calling ClientApplication.Start and 
        /// ClientApplication.Stop. From the API docs: "You can specifically call 
        /// ClientApplication.Start multiple times if you want your connection to 
        /// re-negotiate your video parameters, but you will not be able to call MediumStart 
        /// again later. An attempt to do so will result in an exception."
        /// </summary>
        bool FirstReqStartWasSent = false;
        /// <summary>
        /// Set when the peer requests a start with an acceptable protocol version.
        /// </summary>
        bool GotRequestStartFromPeer = false;
        /// <summary>
        /// Set by SendReqStart. SendReqStartToPeer requires it before queuing the first Start.
        /// </summary>
        bool GotRequestStartFromClient = false;

        /// <summary>
        /// Set by Close. It keeps a later SendReqStart from starting the outgoing task or queuing a
        /// start.
        /// </summary>
        bool ClientClosedConnection = false;

        public void ConnectToHostViaGateway(
            string protocol,
            string gateway,
            int port,
            string hostKey,
            string username,
            string password,
            bool allowUntrustedCertificate,
            bool? viewonly,
            string sdkRuntimeLicensekey,
            string displayName
        )
        {

            // The password is left out of this log line.
            Log.WriteInfo("ConnectToHostViaGateway(Protocol: {0}, Gateway: {1}, Port: {2}, HostKey: {3}, Username: {4}, AllowUntrustedCertificate: {5})",
                protocol, gateway, port, hostKey, username, allowUntrustedCertificate);
            // The state check and the move to Connecting happen under one lock, so of two
            // concurrent calls only one passes. A second call, or any call after a connection
            // attempt, throws.
            lock (ThisLock)
            {
                if (CurrentConnectionState != ConnectionState.Idle)
                {
                    throw new InvalidOperationException("WebMediaRC's instance cannot be reused.");
                }
                CurrentConnectionState = ConnectionState.Connecting;
            }
            CurrentConnectionParams = new ConnectionParams(protocol, gateway, port, hostKey, username, password, allowUntrustedCertificate);
            this.HostKey = hostKey;
            // Handlers are attached before Connect so that no connection event is missed.
            // OnAppDisconnected detaches the same ten handlers.
            ClientApp = new ClientApplication(false, null, false, false, AppSpecificProcessId);
            ClientApp.ConnectFailed += OnAppConnectFailed;
            ClientApp.ConnectSucceeded += OnAppConnectSucceeded;
            ClientApp.Disconnected += OnAppDisconnected;
            ClientApp.ConnectionProgress += OnAppConnectionProgress;
            ClientApp.GeneralFailureError += OnAppGeneralFailureError;
            ClientApp.MediumStart += OnAppMediumStart;
            ClientApp.RequestStart += OnAppRequestStart;
            ClientApp.BeginReading += OnAppBeginReading;
            ClientApp.RequestStop += OnAppRequestStop;
            ClientApp.MediumHandlerIncomingStopped += OnMediumHandlerIncomingStopped;
            ClientApp.AllowUntrustedCertificate = allowUntrustedCertificate;
            ClientApp.ProgramName = this.ProgramName;
            // An empty display name is passed on as null, not as an empty string.
            ClientApp.NetworkName = string.IsNullOrEmpty(displayName) ? null : displayName;
            ClientApp.EnduserClientAddr = this.EnduserClientAddr;
            var gatewayProtocol = protocol;
            // The fixed encoding, the empty site name and the relay item type go to Connect as
            // they stand. The host key also serves as the host name.
            var videoEncodingType = "cMP4";
            var gatewayName = gateway;
            var siteName = "";
            var itemNameType = Proxy.Mono.Transport.PrxNetClient.Asf.ItemNameType.relay;
            var hostName = hostKey;
            var hostUsername = username;
            var medianetMediumVersion = CommonProtocolVersions.CurrentMajorVersion;

            // The state stays Connecting here. Only the ConnectSucceeded or ConnectFailed handler
            // moves it on.
            ClientApp.Connect(
                gatewayProtocol,
                port,
                videoEncodingType,
                gatewayName,
                siteName,
                itemNameType,
                hostName,
                hostUsername,
                password,
                Proxy.Mono.Transport.PrxNetClient.Asf.MediumType.Stream30,
                Proxy.Mono.Transport.PrxNetClient.Asf.MediumType.Stream31,
                medianetMediumVersion
                );
        }

        public void Close()
        {
            Log.WriteInfo("Close Called");
            // This is decided under the same lock that sets ClientClosedConnection. A concurrent
            // SendReqStart therefore either sees the flag and starts no task, or has already
            // created the task that Close then stops.
            bool owningCloseOfClientApp = false;
            lock (ThisLock)
            {
                this.ClientClosedConnection = true;
                if (outgoingDataTask != null)
                {   // We have an active outgoingDataTask handling the data connection.
                    owningCloseOfClientApp = true;
                }
            }
            if (owningCloseOfClientApp)
            {
                // Stop ends the outgoing task's loop. The task then closes ClientApp itself, but
                // only if the state is still Connected.
                QueueToOutgoingDataTask.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.Stop));
            }
            else
            {
                // If we don't have outgoingDataTask, we aren't going to get an ASF_Medium_Stop event.
                // Thus, we need to handle it ourselves.
                Log.WriteInfo(Debug.Log_Data, "Close Closing Client App");
                ClientApp.Close();
            }
        }

        /// <summary>
        /// Gets the <see cref="ConnectionState"/> of this <c>WebMediaRC</c> object.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                // The read is locked so callers see the latest value written by the event handlers
                // and the tasks.
                lock (ThisLock)
                {
                    return CurrentConnectionState;
                }
            }
        }

        /// <summary>
        /// If called, the client should be ready to receive media and potentially send input.
        /// </summary>
        public void SendReqStart()
        {
            Log.WriteInfo("SendReqStart Called");
            lock (ThisLock)
            {
                // The flag is recorded even after Close, but a closed instance returns before
                // SendReqStartToPeer, so no Start is queued.
                GotRequestStartFromClient = true;
                if (ClientClosedConnection)
                {   // When calling WebMediaRC.Close during a slow SendReqStart execution,
                    // we need to prevent the outgoingDataTask from being started.
                    return;
                }
                // Later calls reuse the running task. Its exceptions are logged inside the lambda,
                // so the task itself does not end faulted.
                if (outgoingDataTask == null)
                {
                    outgoingDataTask = Task.Run(
                        async () =>
                        {
                            try
                            {
                                await OutgoingDataTask();
                            } 
                            catch ( Exception e)
                            {
                                Log.WriteError(Debug.Log_Data, "OutgoingDataTask Exception: {0}",  e.Message);
                                Log.WriteException(Debug.Log_Data, e);
                            }
                        }
                    );
                }
            }
            // Example: the first call made while Connected enqueues Start, and every later call
            // enqueues Restart. A first call made while still Connecting enqueues nothing.
            SendReqStartToPeer();
        }

        public async Task<Proxy.Mono.Common.MediaDataStream.MediaPacket> ReadIncomingMedia(CancellationToken cancellationToken)
        {
            // The loop only skips message types it does not expect. Every expected type returns.
            while (true)
            {
                var item = await QueueFromIncomingDataTask.DequeueAsync(cancellationToken);
                switch (item.MessageType)
                {
                    case InternalMessage.InternalMessageType.Stopped:
                        // Null marks the end of one incoming stream, whether it ended by EOF, an
                        // exception, a null stream or a peer error packet. Messages queued
                        // afterwards by a new incoming task are returned by later calls.
                        return null;
                    case InternalMessage.InternalMessageType.VideoParameters:
                    case InternalMessage.InternalMessageType.VideoData:
                    case InternalMessage.InternalMessageType.VideoDataBatch:
                    case InternalMessage.InternalMessageType.Error:
                        // Error messages carry the peer's packet too. The caller first receives
                        // the error packet itself, and null on the next call.
                        return (Proxy.Mono.Common.MediaDataStream.MediaPacket) item.Value;
                    default:
                        Log.WriteWarning("ReadIncomingMedia Unhandled incoming message type: {0}", item.MessageType);
                        break;
                }
            }
        }

        #region Event handling
        /// <summary>
        /// Only the move from Connecting to Connected raises ConnectSucceeded. A success reported
        /// in any other state, such as after a failure or a disconnect, is logged and dropped.
        /// </summary>
        private void OnAppConnectSucceeded(object sender, ConnectedEventArgs e)
        {
            Log.WriteInfo("OnAppConnectSucceeded HostKey: {0}", HostKey);
            bool treatEventAsSpurious = false;
            lock (ThisLock)
            {
                if (CurrentConnectionState == ConnectionState.Connecting)
                {
                    CurrentConnectionState = ConnectionState.Connected;
                }
                else
                {
                    treatEventAsSpurious = true;
                }
            }
            // The event is raised after the lock is released, so subscribers run without holding
            // ThisLock.
            if (treatEventAsSpurious)
            {
                return;
            }
            ConnectSucceeded?.Invoke(this, EventArgs.Empty);
        }

        private void OnAppConnectFailed(object sender, Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs e)
        {
            // Sets ConnectError whatever the current state is, then raises ConnectionError with
            // the library's exception.
            Log.WriteError("OnAppConnectFailed HostKey: {0}, Error: {1}", HostKey, e.Exception);
            lock (ThisLock)
            {
                CurrentConnectionState = ConnectionState.ConnectError;
            }
            ConnectionError?.Invoke(this, new EventErrorArgs(e.Exception));
        }

        private void OnAppConnectionProgress(object sender, ConnectionProgressEventArgs e)
        {
            Log.WriteError("OnAppConnectionProgress HostKey: {0}, Progress: {1}", HostKey, e.Progress);
        }

        private void OnAppRequestStart(object sender, EventArgs e)
        {
            Log.WriteInfo("OnAppRequestStart HostKey: {0}, Requested protocol version: {1}", HostKey, ClientApp.OutgoingMediumRequestedVersion);
            // A peer that asks for an older major version than this side's current one is refused
            // with ErrBadVersion, and the refusal is raised as GeneralFailureError.
            // GotRequestStartFromPeer stays unset and DecidedProtocolVersion keeps its value.
            if (ClientApp.OutgoingMediumRequestedVersion < CommonProtocolVersions.CurrentMajorVersion)
            {
                Log.WriteError("OnAppRequestStart Error: Incompatible protocol version. Mimimum version required: {0}, Got request for version: {1}",
                    CommonProtocolVersions.CurrentMajorVersion, ClientApp.OutgoingMediumRequestedVersion);
                ClientApp.SendError(PrxNetClientExceptionHRESULT.ErrBadVersion);
                GeneralFailureError?.Invoke(this, new EventErrorArgs(new PrxNetClientExceptionHRESULT(PrxNetClientExceptionHRESULT.ErrBadVersion)));
            }
            else
            {
                // Here the requested version is at least the current major version, so this test
                // is false and DecidedProtocolVersion becomes the current major version. A request
                // for a newer version also gets the current one.
                if(ClientApp.OutgoingMediumRequestedVersion < CommonProtocolVersions.CurrentMajorVersion)
                {
                    DecidedProtocolVersion = ClientApp.OutgoingMediumRequestedVersion;
                }
                else
                {
                    DecidedProtocolVersion = CommonProtocolVersions.CurrentMajorVersion;
                }
                Log.WriteInfo("OnAppRequestStart HostKey: {0}, Decided protocol version: {1}", HostKey, DecidedProtocolVersion);
                lock (ThisLock)
                {
                    GotRequestStartFromPeer = true;
                }
            }
        }

        private void OnAppBeginReading(object sender, EventArgs e)
        {
            Log.WriteInfo("OnAppBeginReading (Incoming stream started) HostKey: {0}", HostKey);
            Task currentIncomingDataTask = null;
            lock (ThisLock)
            {
                // The running reader is captured under the lock but waited on outside it, so the
                // wait does not block other users of ThisLock.
                if (incomingDataTask != null && !incomingDataTask.IsCompleted)
                {
                    currentIncomingDataTask = incomingDataTask;
                }
            }
            if (currentIncomingDataTask != null)
            {
                Log.WriteInfo("OnAppBeginReading Waiting for incomingDataTask to finish.");
                // Waits at most 15,000 ms for the previous reader to finish. The result is not
                // checked here; the second locked check decides.
                currentIncomingDataTask.Wait(15*1000);
            }
            lock (ThisLock)
            {
                // This is checked again because the wait may time out. A reader still running
                // after the wait makes this handler throw into the ClientApplication event call.
                if (incomingDataTask == null || incomingDataTask.IsCompleted)
                {
                    incomingDataTask = Task.Run(async () => await IncomingDataTask());
                }
                else
                {
                    Log.WriteError("OnAppBeginReading Cannot start a new incoming task when one is already running.");
                    throw new InvalidOperationException("OnAppBeginReading Cannot start a new incoming task when one is already running.");
                }
            }
        }

        private void OnAppMediumStart(object sender, EventArgs e)
        {
            Log.WriteInfo("OnAppMediumStart HostKey: {0}", HostKey);
        }

        private void OnAppRequestStop(object sender, EventArgs e)
        {
            Log.WriteInfo("OnAppRequestStop HostKey: {0}", HostKey);
        }

        /// <summary>
        /// Passes the library's exception through unchanged and leaves the connection state as it
        /// is.
        /// </summary>
        private void OnAppGeneralFailureError(object sender, Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs e)
        {
            Log.WriteError("OnAppGeneralFailureError HostKey: {0}, Error: {1}", HostKey, e.Exception);
            GeneralFailureError?.Invoke(this, new EventErrorArgs(e.Exception));
        }

        private void OnAppDisconnected(object sender, DisconnectedEventArgs e)
        {
            Log.WriteError("OnAppDisconnected HostKey: {0}, HResult: {1:X}", HostKey, e.HResult);
            // Detaches every handler attached in ConnectToHostViaGateway, so no further
            // ClientApplication event reaches this instance after a disconnect.
            ClientApp.ConnectFailed -= OnAppConnectFailed;
            ClientApp.ConnectSucceeded -= OnAppConnectSucceeded;
            ClientApp.Disconnected -= OnAppDisconnected;
            ClientApp.ConnectionProgress -= OnAppConnectionProgress;
            ClientApp.GeneralFailureError -= OnAppGeneralFailureError;
            ClientApp.MediumStart -= OnAppMediumStart;
            ClientApp.RequestStart -= OnAppRequestStart;
            ClientApp.BeginReading -= OnAppBeginReading;
            ClientApp.RequestStop -= OnAppRequestStop;
            ClientApp.MediumHandlerIncomingStopped -= OnMediumHandlerIncomingStopped;
            lock (ThisLock)
            {
                // Disconnected is final, because ConnectToHostViaGateway refuses any state other
                // than Idle.
                CurrentConnectionState = ConnectionState.Disconnected;
            }
            // Subscribers receive the library's HResult inside EventErrorArgs.
            Disconnected?.Invoke(this, new EventErrorArgs(e.HResult));
        }

        private void OnMediumHandlerIncomingStopped(IAsfMediumHandlerIncoming sender)
        {
            Log.WriteError("OnMediumHandlerIncomingStopped HostKey: {0}", HostKey);
        }

        #endregion

        #region Outgoing and incoming data processing
        private async Task OutgoingDataTask()
        {
            Log.WriteInfo(Debug.Log_Data, "OutgoingDataTask Started");
            try
            {
                // OutputAvailableAsync waits for a message and returns false only once the queue
                // is completed for adding. DequeueAsync then takes the message.
                while (await QueueToOutgoingDataTask.OutputAvailableAsync())
                {
                    InternalMessage imsg = await QueueToOutgoingDataTask.DequeueAsync();
                    // Stop and Error make ProcessInternalMessage return false, which ends the
                    // loop. An exception also ends the loop and is only logged.
                    if (!await ProcessInternalMessage(imsg))
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteError(Debug.Log_Data, "OutgoingDataTask Exception: {0}", e.Message);
                Log.WriteException(Debug.Log_Data, e);
            }
            finally
            {
                // However the loop ended, the outgoing state is discarded, along with its cached
                // stream and its last error.
                if (CurrentOutgoingDataState != null)
                {
                    CurrentOutgoingDataState = null;
                }
            }
            Log.WriteInfo(Debug.Log_Data, "OutgoingDataTask was stopped, closing connection.");
            bool closeClientApp = false;
            // Only a Connected instance is moved to Disconnecting and closed here. In any other
            // state, such as Disconnected after the peer left, ClientApp is left alone.
            lock (ThisLock)
            {
                if (CurrentConnectionState == ConnectionState.Connected)
                {
                    CurrentConnectionState = ConnectionState.Disconnecting;
                    closeClientApp = true;
                }
            }
            try
            {
                if (closeClientApp)
                {
                    Log.WriteInfo(Debug.Log_Data, "OutgoingDataTask Closing Client App");
                    // Errors from Close are logged and swallowed, so the task still finishes
                    // normally.
                    ClientApp.Close();
                }
            }
            catch (Exception e)
            {
                Log.WriteError(Debug.Log_Data, "OutgoingDataTask Exception: {0}", e.Message);
                Log.WriteException(Debug.Log_Data, e);
            }
            Log.WriteInfo(Debug.Log_Data, "OutgoingDataTask Finished");
        }

        private async Task IncomingDataTask()
        {
            Log.WriteInfo(Debug.Log_Data, "IncomingDataTask Started");
            try
            {
                // A null incoming stream ends the task at once. The finally block still queues
                // Stopped, so readers see the end.
                var incomingStream = ClientApp.IncomingStream;
                if (incomingStream == null)
                {
                    Log.WriteError(Debug.Log_Data, "IncomingDataTask Incoming Stream is null.");
                    return;
                }
                // Loop invariant: the unparsed bytes always start at index 0 and fill
                // currentDataSize bytes, so each read appends right after them.
                byte[] input_buffer = new byte[CalculateBufferSize(INPUT_BUFFER_SIZE)];
                var currentDataSize = 0;
                while (true)
                {
                    // ReadAsync may return fewer bytes than were asked for. Zero means the stream
                    // has ended and leaves the loop.
                    var readBytes = await incomingStream.ReadAsync(input_buffer, currentDataSize, input_buffer.Length - currentDataSize);
                    if (readBytes == 0)
                    {   // We reached EOF.
                        Log.WriteInfo(Debug.Log_Data, "IncomingDataTask Reached EOF.");
                        break;
                    }
                    currentDataSize += readBytes;
                    // A zero result is treated as no complete header yet. Otherwise a packet is
                    // complete once currentDataSize reaches HeaderSize plus the returned size.
                    int pktSize = Proxy.Mono.Common.MediaDataStream.MediaPacket.GetPacketSizeFromHeader(input_buffer, 0, currentDataSize);
                    if (pktSize == 0 || (currentDataSize - Proxy.Mono.Common.MediaDataStream.MediaPacket.HeaderSize) < pktSize)
                    {   // We read in a packet starting in the buffer, but we didn't read enough data to
                        // get neither the header or all of the body. We reallocate the buffer in this case
                        // in order to be able to fit all of the promised data size. Otherwise we will be
                        // stuck in an infinite loop of reading 1 byte and calling Proxy.Mono.Common.MediaDataStream.MediaPacket's GetPacketSizeFromHeader.
                        // On the other hand, we can only reallocate if we haven't read a header before, otherwise
                        // we wouln't be able to determine the size of the body, for which we are allocating. :D
                        if (pktSize != 0)
                        {
                            // Example: with a 65536-byte buffer and a header promising 70000 bytes
                            // in total, the buffer grows to CalculateBufferSize(70000) = 73728 and
                            // the bytes read so far are copied over. A buffer that is already big
                            // enough is kept, and the next read fills it further.
                            if (input_buffer.Length < Proxy.Mono.Common.MediaDataStream.MediaPacket.HeaderSize + pktSize)
                            {
                                byte[] new_buffer = new byte[CalculateBufferSize(Proxy.Mono.Common.MediaDataStream.MediaPacket.HeaderSize + pktSize)];
                                Array.Copy(input_buffer, new_buffer, currentDataSize);
                                input_buffer = new_buffer;
                            }
                        }
                    }
                    else
                    {
                        // pos and currentDataSize move together, so pos plus currentDataSize
                        // always marks the end of the valid data.
                        int pos = 0;
                        bool stopProcessing = false;
                        do
                        {
                            Proxy.Mono.Common.MediaDataStream.MediaPacket pkt = null;
                            // The MemoryStream wraps the current window of input_buffer without
                            // copying it. Parse also receives the protocol version of the current
                            // connection.
                            using (var memStreamFromInputBuffer = new MemoryStream(input_buffer, pos, currentDataSize))
                            {
                                pkt = Proxy.Mono.Common.MediaDataStream.MediaPacket.Parse(memStreamFromInputBuffer, ClientApp.CurrentConnection.ActualProtocolVersion);
                            }

                            // pkt.Size has to cover both header and body, since the next header is
                            // read right at the new pos.
                            pos += pkt.Size;
                            currentDataSize -= pkt.Size;

                            // A false result, which follows a peer error packet, ends reading
                            // entirely, and any remaining bytes are dropped.
                            if (!await ProcessIncomingPacket(pkt))
                            {
                                stopProcessing = true;
                                break;
                            }
                            pktSize = Proxy.Mono.Common.MediaDataStream.MediaPacket.GetPacketSizeFromHeader(input_buffer, pos, currentDataSize);
                        } while (pktSize != 0 && (currentDataSize - Proxy.Mono.Common.MediaDataStream.MediaPacket.HeaderSize) >= pktSize);
                        
                        if (stopProcessing)
                        {
                            break;
                        }

                        // Example: if 100 bytes remain at pos 5000, they are copied to index 0 so
                        // the next read appends after them. If none remain, currentDataSize is 0
                        // and the next read starts at index 0.
                        if (currentDataSize > 0)
                        {   // We've got a partial packet at the end of the buffer, so move it beginning of buffer.
                            Array.Copy(input_buffer, pos, input_buffer, 0, currentDataSize);
                            pos = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteError(Debug.Log_Data, "IncomingDataTask Exception: {0}", e.Message);
                Log.WriteException(Debug.Log_Data, e);
            }
            finally
            {
                // Queued in finally so that ReadIncomingMedia gets its end marker on every exit
                // path.
                QueueFromIncomingDataTask.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.Stopped));
                Log.WriteInfo(Debug.Log_Data, "IncomingDataTask Finished");
            }
        }
        #endregion // Outgoing and incoming data processing

        private void SendReqStartToPeer()
        {
            Log.WriteInfo("SendReqStartToPeer Called");
            lock (ThisLock)
            {
                // Once a Start has gone out, a Restart is queued whatever the connection state is.
                if (FirstReqStartWasSent)
                {
                    Log.WriteInfo("SendReqStartToPeer Enqueueing InternalMessageType.Restart");
                    QueueToOutgoingDataTask.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.Restart));
                    return;
                }
                // Before the first Start, a Start is queued only when the state is Connected and
                // the client has asked. Otherwise the call does nothing and the flag stays false,
                // so a later call can still send the first Start.
                if (CurrentConnectionState == ConnectionState.Connected && GotRequestStartFromClient)
                {
                    Log.WriteInfo("SendReqStartToPeer Enqueueing InternalMessageType.Start");
                    QueueToOutgoingDataTask.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.Start));
                    FirstReqStartWasSent = true;
                }
            }
        }

        private async Task<bool> ProcessInternalMessage(InternalMessage imsg)
        {
            switch (imsg.MessageType)
            {
                case InternalMessage.InternalMessageType.Start:
                case InternalMessage.InternalMessageType.Restart:
                    // Only a Restart resets the outgoing stream first. After that, Start and
                    // Restart share the same steps.
                    if (imsg.MessageType == InternalMessage.InternalMessageType.Start)
                    {
                        Log.WriteInfo(Debug.Log_Data, "ProcessInternalMessage Got 'Start'.");
                    }
                    else
                    {   // We are performing a restart
                        Log.WriteInfo(Debug.Log_Data, "ProcessInternalMessage Got 'Restart'.");
                        ClientApp.ResetOutgoingStream();
                    }

                    ClientApp.RequestStartIncoming(); // This is fine as it checks if we're already started
                    // The state is kept across restarts so the serialization buffer is reused. The
                    // outgoing stream is read again each time because a Restart resets it.
                    if (CurrentOutgoingDataState == null)
                    {
                        CurrentOutgoingDataState = new OutgoingDataState();
                    }
                    CurrentOutgoingDataState.OutgoingStream = ClientApp.OutgoingStream;
                    // The decided protocol version goes out before the start sequence.
                    ClientApp.SendMediumControlFyiActualProtocol((ushort)this.DecidedProtocolVersion);
                    ClientApp.SendMediumStartSequence();
                    break;
                case InternalMessage.InternalMessageType.Stop:
                    Log.WriteInfo(Debug.Log_Data, "ProcessInternalMessage Got 'Stop'.");
                    // Returning false ends OutgoingDataTask's loop, which then closes the
                    // connection if it is still Connected.
                    return false;
                case InternalMessage.InternalMessageType.Error:
                    // This case reads CurrentOutgoingDataState, so it needs an earlier Start or
                    // Restart. It writes the error packet to the outgoing stream, keeps its code
                    // in LastError, and then stops the task the way Stop does.
                    Log.WriteInfo(Debug.Log_Data, "ProcessInternalMessage Got 'Error : {0:X}'.", ((Proxy.Mono.Common.MediaDataStream.PacketMediaError)imsg.Value).ErrorCode);
                    // We cache the error.
                    CurrentOutgoingDataState.LastError = ((Proxy.Mono.Common.MediaDataStream.PacketMediaError)imsg.Value).ErrorCode;
                    await SendMediaPacket((Proxy.Mono.Common.MediaDataStream.MediaPacket)imsg.Value);
                    return false;
                // Unknown message types are logged, and the loop continues.
                default:
                    Log.WriteError(Debug.Log_Data, "ProcessInternalMessage Got Unknown message: {0}.", imsg.MessageType);
                    break;
            }
            return true;
        }

        private async Task<bool> ProcessIncomingPacket(Proxy.Mono.Common.MediaDataStream.MediaPacket pkt)
        {
            switch (pkt.PacketType)
            {
                // The peer's error packet is handed to the reader, and the false result then ends
                // the incoming task.
                case Proxy.Mono.Common.MediaDataStream.MediaPacketType.ERROR:
                    await QueueFromIncomingDataTask.EnqueueAsync(new InternalMessage(InternalMessage.InternalMessageType.Error, pkt));
                    return false;
                case Proxy.Mono.Common.MediaDataStream.MediaPacketType.VIDEO_DESCRIPTOR:
                    await QueueFromIncomingDataTask.EnqueueAsync(new InternalMessage(InternalMessage.InternalMessageType.VideoParameters, pkt));
                    break;
                case Proxy.Mono.Common.MediaDataStream.MediaPacketType.VIDEO_DATA:
                    await QueueFromIncomingDataTask.EnqueueAsync(new InternalMessage(InternalMessage.InternalMessageType.VideoData, pkt));
                    break;
                case Proxy.Mono.Common.MediaDataStream.MediaPacketType.VIDEO_DATA_BATCH:
                    await QueueFromIncomingDataTask.EnqueueAsync(new InternalMessage(InternalMessage.InternalMessageType.VideoDataBatch, pkt));
                    break;
            }
            // Packet types not listed above end up here and are dropped without reaching the
            // reader, and reading continues.
            return true;
        }

        private async Task SendMediaPacket(Proxy.Mono.Common.MediaDataStream.MediaPacket pkt)
        {
            // Rewinding lets every packet reuse the cached buffer. Bytes past pkt.Size left from
            // an earlier, larger packet stay in the buffer but are not sent.
            CurrentOutgoingDataState.CachedSerializationStream.Position = 0;
            using (BinaryWriter writer = new BinaryWriter(CurrentOutgoingDataState.CachedSerializationStream))
            {
                pkt.Serialize(writer);
                CurrentOutgoingDataState.CachedSerializationStream.Position = 0;
                // GetBuffer returns the whole underlying array, so exactly pkt.Size bytes from
                // index 0 are written. This depends on Serialize writing pkt.Size bytes.
                await CurrentOutgoingDataState.OutgoingStream.WriteAsync(CurrentOutgoingDataState.CachedSerializationStream.GetBuffer(), 0, pkt.Size);
            }
        }

        /// <summary>
        /// Round up to nearest OUTPUT_BUFFER_SIZE multiple
        /// </summary>
        private static int CalculateBufferSize(int requestedSize)
        {
            // Adding OUTPUT_BUFFER_SIZE - 1 before the integer division rounds up instead of down.
            // Examples: 65536 gives 65536, 65537 gives 69632, and 5000 gives 8192.
            return ((requestedSize + OUTPUT_BUFFER_SIZE - 1) / OUTPUT_BUFFER_SIZE) * OUTPUT_BUFFER_SIZE;
        }

        /// <summary>
        /// All four events are raised from ClientApplication event handlers, after ThisLock has
        /// been released.
        /// </summary>
        public event EventHandler<EventErrorArgs> ConnectionError;
        public event EventHandler<EventErrorArgs> GeneralFailureError;
        public event EventHandler<EventErrorArgs> Disconnected;
        public event EventHandler ConnectSucceeded;

        /// <summary>
        /// Created on first use, bound to this instance, and reused afterwards.
        /// </summary>
        private InstanceLogger Log
        {
            get 
            {
                if (instanceLogger == null)
                {
                    instanceLogger = new InstanceLogger(Debug.Log, this);
                }
                return instanceLogger; 
            }
        }
        private InstanceLogger instanceLogger = null;
    }
}

#pragma warning restore CA1416 // Validate platform compatibility
