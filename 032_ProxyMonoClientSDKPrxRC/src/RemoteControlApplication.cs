/*
 * Connects a remote-control client to a live host, to a recorded session through a gateway, or to
 * a recording on disk, and then plays the host's display data into a PrxGraphicsDisplay. The
 * session delivers display-medium bytes to ProcessData, which inflates them when zlib is active
 * and writes them into a ring buffer stream. An InboundManager reads that stream and renders it,
 * and a PlaybackTimeKeeper paces recorded playback. Keyboard and mouse output runs the other way,
 * through a zlib compressor into a ring buffer exposed by GetOutgoingStream. Display must be set
 * before any Connect call, and PeerSinkAttached sends the requests that start streaming. Session,
 * time keeper and inbound manager callbacks are turned into this class's own public events, and
 * all of them share connectionState, incomingStarted, dumpIncoming and asfDataWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zlib;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Transport.Packet;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.Security;
using Proxy.Mono.Utility.PrxCom;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    public class RemoteControlApplication : IAsfMediumHandlerIncoming, IAsfMediumHandlerOutgoing, IAsfApplication, IAsfApplicationViewer
    {
        /// <summary>
        /// Wraps the progress state that OnClientSessionConnectionProgress forwards from the
        /// session. It cannot change after construction.
        /// </summary>
        public class ConnectionProgressEventArgs : EventArgs
        {
            public ConnectionProgressEventArgs(NetSessionMgrDef.ProgressState Progress)
            {
                progress = Progress;
            }

            private NetSessionMgrDef.ProgressState progress;

            public NetSessionMgrDef.ProgressState Progress
            {
                get { return progress; }
            }
        }

        /// <summary>
        /// OnClientSessionDisconnected and OnClientSessionConnectFailed raise it with NoConnection.
        /// In other cases the state comes from mapping the time keeper's state in
        /// OnTimeKeeperStateChanged.
        /// </summary>
        public class PlaybackStateChangeEventArgs : EventArgs
        {
            public PlaybackStateChangeEventArgs(PlaybackStateEnum NewState)
            {
                PlaybackState = NewState;
            }

            public PlaybackStateEnum PlaybackState { get; protected set; }
        }

        public event EventHandler<ConnectionProgressEventArgs> ConnectionProgress;

        /// <summary>
        /// Carries no data. NotifyConnectSucceeded raises it after setting the state to Connected.
        /// </summary>
        public class ConnectedEventArgs : EventArgs
        {
            public ConnectedEventArgs()
            {
            }
        }

        public event EventHandler<ConnectedEventArgs> ConnectSucceeded;

        /// <summary>
        /// Also serves as the base of HostMessageEventArgs and as the argument of
        /// InputControlChanged. In both of those uses the parameterless constructor leaves
        /// Exception null.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs()
            {
                this.Exception = null;
            }

            public ErrorEventArgs(Exception exception)
            {
                this.Exception = exception;
            }

            public ErrorEventArgs(Exception exception, string supportedAuthMethods, Dictionary<string, string> pimSignonInfo)
            {
                this.Exception = exception;
                this.SupportedAuthMethods = supportedAuthMethods;
                this.PimSignonInfo = pimSignonInfo;
                // When a sign-on dictionary is supplied, the auth-method string is also stored in
                // it under "_supportedAuthMethods". Dictionary.Add throws ArgumentException if
                // that key is already present, so the same dictionary cannot be passed through
                // this constructor twice.
                PimSignonInfo?.Add("_supportedAuthMethods", supportedAuthMethods);
            }

            public Exception Exception { get; private set; }

            public string SupportedAuthMethods { get; private set; }

            public Dictionary<string, string> PimSignonInfo { get; private set; }

            /// <summary>
            /// True only when the whole string equals "ACCESSTOKEN", and the match is
            /// case-sensitive. For example, "ACCESSTOKEN" gives true, while "PASSWORD,ACCESSTOKEN"
            /// and "accesstoken" give false.
            /// </summary>
            public bool RequiresTokenauth => (!string.IsNullOrEmpty(this.SupportedAuthMethods) && this.SupportedAuthMethods == "ACCESSTOKEN");

            /// <summary>
            /// Looser than RequiresTokenauth: it is a case-insensitive substring search. So
            /// "password,accesstoken" gives true, while an empty or null string gives false.
            /// </summary>
            public bool SupportsTokenauth => (!string.IsNullOrEmpty(this.SupportedAuthMethods) && this.SupportedAuthMethods.IndexOf("ACCESSTOKEN", StringComparison.InvariantCultureIgnoreCase) != -1);
        }

        /// <summary>
        /// ConnectFailed carries the auth methods and sign-on info from the session.
        /// GeneralFailureError is raised for session failures and also by EndConnection when the
        /// inbound manager reports an error. NonFatalError relays the session's FYI errors.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ConnectFailed;
        public event EventHandler<ErrorEventArgs> GeneralFailureError;
        public event EventHandler<ErrorEventArgs> NonFatalError;

        /// <summary>
        /// ErrorCode holds the HResult from the session's disconnect event, passed on unchanged.
        /// </summary>
        public class DisconnectedEventArgs : EventArgs
        {
            public DisconnectedEventArgs(int HResult)
            {
                this.ErrorCode = HResult;
            }

            public int ErrorCode { get; protected set; }
        }

        public event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Position is in seconds, taken from TimeSpan.TotalSeconds of the time keeper's
        /// virtualized position.
        /// </summary>
        public class PlaybackProgressEventArgs : EventArgs
        {
            public PlaybackProgressEventArgs(double NewPosition)
            {
                position = NewPosition;
            }

            private double position;

            public double Position
            {
                get { return position; }
            }
        }

        /// <summary>
        /// PlaybackProgress is raised on each time keeper position change outside a seek, and once
        /// more after a seek completes. PlaybackStateChanged mirrors the time keeper state, plus
        /// NoConnection when the connection ends.
        /// </summary>
        public event EventHandler<PlaybackProgressEventArgs> PlaybackProgress;
        public event EventHandler<PlaybackStateChangeEventArgs> PlaybackStateChanged;
        /// <summary>
        /// Raised on every control id the host reports, whether or not ownership changed. Read
        /// HasInputControl for the result.
        /// </summary>
        public event EventHandler InputControlChanged;

        /// <summary>
        /// Built on ErrorEventArgs through its parameterless constructor, so Exception,
        /// SupportedAuthMethods and PimSignonInfo are always null here.
        /// </summary>
        public class HostMessageEventArgs : ErrorEventArgs
        {
            public HostMessageEventArgs(string Message, bool AllowOk, bool AllowDisconnect, bool WaitForConnection, bool WaitForPermission)
            {
                this.AllowOk = AllowOk;
                this.AllowDisconnect = AllowDisconnect;
                this.WaitForConnection = WaitForConnection;
                this.Message = Message;
                this.WaitForPermission = WaitForPermission;
            }

            public bool AllowOk { get; protected set; }

            public bool AllowDisconnect { get; protected set; }

            public bool WaitForConnection { get; protected set; }

            public string Message { get; protected set; }

            public bool WaitForPermission { get; protected set; }
        }

        /// <summary>
        /// Raised from ShowHostMessage after the host's flag word has been turned into booleans and
        /// text.
        /// </summary>
        public event EventHandler<HostMessageEventArgs> HostMessage;

        /// <summary>
        /// Carries the trial data passed into ProcessTrialInformation, unchanged.
        /// </summary>
        public class TrialLicenseInformationEventArgs : EventArgs
        {
            public TrialLicenseInformationEventArgs(DateTime TrialExpirationDate, ProductTypeEnum ProductType)
            {
                this.TrialExpirationDate = TrialExpirationDate;
                this.ProductType = ProductType;
            }

            public DateTime TrialExpirationDate { get; protected set; }

            public ProductTypeEnum ProductType { get; protected set; }
        }
        public event EventHandler<TrialLicenseInformationEventArgs> TrialLicenseInformation;

        /// <summary>
        /// Raised with null event arguments from NotifySeekComplete, after rendering has been
        /// re-enabled.
        /// </summary>
        public event EventHandler SeekComplete;

        /// <summary>
        /// Flags is the 32-bit value of the ManagedVisualEffects application option, decoded in
        /// ProcessApplicationOptions.
        /// </summary>
        public class ManagedVisualEffectsChangedEventArgs : EventArgs
        {
            public ManagedVisualEffectsChangedEventArgs(VisualEffectsFlags Flags)
            {
                this.Flags = Flags;
            }

            public VisualEffectsFlags Flags { get; set; }
        }

        public event EventHandler<ManagedVisualEffectsChangedEventArgs> ManagedVisualEffectsChanged;

        /// <summary>
        /// Blank is true when the first 16-bit value of the ConsoleBlankState option is nonzero.
        /// </summary>
        public class BlankHostScreenChangedEventArgs : EventArgs
        {
            public BlankHostScreenChangedEventArgs(bool Blank)
            {
                this.Blank = Blank;
            }

            public bool Blank { get; set; }
        }

        public event EventHandler<BlankHostScreenChangedEventArgs> BlankHostScreenChanged;

        /// <summary>
        /// ServiceFeatures is the second 32-bit word, at byte offset 4, of the ServiceFeatures
        /// application option.
        /// </summary>
        public class HostServiceFeaturesChangedEventArgs : EventArgs
        {
            public HostServiceFeaturesChangedEventArgs(uint ServiceFeatures)
            {
                this.ServiceFeatures = ServiceFeatures;
            }

            public uint ServiceFeatures { get; set; }
        }

        public event EventHandler<HostServiceFeaturesChangedEventArgs> HostServiceFeaturesChanged;

        /// <summary>
        /// Suppress is true only when the host's suppression bits contain both Enabled and
        /// RemoteControlInitiated.
        /// </summary>
        public class SuppressHostConsoleInputChangedEventArgs : EventArgs
        {
            public SuppressHostConsoleInputChangedEventArgs(bool Suppress)
            {
                this.Suppress = Suppress;
            }

            public bool Suppress { get; set; }
        }

        public event EventHandler<SuppressHostConsoleInputChangedEventArgs> SuppressHostConsoleInputChanged;

        /// <summary>
        /// Version is built from the platform, product and software version in the session's
        /// version-detail message.
        /// </summary>
        public class HostVersionAvailableEventArgs : EventArgs
        {
            public HostVersionAvailableEventArgs(HostVersionInfo HostVersion)
            {
                this.Version = HostVersion;
            }

            public HostVersionInfo Version { get; set; }
        }

        public event EventHandler<HostVersionAvailableEventArgs> HostVersionAvailable;

        public event EventHandler<PeerInfoEventArgs> PeerInfoAvailable;

        /// <summary>
        /// Passes the original sender, the session, to subscribers rather than this object.
        /// </summary>
        private void OnClientSessionPeerInfoAvailable(object sender, PeerInfoEventArgs e)
        {
            if (PeerInfoAvailable != null)
            {
                PeerInfoAvailable(sender, e);
            }
        }        

        /// <summary>
        /// The array is cloned, so later changes the caller makes to its own array do not reach the
        /// session. A null value throws when Clone is called. Without this setter the constructor's
        /// default of { 99 } stays in place.
        /// </summary>
        public ushort[] OverriddenInteroperabilityIds
        {
            set { session.InteroperabilityIds = (ushort[])value.Clone(); }
        }

        /// <summary>
        /// Connect* methods set Connecting. NotifyConnectSucceeded sets Connected, Close and
        /// NotifyConnectFailed set Disconnecting, and NotifyDisconnected and the constructor set
        /// Idle. The request methods below act only in Connecting or Connected.
        /// </summary>
        private enum ConnectionState
        {
            Idle,
            Connecting,
            Connected,
            Disconnecting
        }

        /// <summary>
        /// Starts a live connection whose target is a host sign-on key. The key is sent to the host
        /// later, in PeerSinkAttached. Throws ArgumentNullException, with no parameter name, if
        /// Display has not been set. The outcome arrives through the session events wired in the
        /// constructor.
        /// </summary>
        public void ConnectToHostViaGateway(string Protocol, string Gateway, int Port, string HostKey, string Username, string Password)
        {
            if (display == null)
            {
                throw new System.ArgumentNullException();
            }
            // Clears any control left over from a previous connection. Ownership is granted again
            // only when ProcessControlId reports a matching id.
            hasInputControl = false;                                                                    
            targetItem = HostKey;
            targetItemType = ItemNameType.SIGNON_KEY;
            // Disconnect removes the time keeper handlers, so they must be attached again before
            // each new connection.
            AttachTimeKeeperHandlers();
            // A live host has no timeline, so the time keeper stays off.
            // OnClientSessionConnectSucceeded turns it on only for a SESSION_KEY target.
            timeKeeper.Enabled = false;
            connectionState = ConnectionState.Connecting;

            //set program, network, and enduser client display name, per specification.           
            session.ProgramName = this.ProgramName;
            // An empty display name is sent as null, not as an empty string.
            session.NetworkName = (string.IsNullOrEmpty(this.DisplayName)) ? null : this.DisplayName; 
            session.EnduserClientAddr = this.EnduserClientAddr;

            session.Connect(Protocol, Gateway, Port, Username, Password, "cRC2");
        }

        /// <summary>
        /// Same flow as the live case, but the target is a recorded session key. The time keeper's
        /// Enabled flag and hasInputControl are left alone here. The time keeper is switched on and
        /// resumed in OnClientSessionConnectSucceeded.
        /// </summary>
        public void ConnectToRecordingSessionViaGateway(string Protocol, string Gateway, int Port, string SessionKey, string Username, string Password) 
        {                                                                                                                                              
            if (display == null)
            {
                throw new System.ArgumentNullException();
            }

            targetItem = SessionKey;
            targetItemType = ItemNameType.SESSION_KEY;
            AttachTimeKeeperHandlers();
            connectionState = ConnectionState.Connecting;

            //set program, network, and enduser client display name, per specification.           
            session.ProgramName = this.ProgramName;
            session.NetworkName = (string.IsNullOrEmpty(DisplayName)) ? null : this.DisplayName;     
            session.EnduserClientAddr = this.EnduserClientAddr;
            session.Connect(Protocol, Gateway, Port, Username, Password, "cRC2");
        }

        /// <summary>
        /// Plays a recording from a file. The path goes in the gateway argument with the "DISKREAD"
        /// protocol, port 0 and empty credentials. The time keeper is enabled at once because
        /// OnClientSessionConnectSucceeded only turns it on for SESSION_KEY targets.
        /// </summary>
        public void ConnectToRecordingSessionOnDisk(string RecordingSessionPath) 
        {
            if (display == null)
            {
                throw new System.ArgumentNullException();
            }

            targetItem = RecordingSessionPath;
            targetItemType = ItemNameType.SESSION_PATH;
            AttachTimeKeeperHandlers();
            timeKeeper.Enabled = true;
            connectionState = ConnectionState.Connecting;

            //set program, network, and enduser client display name, per specification.           
            session.ProgramName = ProgramName;
            session.NetworkName = (string.IsNullOrEmpty(DisplayName)) ? null : DisplayName;
            session.EnduserClientAddr = EnduserClientAddr;

            session.Connect("DISKREAD", RecordingSessionPath, 0, "", "", "cRC2");
        }

        /// <summary>
        /// Must be non-null before any Connect method is called. Seek, OnTimeKeeperSeekComplete and
        /// CreateIncomingStream use it without a null check.
        /// </summary>
        public PrxGraphicsDisplay Display
        {
            get { return display; }
            set { display = value; }
        }

        public string ProgramName { get; set; }

        public string DisplayName { get; set; }

        public string EnduserClientAddr { get; set; }
        
        /// <summary>
        /// Moves the state to Disconnecting, then stops incoming data without waiting for the
        /// inbound manager. It then cancels and drops the outgoing streams, and only after that
        /// closes the session, passing Terminate through. Unlike OnRequestStopOutgoing, no
        /// medium-stop message is sent.
        /// </summary>
        public void Close(bool Terminate = false)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "Close(Terminate={0})",
                Terminate);
            if (session != null)
            {
                connectionState = ConnectionState.Disconnecting;
                InternalStopIncoming(false);
                InternalStopOutgoing();
                session.Close(Terminate);
            }            
        }

        public OutboundManager Outbound
        {
            get { return outboundManager; }
        }

        public ClientSession Session
        {
            get { return session; }
        }

		/// <summary>
		/// Read under the object lock, the same lock the outgoing-stream teardown uses. The value
		/// is the last length reported through ProcessSessionLength, and it is 0 before one arrives
		/// and after a disconnect.
		/// </summary>
		public uint RecordingSessionLength 
        {
            get
            {
                lock (this)
                {
                    return currentSessionLength;
                }
            }
        }

        /// <summary>
        /// Set only by ProcessControlId and cleared by ConnectToHostViaGateway.
        /// RequestDisableVisualEffects requires it unless Force is passed.
        /// </summary>
        public bool HasInputControl
        {
            get { return hasInputControl; }
        }

        /// <summary>
        /// Checked once, in PeerSinkAttached. Changing it afterwards does not withdraw a control
        /// request that was already sent.
        /// </summary>
        public bool ViewOnly
        {
            get { return viewOnlyMode; }
            set { viewOnlyMode = value; }
        }

        /// <summary>
        /// Asks the host for the keyboard-mouse medium. Does nothing before a data writer has been
        /// attached by InitIncoming or OnStartOutgoing. Whether control was granted is reported
        /// later through ProcessControlId and InputControlChanged.
        /// </summary>
        public void TakeInputControl(bool Unconditional)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "TakeInputControl(Unconditional={0})",
                Unconditional);
            if (asfDataWriter != null)
            {
                asfDataWriter.SendMediumControlReqGrantControl(MediumType.KEYBOARD_MOUSE, Unconditional);
            }
        }

        /// <summary>
        /// Asks the host to release keyboard-mouse control. This is a no-op until a data writer
        /// exists, and the resulting ownership change also arrives through ProcessControlId.
        /// </summary>
        public void ReleaseInputControl()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "ReleaseInputControl");
            if (asfDataWriter != null)
            {
                asfDataWriter.SendMediumControlReqReleaseControl(MediumType.KEYBOARD_MOUSE);
            }
        }

        /// <summary>
        /// Delegates directly to the session, so it can be set before connecting.
        /// </summary>
        public bool AllowUntrustedCertificate
        {
            get { return session.AllowUntrustedCertificate; }
            set { session.AllowUntrustedCertificate = value; }
        }

        #region Playback control

        /// <summary>
        /// Only the local time keeper is paused. No message is sent to the host.
        /// </summary>
        public void Pause()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "Pause requested");
            timeKeeper.Pause();
        }

        /// <summary>
        /// Resumes local playback. After the time keeper has stopped, it first restarts the host
        /// stream from the beginning.
        /// </summary>
        public void Resume()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "Resume requested");

            // With the default 2000 ms read-ahead, this sends a play limit of 2000 ms and a
            // position of 0. It also resets the tracked limit position so
            // OnTimeKeeperPositionChanged measures from zero again.
            if (timeKeeper.State == PlaybackTimeKeeperStateEnum.Stopped)
            {
                // If we're resuming from stopped (which can happen if we get EOF on the inbound medium), we have to send a playback limit and playback position again
                lastPlaybackLimitSendPosition = TimeSpan.Zero;
                asfDataWriter.SendSysSetPlayLimit((uint)playbackReadAhead.TotalMilliseconds);
                asfDataWriter.SendSysSetPlayPosition(0);
                timeKeeper.StartingBytePosition = 0;
            }

            timeKeeper.Resume();
        }

        public void ChangePlaybackSpeed(double NewSpeed)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "ChangePlaybackSpeed(NewSpeed={0})",
                NewSpeed);
            // Change playback speed in the timekeeper.  This does not affect the server playback, it just speeds up our playback out of our ring buffer.
            timeKeeper.Multiplier = NewSpeed;
        }

        /// <summary>
        /// NewPosition is in seconds. Rendering stays disabled until the time keeper raises
        /// SeekComplete, which re-enables and redraws it in OnTimeKeeperSeekComplete. The host is
        /// asked for the new range only when the target differs from the current position.
        /// </summary>
        public void Seek(double NewPosition)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "Seek(NewPosition={0}) PlaybackPosition: {1}",
                NewPosition,
                PlaybackPosition);
            pendingSeekPosition = NewPosition;

            // Prevent rendering while seek is in progress
            display.DisableRender();

            // Begin seek.  This will set the state of the timekeeper to seeking which will disable playback of the inbound manager.
            timeKeeper.Seek(NewPosition);

            // Example with the default 2000 ms read-ahead and a target of 30.5: the cast binds
            // before the multiplication, so the position sent is 30 * 1000 = 30000 ms. The limit
            // sent is (uint)(2000 + 30500) = 32500 ms.
            if (pendingSeekPosition != PlaybackPosition)
            {
                // Now we can tell the host to stream the new position
                lastPlaybackLimitSendPosition = TimeSpan.FromSeconds(pendingSeekPosition);
                asfDataWriter.SendSysSetPlayPosition((uint)pendingSeekPosition * 1000);
                asfDataWriter.SendSysSetPlayLimit((uint)(playbackReadAhead.TotalMilliseconds + (pendingSeekPosition * 1000.0)));
            }
        }

        /// <summary>
        /// In seconds. Updated only by OnTimeKeeperPositionChanged while not seeking, and compared
        /// by Seek to skip a redundant request.
        /// </summary>
        public double PlaybackPosition { get; protected set; }

        #endregion Playback control

        #region Visual effects

        /// <summary>
        /// Sent once, from PeerSinkAttached, with Force set so it applies even before input control
        /// is held.
        /// </summary>
        public VisualEffectsFlags InitialVisualEffects
        {
            get { return initialVisualEffects; }
            set { initialVisualEffects = value; }
        }

        /// <summary>
        /// Ignored unless the state is Connecting or Connected and either Force is set or input
        /// control is held. The flags are sent as a four-byte BitConverter value under the
        /// ManagedVisualEffects option id. ProcessApplicationOptions reads that option id back with
        /// the same 32-bit layout.
        /// </summary>
        public void RequestDisableVisualEffects(VisualEffectsFlags Effects, bool Force)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "RequestDisableVisualEffects");
            if ((connectionState == ConnectionState.Connected || connectionState == ConnectionState.Connecting) && (Force || hasInputControl))
            {
                APPOPTION VisualEffectsApplicationOption = new APPOPTION();
                uint Result = (uint)Effects;
                VisualEffectsApplicationOption.AppOptionId = (uint)NetSessionMgrDef.ApplicationOption.ManagedVisualEffects;
                VisualEffectsApplicationOption.AppOptionData = BitConverter.GetBytes(Result);
                this.asfDataWriter.SendSysReqAppOptions(new APPOPTION[] { VisualEffectsApplicationOption });
            }
        }

        #endregion Visual effects

        #region Host suppression

        /// <summary>
        /// Sent only while Connecting or Connected, otherwise silently dropped. The host's actual
        /// suppression state is reported separately through the ConsoleSuppressedKeyboardMouse
        /// option and SuppressHostConsoleInputChanged.
        /// </summary>
        public void RequestSuppressHostConsoleInput(bool Suppress)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "RequestSuppressHostConsoleInput(Suppress={0})",
                Suppress);
            if (connectionState == ConnectionState.Connected || connectionState == ConnectionState.Connecting)
            {
                asfDataWriter.SendMediumControlReqCommandSuppress(Suppress);
            }
        }

        #endregion Host suppression

        #region Host screen blanking

        /// <summary>
        /// Sent only while Connecting or Connected. The reported blank state comes back through the
        /// ConsoleBlankState option and BlankHostScreenChanged.
        /// </summary>
        public void RequestBlankHostScreen(bool Blank)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "RequestBlankHostScreen(Blank={0})",
                Blank);
            if (connectionState == ConnectionState.Connected || connectionState == ConnectionState.Connecting)
            {
                asfDataWriter.SendMediumControlReqCommandBlank(Blank);
            }
        }

        #endregion Host screen blanking

        #region ClientSession event handlers

        /// <summary>
        /// Stops incoming and waits for the inbound manager to finish. It then stops and disables
        /// the time keeper and removes its handlers, which the next Connect call attaches again. It
        /// clears the session length and raises NoConnection before Disconnected, and raising
        /// Disconnected sets the state to Idle.
        /// </summary>
        private void OnClientSessionDisconnected(object sender, Proxy.Mono.Transport.PrxNetClient.DisconnectedEventArgs e)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "OnClientSessionDisconnected: 0x{0:X8}", e.HResult);
            InternalStopIncoming(true);
            timeKeeper.Stop();
            timeKeeper.PositionChanged -= OnTimeKeeperPositionChanged;
            timeKeeper.StateChanged -= OnTimeKeeperStateChanged;
            timeKeeper.SeekComplete -= OnTimeKeeperSeekComplete;
            timeKeeper.Enabled = false;
            currentSessionLength = 0;
            NotifyPlaybackStateChanged(PlaybackStateEnum.NoConnection);
            NotifyDisconnected(e.HResult);
        }

        /// <summary>
        /// Only a recorded session key turns the time keeper on here. A disk recording was already
        /// enabled in ConnectToRecordingSessionOnDisk, and a live host keeps it off. The public
        /// ConnectSucceeded event is not raised here but later, from OnStartIncoming, when the
        /// display medium starts.
        /// </summary>
        private void OnClientSessionConnectSucceeded(object sender, Proxy.Mono.Transport.PrxNetClient.ConnectedEventArgs e)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "OnClientSessionConnectSucceeded");
            if (targetItemType == ItemNameType.SESSION_KEY)
            {
                // Live sessions don't have a concept of time, so only turn on the time keeper in case of a recorded session
                timeKeeper.Enabled = true;
                timeKeeper.Resume();
            }
            asfDataWriter.SendSysFyiAppSinkAttached("cRC2");
        }

        /// <summary>
        /// Reports NoConnection first, then ConnectFailed. Raising ConnectFailed moves the state to
        /// Disconnecting.
        /// </summary>
        private void OnClientSessionConnectFailed(object sender, Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs e)
        {
            Debug.Log.WriteError(Debug.LOGGING_MAIN, "OnClientSessionConnectFailed: {0}", e.Exception);
            NotifyPlaybackStateChanged(PlaybackStateEnum.NoConnection);
            NotifyConnectFailed(e.Exception, e.SupportedAuthMethods, e.PimSignonInfo);
        }

        private void OnClientSessionConnectionProgress(object sender, Proxy.Mono.Transport.PrxNetClient.ConnectionProgressEventArgs e)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "OnClientSessionConnectionProgress: {0}", e.Progress);
            NotifyConnectionProgress(e.Progress);
        }

        private void OnClientSessionGeneralFailureError(object sender, Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs e)
        {
            Debug.Log.WriteError(Debug.LOGGING_MAIN, "OnClientSessionGeneralFailureError: {0}", e.Exception);
            NotifyGeneralFailureError(e.Exception);
        }

        private void OnClientSessionFyiNonFatalError(object sender, Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs e) 
        {
            Debug.Log.WriteError(Debug.LOGGING_MAIN, "OnClientSessionFyiNonFatalError: {0}", e.Exception);
            NotifyNonFatalError(e.Exception);
        } 

        /// <summary>
        /// Writes the version details to the log at error level, then publishes them as a
        /// HostVersionInfo.
        /// </summary>
        private void OnClientSessionFyiVersionDetail(object sender, WireProtocolysFyiVersionDetailEventArgs e)
        {
            Debug.Log.WriteError(Debug.LOGGING_MAIN, "PlatformId: {0}, ProductId: {1}, SoftwareVersion: {2}", e.PlatformId, e.ProductId, e.SoftwareVersion);
            NotifyHostVersionAvailable(new HostVersionInfo(e.PlatformId, e.ProductId, e.SoftwareVersion));
        }

        #endregion ClientSession event handlers

        #region TimeKeeper event handlers

        /// <summary>
        /// Keeps the host streaming ahead of playback. A new limit of position + read-ahead is sent
        /// once playback has moved more than half the read-ahead past the last limit base. For
        /// example, with 2000 ms read-ahead and a base of 0, a position of 1.2 s exceeds 1.0 s, so
        /// a limit of 3200 ms is sent and the base becomes 1.2 s. The next limit is sent after 2.2
        /// s.
        /// </summary>
        private void OnTimeKeeperPositionChanged(object sender, PlaybackTimeKeeperPositionChangedEventArgs e)
        {
            if (timeKeeper.State != PlaybackTimeKeeperStateEnum.Seeking)
            {
                if ((e.VirtualizedPosition - lastPlaybackLimitSendPosition) > TimeSpan.FromMilliseconds(playbackReadAhead.TotalMilliseconds / 2.0))
                {
                    Debug.Log.WriteInfo(
                        Debug.LOGGING_MAIN,
                        "SET PLAY LIMIT: {0}",
                        (uint)(e.VirtualizedPosition.TotalMilliseconds + playbackReadAhead.TotalMilliseconds));
                    asfDataWriter.SendSysSetPlayLimit((uint)(e.VirtualizedPosition.TotalMilliseconds + playbackReadAhead.TotalMilliseconds));
                    lastPlaybackLimitSendPosition = e.VirtualizedPosition;
                }
                PlaybackPosition = e.VirtualizedPosition.TotalSeconds;
                NotifyPlaybackProgress(e.VirtualizedPosition.TotalSeconds);
            }
            else
            {
                Debug.Log.WriteError(Debug.LOGGING_MAIN, "Seek position: {0}", e.VirtualizedPosition);
            }
            lastRecievedTimekeeperPosition = e.VirtualizedPosition.TotalSeconds;
        }

        /// <summary>
        /// Maps each time keeper state one to one. Any state not listed keeps the Stopped default.
        /// </summary>
        private void OnTimeKeeperStateChanged(object sender, PlaybackTimeKeeperStateChangeEventArgs e)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "OnTimeKeeperStateChanged(State={0})", e.State);
            PlaybackStateEnum NewPlaybackState = PlaybackStateEnum.Stopped;

            switch (e.State)
            {
                case PlaybackTimeKeeperStateEnum.Playing: NewPlaybackState = PlaybackStateEnum.Playing; break;
                case PlaybackTimeKeeperStateEnum.Paused: NewPlaybackState = PlaybackStateEnum.Paused; break;
                case PlaybackTimeKeeperStateEnum.Stopped: NewPlaybackState = PlaybackStateEnum.Stopped; break;
                case PlaybackTimeKeeperStateEnum.Seeking: NewPlaybackState = PlaybackStateEnum.Seeking; break;
            }

            NotifyPlaybackStateChanged(NewPlaybackState);
        }

        /// <summary>
        /// Undoes the DisableRender call made in Seek and forces a redraw. It then raises
        /// SeekComplete, followed by a progress event carrying the last position the time keeper
        /// reported.
        /// </summary>
        private void OnTimeKeeperSeekComplete(object sender, EventArgs e)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "OnTimeKeeperSeekComplete");

            display.EnableRender();
            display.Render();
            NotifySeekComplete();
            NotifyPlaybackProgress(lastRecievedTimekeeperPosition);
        }

        /// <summary>
        /// Removing before adding keeps at most one subscription per handler. This matters because
        /// the constructor already subscribes and each Connect call runs this again. Removing a
        /// handler that is not subscribed does nothing.
        /// </summary>
        private void AttachTimeKeeperHandlers()
        {
            timeKeeper.PositionChanged -= OnTimeKeeperPositionChanged;
            timeKeeper.StateChanged -= OnTimeKeeperStateChanged;
            timeKeeper.SeekComplete -= OnTimeKeeperSeekComplete;
            timeKeeper.PositionChanged += OnTimeKeeperPositionChanged;
            timeKeeper.StateChanged += OnTimeKeeperStateChanged;
            timeKeeper.SeekComplete += OnTimeKeeperSeekComplete;
        }

        #endregion TimeKeeper event handlers

        /// <summary>
        /// Raised at the end of every InternalStopIncoming call, even when no incoming run was
        /// active.
        /// </summary>
        public event MediumHandlerIncomingEventHandler MediumHandlerIncomingStopped;

        public MediumType IncomingMediumId => MediumType.DISPLAY;

        /// <summary>
        /// Stores the writer used for all outbound control messages. OnStartOutgoing keeps this
        /// writer if one is already set.
        /// </summary>
        public void InitIncoming(IAsfDataWriter AsfDataWriter)
        {
            this.asfDataWriter = AsfDataWriter;
        }

        /// <summary>
        /// Prepares for a new display stream. It stops any previous inbound run and waits for it,
        /// then clears dumpIncoming so ProcessData accepts data again. The incoming stream itself
        /// is created lazily by the first ProcessData call once the state is Connected.
        /// </summary>
        public void OnStartIncoming()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "OnStartIncoming");
            dumpIncoming = false;
            // RequestStop is called even when nothing has started. The wait below happens only for
            // a run that is actually active.
            inboundManager.RequestStop();
            if (incomingStarted)
            {
                incomingStream.CancelCurrentOperations();
                inboundManager.WaitForStop();
                incomingStarted = false;
            }

            // Send notification that we've connected
            if (connectionState != ConnectionState.Connected)
            {
                NotifyConnectSucceeded();
            }

            timeKeeper.ReceivedMediumStart();
        }

        /// <summary>
        /// Unlike Close and EndConnection, this path waits for the inbound manager to stop.
        /// </summary>
        public void OnStopIncoming()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "OnStopIncoming");
            InternalStopIncoming();
        }

        /// <summary>
        /// Reused on every ProcessData call. InflateToBufferList fills it, and the returned byte
        /// count spans its buffers in order.
        /// </summary>
        List<byte[]> DecompressionOutputBuffers = new List<byte[]>();

        /// <summary>
        /// Drops data while dumpIncoming is set, which lasts from InternalStopIncoming until the
        /// next OnStartIncoming. Otherwise it writes raw or inflated bytes into the ring buffer
        /// read by the inbound manager. The time keeper is told the byte count after decompression,
        /// so it counts bytes that land in the stream.
        /// </summary>
        public async Task ProcessData(byte[] Data, int Offset, int Count)
        {
            Debug.Log.WriteDebug(
                Debug.LOGGING_MAIN,
                "ProcessData {0}", 
                Count);
            if (dumpIncoming)
            {
                Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "PROCESS DATA DUMPING");
                return;
            }

            // The stream and the inbound manager are started only once the state is Connected,
            // which OnStartIncoming ensures through NotifyConnectSucceeded.
            if (!incomingStarted && connectionState == ConnectionState.Connected)
            {
                CreateIncomingStream();
            }

            if (incomingStream != null)
            {
                if (incomingStreamCompressionEnabled)
                {
                    int bytesWritten = incomingStreamDecompression.InflateToBufferList(Data, Offset, Count, DecompressionOutputBuffers);

                    if (bytesWritten > 0)
                    {
                        timeKeeper.QueuedBytes(bytesWritten);
                        int currentBuffer = 0;

                        // Copies the inflated output buffer by buffer until the total is used up.
                        // For example, if buffers hold 8192 bytes and 10000 bytes were inflated,
                        // the first write copies 8192 bytes and the second copies 1808 from the
                        // next buffer.
                        while (bytesWritten > 0)
                        {
                            int copyFromBuffer = Math.Min(bytesWritten, DecompressionOutputBuffers[currentBuffer].Length);
                            await incomingStream.WriteAsync(DecompressionOutputBuffers[currentBuffer], 0, copyFromBuffer);
                            bytesWritten -= copyFromBuffer;
                            ++currentBuffer;
                        }
                    }
                }
                else
                {
                    timeKeeper.QueuedBytes(Count);
                    await incomingStream.WriteAsync(Data, Offset, Count);
                }
            }
        }

        /// <summary>
        /// Accepts only ZLIB or NONE and throws AsfProtocolError for anything else. The stored
        /// values take effect the next time CreateIncomingStream runs, where the options become the
        /// decompressor's constructor argument.
        /// </summary>
        public void ProcessMediumControlSetCompression(ASF_PAYLOAD_SET_COMPRESSION Med)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "ProcessMediumControlSetCompression(Alg={0}, Options={1})",
                Med.idAlgorithm, Med.dwOptions);
            if (Med.idAlgorithm != Proxy.Mono.Transport.PrxNetClient.Asf.CompressionType.ZLIB &&
                Med.idAlgorithm != Proxy.Mono.Transport.PrxNetClient.Asf.CompressionType.NONE)
            {
                throw new AsfProtocolError();
            }
            incomingCompressionType = Med.idAlgorithm;
            incomingCompressionOptions = Med.dwOptions;
        }

        /// <summary>
        /// Accepts protocol numbers from 32 to 171 that have bit 1 set. Masking with the low five
        /// bits does not change that bit test. For example, 162 and 34 pass, while 32 or 172 fail.
        /// A failing number throws UnsupportedRecordingFormatError for recorded targets and
        /// UnsupportedScreenModeError for live hosts.
        /// </summary>
        public void ProcessMediumControlFyiActualProtocol(ASF_MED_FYI_ACTUAL_PROTOCOL Med)
        {
            const ushort OLDVNCPROTOCOL_BIT = unchecked((ushort)(1 << 1));
            const uint PORTVERSION_MASK = unchecked((uint)((1 << 5) - 1));
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "ProcessMediumControlFyiActualProtocol(ProtocolNumber={0})",
                Med.protocolNumber);

            if (Med.protocolNumber >= (uint)(1 << 5) && (ushort)((Med.protocolNumber & PORTVERSION_MASK) & OLDVNCPROTOCOL_BIT) != 0 && Med.protocolNumber <= (uint)(171))
            {
                // If here, the protocol uses screen 0 data that we can handle.
                return;
            }
            else if (targetItemType == ItemNameType.SESSION_KEY || targetItemType == ItemNameType.SESSION_PATH)
            {
                // We only support screen 0 data.
                throw new UnsupportedRecordingFormatError();
            }
            else
            {
                // Here if the protocol bits are not what we expect
                throw new UnsupportedScreenModeError();
            }
        }

        public event MediumHandlerOutgoingEventHandler MediumHandlerOutgoingStopped;

        public MediumType OutgoingMediumId => MediumType.KEYBOARD_MOUSE;

        /// <summary>
        /// Holds the version passed to the last OnStartOutgoing call, and stays 0 before that.
        /// </summary>
        public int OutgoingMediumRequestedVersion { get; private set; }

        /// <summary>
        /// Returns the ring buffer that holds compressed keyboard and mouse bytes. It is null
        /// before OnStartOutgoing and after outgoing is stopped.
        /// </summary>
        public Stream GetOutgoingStream()
        {
            return this.outgoingStreamExternal;
        }

        /// <summary>
        /// Detaches the outbound manager, rebuilds the stream pair, and announces the medium start
        /// and zlib level 9 to the host. Only then does it give the outbound manager the new
        /// compressor, so no input is written before compression has been announced.
        /// </summary>
        public void OnStartOutgoing(IAsfDataWriter AsfDataWriter, int protocolVersion)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "OnStartOutgoing(ProtocolVersion={0})",
                protocolVersion);
            OutgoingMediumRequestedVersion = protocolVersion;
            if (this.asfDataWriter == null)
            {
                this.asfDataWriter = AsfDataWriter;
            }
            StopAcceptingDataOnOutgoingStream();
            CreateOutgoingStream();
            asfDataWriter.SendMediumStart(MediumType.KEYBOARD_MOUSE);
            asfDataWriter.SendMediumControlSetCompression(MediumType.KEYBOARD_MOUSE, CompressionType.ZLIB, 9);
            StartAcceptingDataOnOutgoingStream();
        }

        /// <summary>
        /// Runs under the object lock, the same lock InternalStopOutgoing and
        /// RecordingSessionLength use. It cancels pending ring-buffer operations, drops both
        /// streams, tells the host the medium stopped and raises MediumHandlerOutgoingStopped.
        /// </summary>
        public void OnRequestStopOutgoing()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "OnRequestStopOutgoing");
            lock (this)
            {
                if (outgoingStreamExternal != null)
                {
                    outgoingStreamExternal.CancelCurrentOperations();
                }

                outgoingStreamExternal = null;
                outgoingStreamInternal = null;
                if (asfDataWriter != null)
                {
                    asfDataWriter.SendMediumStop(MediumType.KEYBOARD_MOUSE);
                }

                if (MediumHandlerOutgoingStopped != null)
                {
                    MediumHandlerOutgoingStopped(this);
                }
            }
        }

        /// <summary>
        /// Option requests from the peer are not acted on.
        /// </summary>
        public void ProcessApplicationOptionsRequest(ASF_SYS_REQ_APPOPTIONS Options)
        {
        }

        /// <summary>
        /// Decodes each option by id, and ids not listed in the switch are skipped. BitConverter
        /// throws when an option's data is shorter than the value being read. The service-features
        /// value is read at byte offset 4.
        /// </summary>
        public void ProcessApplicationOptions(ASF_FYI_APPOPTIONS Options)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "ProcessApplicationOptions");
            foreach (APPOPTION Option in Options.GetAppOptions())
            {
                NetSessionMgrDef.ApplicationOption CurrentApplicationOption = (NetSessionMgrDef.ApplicationOption)Option.AppOptionId;
                Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "APPOPTION: {0}", CurrentApplicationOption.ToString());

                // We ignore some of these options because only the server cares (to determine protocol support), but not the RC or Host
                switch (CurrentApplicationOption)
                {
                    case NetSessionMgrDef.ApplicationOption.ManagedVisualEffects:
                        uint VisualEffectFlags = BitConverter.ToUInt32(Option.AppOptionData, 0);
                        NotifyManagedVisualEffectsChanged((VisualEffectsFlags)VisualEffectFlags);
                        break;

                    case NetSessionMgrDef.ApplicationOption.ConsoleSuppressedKeyboardMouse:
                        NetSessionMgrDef.InputSuppression SuppressionBits = (NetSessionMgrDef.InputSuppression)BitConverter.ToUInt32(Option.AppOptionData, 0);
                        NotifySuppressHostConsoleInputChanged(SuppressionBits.HasFlag(NetSessionMgrDef.InputSuppression.Enabled) && SuppressionBits.HasFlag(NetSessionMgrDef.InputSuppression.RemoteControlInitiated));
                        break;

                    case NetSessionMgrDef.ApplicationOption.ConsoleBlankState:
                        // Only the first two bytes are examined, and any nonzero value means the
                        // screen is blanked.
                        bool Blank = BitConverter.ToUInt16(Option.AppOptionData, 0) != 0;
                        NotifyBlankHostScreenChanged(Blank);
                        break;

                    case NetSessionMgrDef.ApplicationOption.ServiceFeatures:
                        uint ClientProtocolSupport = BitConverter.ToUInt32(Option.AppOptionData, 0);
                        uint ServiceFeatures = BitConverter.ToUInt32(Option.AppOptionData.ToArray(), 4);
                        NotifyHostServiceFeaturesChanged(ServiceFeatures);
                        break;
                }
            }
        }

        public void ProcessTrialInformation(DateTime TrialExpirationDate, ProductTypeEnum ProductType)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "RemoteControlApplication.ProcessTrialInformation {0} {1}", TrialExpirationDate.ToString(), ProductType.ToString());
            NotifyTrialLicenseInformation(TrialExpirationDate, ProductType);
        }

        /// <summary>
        /// The same object serves as incoming handler, outgoing handler and viewer, so these
        /// accessors simply return this.
        /// </summary>
        public IAsfMediumHandlerIncoming MediumHandlerIncoming
        {
            get { return this; }
        }

        public IAsfMediumHandlerOutgoing MediumHandlerOutgoing
        {
            get { return this; }
        }

        public bool SupportsViewer()
        {
            return true;
        }

        public IAsfApplicationViewer GetViewer()
        {
            return this;
        }

        /// <summary>
        /// TargetItemType and TargetItem are set by the Connect methods and sent to the host in
        /// PeerSinkAttached.
        /// </summary>
        public ItemNameType TargetItemType
        {
            get { return targetItemType; }
        }

        public string TargetItem
        {
            get { return targetItem; }
        }

        /// <summary>
        /// Any inbound processing error ends the whole connection through EndConnection.
        /// </summary>
        private void InboundManagerInboundError(object sender, InboundManager.InboundErrorEventArgs e)
        {
            EndConnection(e.Exception);
        }

        /// <summary>
        /// Turns the host's flag word into dialog options. Only the waiting-for-permission flag
        /// supplies message text, and it also forces AllowDisconnect. For example, a flag word with
        /// only ALLOW_OK gives an empty message with AllowOk true. With WAITINGFORPERMISSION, the
        /// permission text is followed by the disconnect hint.
        /// </summary>
        public void ShowHostMessage(uint Info, UInt16 Count, string PktMessage)
        {
            string Message = "";
            bool AllowOk = false;
            bool AllowDisconnect = false;
            bool WaitForConnection = false;
            bool WaitforPermission = false;

            var msgid = (HostDef.MessageId)Info;

            if (msgid.HasFlag(HostDef.MessageId.MSGBOX_ALLOW_OK))
            {
                AllowOk = true;
            }
            if (msgid.HasFlag(HostDef.MessageId.MSGBOX_ALLOW_DISCONNECT))
            {
                AllowDisconnect = true;
            }
            if (msgid.HasFlag(HostDef.MessageId.MSGBOX_WAIT_FOR_CONNECT))
            {
                WaitForConnection = true;
            }
            if (msgid.HasFlag(HostDef.MessageId.MSGID_WAITINGFORPERMISSION))
            {
                Message = "Waiting for permission to connect...";
                WaitforPermission = true;
                AllowDisconnect = true;
            }

            // The hint is appended whenever disconnect is allowed. With ALLOW_DISCONNECT alone,
            // the message therefore starts with the two line breaks.
            if (AllowDisconnect)
            {
                Message += "\r\n\r\nClick the Disconnect button to terminate the connection, or wait for the connection to complete.";
            }

            NotifyHostMessage(Message, AllowOk, AllowDisconnect, WaitForConnection, WaitforPermission);
        }

        /// <summary>
        /// No action is taken when the peer requests an application.
        /// </summary>
        public void PeerRequestedApplication(string Application)
        {
        }

        /// <summary>
        /// Sends the opening requests in order: connect to the target, request input control unless
        /// in view-only mode, and start the display medium. It then sets the initial play limit and
        /// position and applies the requested visual effects. The target comes from whichever
        /// Connect method was called.
        /// </summary>
        public void PeerSinkAttached(string PeerApplication)
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "PeerSinkAttached(PeerApplication={0})",
                PeerApplication);
            asfDataWriter.SendSysReqConnect(targetItemType, targetItem);
            if (!viewOnlyMode)
            {
                asfDataWriter.SendMediumControlReqGrantControl(MediumType.KEYBOARD_MOUSE, false);
            }
            // The requested version is 32 + 2 + 128 = 162, which lies within the range
            // ProcessMediumControlFyiActualProtocol accepts and has bit 1 set.
            asfDataWriter.SendMediumControlReqStart(MediumType.DISPLAY, (1 << 5) | (1 << 1) | (1 << 7)); //send display protocol version

            // Tell the host how far ahead it should stream playback data to us, and where playback should start
            asfDataWriter.SendSysSetPlayLimit((uint)playbackReadAhead.TotalMilliseconds);
            asfDataWriter.SendSysSetPlayPosition(0);

            // Disable any visual effects the user has requested we disable
            RequestDisableVisualEffects(initialVisualEffects, true);
        }

        /// <summary>
        /// Only logs. Nothing else happens when the local sink attaches.
        /// </summary>
        public void LocalSinkAttached()
        {
            Debug.Log.WriteInfo(
                Debug.LOGGING_MAIN,
                "LocalSinkAttached");
        }

        /// <summary>
        /// Forwards the delta to the time keeper unchanged, then logs it in decimal and hex.
        /// </summary>
        public void ProcessTick(uint DeltaHundreths)
        {
            timeKeeper.ReceivedTick(DeltaHundreths);
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, $"TICK: {DeltaHundreths} (0x{DeltaHundreths:x})");
        }

        /// <summary>
        /// Forwards the absolute time value to the time keeper unchanged.
        /// </summary>
        public void ProcessTime(uint Milliseconds)
        {
            timeKeeper.ReceivedTime(Milliseconds);
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, $"TIME: {Milliseconds} ( 0x{Milliseconds:x})");
        }

        /// <summary>
        /// Lets the time keeper know the host's stream has ended. Resume later restarts from
        /// position 0 if the time keeper has stopped.
        /// </summary>
        public void ProcessEndOfSession()
        {
            timeKeeper.ReceiveEndOfSession();
			Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "End of Sesssion");
        }

        /// <summary>
        /// Stored for RecordingSessionLength and also handed to the time keeper. The stored value
        /// is cleared again when the session disconnects.
        /// </summary>
        public void ProcessSessionLength(uint SessionLength) 
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, $"Session Length: {SessionLength}");
            currentSessionLength = SessionLength;
            timeKeeper.ReceivedSessionLength(SessionLength);
        }

        /// <summary>
        /// Control is held exactly when the reported id equals the session's own id. The Guid
        /// overload below does the same for Guid ids, and both always raise InputControlChanged.
        /// </summary>
        public void ProcessControlId(Int64 ControlId)
        {
            hasInputControl = (ControlId == session.ActiveId);
            NotifyInputControlChanged();
        }

        public void ProcessControlId(Guid ControlId)
        {
            hasInputControl = ControlId == session.ActiveIdGuid;
            NotifyInputControlChanged();
        }

        /// <summary>
        /// Sets Connected before raising the event, so handlers can already use requests such as
        /// RequestBlankHostScreen. OnStartIncoming also relies on this state to avoid raising the
        /// event twice.
        /// </summary>
        protected void NotifyConnectSucceeded()
        {
            this.connectionState = ConnectionState.Connected;
            if (ConnectSucceeded != null)
            {
                ConnectSucceeded(
                    this,
                    new ConnectedEventArgs());
            }
        }

        /// <summary>
        /// Moves to Disconnecting, not Idle. Idle is set only when a disconnect is reported.
        /// </summary>
        protected void NotifyConnectFailed(Exception error, string supportedAuthMethods, Dictionary<string, string> pimSignonInfo)
        {
            connectionState = ConnectionState.Disconnecting;
            if (ConnectFailed != null)
            {
                ConnectFailed(
                    this,
                    new ErrorEventArgs(error, supportedAuthMethods, pimSignonInfo));
            }
        }

        protected void NotifyGeneralFailureError(Exception Error)
        {
            if (GeneralFailureError != null)
            {
                GeneralFailureError(
                    this,
                    new ErrorEventArgs(Error));
            }
        }

        protected void NotifyNonFatalError(Exception Error)
        {
            if (NonFatalError != null)
            {
                NonFatalError(
                    this,
                    new ErrorEventArgs(Error));
            }
        }

        /// <summary>
        /// Returns the state to Idle before notifying, so a handler can start a new connection.
        /// </summary>
        protected void NotifyDisconnected(int HResult)
        {
            this.connectionState = ConnectionState.Idle;
            if (Disconnected != null)
            {
                Disconnected(this, new DisconnectedEventArgs(HResult));
            }
        }

        protected void NotifyConnectionProgress(NetSessionMgrDef.ProgressState Progress)
        {
            if (ConnectionProgress != null)
            {
                ConnectionProgress(
                    this,
                    new ConnectionProgressEventArgs(Progress));
            }
        }

        protected void NotifyPlaybackProgress(double Position)
        {
            if (PlaybackProgress != null)
            {
                PlaybackProgress(
                    this,
                    new PlaybackProgressEventArgs(Position));
            }
        }

        /// <summary>
        /// Passes a default ErrorEventArgs with a null Exception. Subscribers read HasInputControl
        /// for the new ownership.
        /// </summary>
        protected void NotifyInputControlChanged()
        {
            if (InputControlChanged != null)
            {
                InputControlChanged(
                    this,
                    new ErrorEventArgs());
            }

            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "INPUT CONTROL CHANGED: {0}", hasInputControl.ToString());
        }

        protected void NotifyHostMessage(string Message, bool AllowOk, bool AllowDisconnect, bool WaitForConnection, bool WaitForPermission)
        {
            if (HostMessage != null)
            {
                HostMessage(
                    this,
                    new HostMessageEventArgs(Message, AllowOk, AllowDisconnect, WaitForConnection, WaitForPermission));
            }
        }

        private void NotifyPlaybackStateChanged(PlaybackStateEnum NewPlaybackState)
        {
            if (PlaybackStateChanged != null)
            {
                PlaybackStateChanged(this, new PlaybackStateChangeEventArgs(NewPlaybackState));
            }
        }

        private void NotifyTrialLicenseInformation(DateTime TrialExpirationDate, ProductTypeEnum ProductType)
        {
            if (TrialLicenseInformation != null)
            {
                TrialLicenseInformation(this, new TrialLicenseInformationEventArgs(TrialExpirationDate, ProductType));
            }
        }

        private void NotifySeekComplete()
        {
            if (SeekComplete != null)
            {
                SeekComplete(this, null);
            }
        }

        private void NotifyManagedVisualEffectsChanged(VisualEffectsFlags EffectFlags)
        {
            if (ManagedVisualEffectsChanged != null)
            {
                ManagedVisualEffectsChanged(this, new ManagedVisualEffectsChangedEventArgs(EffectFlags));
            }
        }

        private void NotifyBlankHostScreenChanged(bool Blank)
        {
            if (BlankHostScreenChanged != null)
            {
                BlankHostScreenChanged(this, new BlankHostScreenChangedEventArgs(Blank));
            }
        }

        private void NotifyHostServiceFeaturesChanged(uint ServiceFeatures)
        {
            if (HostServiceFeaturesChanged != null)
            {
                HostServiceFeaturesChanged(this, new HostServiceFeaturesChangedEventArgs(ServiceFeatures));
            }
        }

        private void NotifySuppressHostConsoleInputChanged(bool Suppress)
        {
            if (SuppressHostConsoleInputChanged != null)
            {
                SuppressHostConsoleInputChanged(this, new SuppressHostConsoleInputChangedEventArgs(Suppress));
            }
        }

        private void NotifyHostVersionAvailable(HostVersionInfo HostVersion)
        {
            if (HostVersionAvailable != null)
            {
                HostVersionAvailable(this, new HostVersionAvailableEventArgs(HostVersion));
            }
        }

        /// <summary>
        /// Stops incoming without waiting for the inbound manager, and stops the time keeper only
        /// if it is enabled. It then reports the error as a general failure and closes the session
        /// without terminating it.
        /// </summary>
        private void EndConnection(Exception Error)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "EndConnection(Error={0})", Error);
            Debug.Log.WriteException(Error);
            InternalStopIncoming(false);
            if (timeKeeper.Enabled)
            {
                timeKeeper.Stop();
            }
            NotifyGeneralFailureError(Error);
            session.Close(Terminate: false);
        }

        /// <summary>
        /// Clearing the outbound manager's stream stops it from writing until
        /// StartAcceptingDataOnOutgoingStream supplies a new one.
        /// </summary>
        private void StopAcceptingDataOnOutgoingStream()
        {
            outboundManager.Stream = null;
        }

        private void StartAcceptingDataOnOutgoingStream()
        {
            outboundManager.Stream = outgoingStreamInternal;
        }

        /// <summary>
        /// Flushes and drops the old compressor. It creates the 4096-byte ring buffer once and only
        /// flushes it on later calls, so GetOutgoingStream keeps returning the same buffer. A fresh
        /// ZlibStream in Full flush mode then writes compressed output into that buffer.
        /// </summary>
        private void CreateOutgoingStream()
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "CreateOutgoingStream");
            if (outgoingStreamInternal != null)
            {
                outgoingStreamInternal.Flush();
                outgoingStreamInternal = null;
            }
            if (outgoingStreamExternal == null)
            {
                outgoingStreamExternal = new RingBufferStream(4096);
            }
            else
            {
                outgoingStreamExternal.Flush();
            }
            outgoingStreamInternal = new ZlibStream(outgoingStreamExternal, CompressionMode.Compress) { FlushMode = FlushType.Full };
        }

        /// <summary>
        /// Creates a new ring buffer when there is none or the previous run stopped. It recomputes
        /// whether zlib is in use from the last compression message and creates a new decompressor
        /// each time zlib is active. On a first start it hooks the error handler and starts the
        /// inbound manager reading this stream into the display.
        /// </summary>
        private void CreateIncomingStream()
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "CreateIncomingStream");

            if (incomingStream == null || !incomingStarted)
            {
                incomingStream = new RingBufferStreamWithReadTracking();
            }

            incomingStreamCompressionEnabled = incomingCompressionType == Proxy.Mono.Transport.PrxNetClient.Asf.CompressionType.ZLIB;
            if (incomingStreamCompressionEnabled)
            {
                incomingStreamDecompression = new DataStreamDecompression((int)incomingCompressionOptions);
            }

            if (!incomingStarted)
            {
                incomingStream.ResetCancel();
                // Subscribed here and removed in InternalStopIncoming, so each start and stop pair
                // leaves no extra subscription.
                this.inboundManager.InboundError += this.InboundManagerInboundError;
                inboundManager.Start(incomingStream, display);
                incomingStarted = true;
            }
        }

        /// <summary>
        /// Sets dumpIncoming so ProcessData drops data. If a run is active, it cancels stream
        /// operations and time keeper waits, which wakes a reader blocked on them. It waits for the
        /// inbound manager only when asked, unhooks the error handler and marks the run stopped.
        /// </summary>
        public void InternalStopIncoming(bool WaitForInboundManager = true)
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "StopIncoming(WaitForInboundManager={0})", WaitForInboundManager);
            dumpIncoming = true;
            inboundManager.RequestStop();
            if (incomingStarted)
            {
                Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "RemoteControlApplication.StopIncoming - Waiting for inbound manager to stop");
                incomingStream.CancelCurrentOperations();
                timeKeeper.CancelWait();
                if (WaitForInboundManager)
                {
                    inboundManager.WaitForStop();
                }
                this.inboundManager.InboundError -= this.InboundManagerInboundError;
                Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "RemoteControlApplication.StopIncoming - Inbound manager stopped");
                incomingStarted = false;
            }            
             if (MediumHandlerIncomingStopped != null)
            {
                MediumHandlerIncomingStopped(this);
            }            
        }

        /// <summary>
        /// The same teardown as OnRequestStopOutgoing, but it sends no medium stop and raises no
        /// event. Close uses it just before closing the session.
        /// </summary>
        private void InternalStopOutgoing()
        {
            Debug.Log.WriteInfo(Debug.LOGGING_MAIN, "InternalStopOutgoing");
            lock (this)
            {
                if (outgoingStreamExternal != null)
                {
                    outgoingStreamExternal.CancelCurrentOperations();
                }
                outgoingStreamExternal = null;
                outgoingStreamInternal = null;
            }
        }

        /// <summary>
        /// Set by ProcessControlId, and cleared when a live host connection starts.
        /// </summary>
        private bool hasInputControl;
        /// <summary>
        /// While true, ProcessData drops everything. It is set by InternalStopIncoming and cleared
        /// by OnStartIncoming.
        /// </summary>
        private bool dumpIncoming;
        private bool viewOnlyMode;
        /// <summary>
        /// True when the last compression message chose ZLIB. It is recomputed each time
        /// CreateIncomingStream runs.
        /// </summary>
        private bool incomingStreamCompressionEnabled;
        private RingBufferStreamWithReadTracking incomingStream;
        /// <summary>
        /// True from the moment CreateIncomingStream starts the inbound manager until
        /// InternalStopIncoming stops it.
        /// </summary>
        private bool incomingStarted;
        private ClientSession session;
        private string targetItem;
        private ItemNameType targetItemType;
        private CompressionType incomingCompressionType;
        private uint incomingCompressionOptions;
        private IAsfDataWriter asfDataWriter;
        /// <summary>
        /// In seconds. Holds the target of the last Seek call.
        /// </summary>
        private double pendingSeekPosition;
        /// <summary>
        /// How far ahead of the playback position the host may stream, 2000 ms by default. A new
        /// limit is sent after each half of this interval.
        /// </summary>
        private TimeSpan playbackReadAhead;
        /// <summary>
        /// Position at which the last play limit was computed. OnTimeKeeperPositionChanged compares
        /// against it to decide when to extend the limit.
        /// </summary>
        private TimeSpan lastPlaybackLimitSendPosition;
        /// <summary>
        /// Ring buffer holding compressed outgoing bytes. It is returned by GetOutgoingStream.
        /// </summary>
        private RingBufferStream outgoingStreamExternal;
        /// <summary>
        /// ZlibStream that compresses into the ring buffer, and the stream the outbound manager
        /// writes to.
        /// </summary>
        private Stream outgoingStreamInternal;
        private VisualEffectsFlags initialVisualEffects;
        private ConnectionState connectionState;
        private InboundManager inboundManager;
        private OutboundManager outboundManager;
        private PrxGraphicsDisplay display;
        private DataStreamDecompression incomingStreamDecompression;
        private PlaybackTimeKeeper timeKeeper;
        /// <summary>
        /// In seconds. Recorded on every time keeper position change, including during a seek, and
        /// reported after the seek completes.
        /// </summary>
        private double lastRecievedTimekeeperPosition;
        private uint currentSessionLength;

        /// <summary>
        /// Both arguments are optional. The cryptography object goes to the session and the process
        /// id goes to the ClientSession constructor. The time keeper and session handlers are wired
        /// once here. AttachTimeKeeperHandlers later removes the time keeper handlers before adding
        /// them back, so none are doubled.
        /// </summary>
        public RemoteControlApplication(ICryptoV6 Cryptography = null, Guid? appSpecificProcessId = null)
        {
            session = null;
            incomingStreamCompressionEnabled = false;
            targetItem = "";
            targetItemType = ItemNameType.SIGNON_KEY;
            asfDataWriter = null;
            display = null;
            currentSessionLength = 0;
            incomingCompressionType = Proxy.Mono.Transport.PrxNetClient.Asf.CompressionType.NONE;
            incomingCompressionOptions = 0;
            outboundManager = new OutboundManager();
            timeKeeper = new PlaybackTimeKeeper();
            timeKeeper.PositionChanged += new EventHandler<PlaybackTimeKeeperPositionChangedEventArgs>(OnTimeKeeperPositionChanged);
            timeKeeper.StateChanged += new EventHandler<PlaybackTimeKeeperStateChangeEventArgs>(OnTimeKeeperStateChanged);
            timeKeeper.SeekComplete += new EventHandler(OnTimeKeeperSeekComplete);
            // The inbound manager shares the same outbound manager and time keeper, so it renders
            // using the pacing this class controls.
            inboundManager = new InboundManager(outboundManager, timeKeeper);
            connectionState = ConnectionState.Idle;
            // With this value, the first play limit sent is 2000 ms, and
            // OnTimeKeeperPositionChanged extends it after every 1000 ms of progress.
            playbackReadAhead = TimeSpan.FromMilliseconds(2000.0);
            lastPlaybackLimitSendPosition = TimeSpan.Zero;
            incomingStreamDecompression = null;
            initialVisualEffects = VisualEffectsFlags.None;
            viewOnlyMode = false;
            PlaybackPosition = 0;
            // Prep the session
            session = new ClientSession(appSpecificProcessId);
            session.ConnectFailed += new EventHandler<Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs>(OnClientSessionConnectFailed);
            session.ConnectSucceeded += new EventHandler<Proxy.Mono.Transport.PrxNetClient.ConnectedEventArgs>(OnClientSessionConnectSucceeded);
            session.Disconnected += new EventHandler<Proxy.Mono.Transport.PrxNetClient.DisconnectedEventArgs>(OnClientSessionDisconnected);
            session.ConnectionProgress += new EventHandler<Proxy.Mono.Transport.PrxNetClient.ConnectionProgressEventArgs>(OnClientSessionConnectionProgress);
            session.GeneralFailureError += new EventHandler<Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs>(OnClientSessionGeneralFailureError);
            session.FyiNonFatalError += new EventHandler<Proxy.Mono.Transport.PrxNetClient.ErrorEventArgs>(OnClientSessionFyiNonFatalError);
            session.FyiVersionDetail += new EventHandler<WireProtocolysFyiVersionDetailEventArgs>(OnClientSessionFyiVersionDetail);
            session.PeerInfoAvailable += OnClientSessionPeerInfoAvailable;
            // Registers this object as the session's application, which routes incoming medium,
            // application option and peer callbacks to the methods above.
            session.SetApplication(this);
            session.SetCryptography(Cryptography);
            // Default interoperability id list. OverriddenInteroperabilityIds replaces it with a
            // copy of the caller's array.
            session.InteroperabilityIds = new ushort[] { 99 };
        }
    }
}
