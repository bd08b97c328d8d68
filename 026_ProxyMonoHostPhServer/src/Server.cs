/*
 * Hosts incoming remote client applications for the whole process through a single lazily created
 * Server object. Init loads settings and status once and picks the status reporter. Start
 * registers license-gated application names with ServerMgr and subscribes to settings, status,
 * network and message-listener events, and Stop undoes that work. Each new connection passes
 * through NetClient_NewApplication, which either rejects it as busy by settings context or builds
 * an IHostApplication from a registered factory and tracks it in applications_ until
 * HandleApplicationDisconnected, TerminateConnection or Stop removes it. thisLock_ guards the
 * shared maps and flags, and Init must run before Start because Start and later calls use the
 * reporter that Init assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Mono.Utility;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Utility.PrxPlatformInfo;
using PrxConf = Proxy.Mono.Utility.PrxConfig.Global;
using PrxPlatformGlobal = Proxy.Mono.Utility.PrxPlatformInfo.Global;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Transport.PrxNetClient;
using Asf = Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Utility.PrxConfig;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Transport.MsgServer;
using System.Net.NetworkInformation;
using Proxy.Mono.Common.PrxClipboard;
using System.Threading;
using Proxy.Mono.Transport.Security;
using System.Threading.Tasks;

namespace Proxy.Mono.Host.PhServer
{
    public class Server
    {
        /// <summary>
        /// Category mask passed with this class's log writes so its messages can be filtered as one
        /// group.
        /// </summary>
        private const ulong LogMask = 0x100000ul;

        /// <summary>
        /// Capability letter queried from License in Start. The bit constants below are tested
        /// against the mask it returns, and each bit enables one family of server and
        /// reverse-client application names.
        /// </summary>
        private const char RemoteControlCapability = 'C';
        private const uint RemoteControlBits = 0x4u;
        private const uint MobileControlBits = 0x2000u;
        private const uint TakeMeBits = 0x80000u;

        /// <summary>
        /// Codes sent to clients through SendError. The first goes to every tracked application
        /// when Stop runs, the second to the terminated connection on SystemSuspend, and the third
        /// to a rejected new connection.
        /// </summary>
        private const int HostApplicationNotReadyError = unchecked((int)0x8A0D0304);
        private const int ServerSuspendedError = unchecked((int)0xC004C04C);
        private const int BusyError = unchecked((int)0xC004C012);

        /// <summary>
        /// Flag words handed to the status reporter. Refresh is used on network changes and the
        /// AlwaysReportContactInfo setting, Suspend on SystemSuspend, and Resync on explicit resend
        /// or interrupt requests.
        /// </summary>
        private const uint StatusReportRefreshFlags = 0x08u;
        private const uint StatusReportSuspendFlags = 0x10u;
        private const uint StatusReportResyncFlags = 0x28u;

        /// <summary>
        /// Assigned to the listener's ProtocolVersionForV2Headers in Start, before either Listen
        /// call.
        /// </summary>
        private const int MaxProtocolVersionForV2Headers = 5;

        /// <summary>
        /// Application names used as ServerMgr registrations and as factory keys. The three
        /// reverse-client spawnee names are the only ones the busy check, disconnect handling,
        /// termination and screen-capture lookups act on. The two heartbeat names are only given to
        /// the message-server listener.
        /// </summary>
        private static class Applications
        {
            public const string RC2Server = "sRC2";
            public const string RC2ReverseClientSpawnee = "rev-cRC2";
            public const string MP4Server = "sMP4";
            public const string MP4ReverseClientSpawnee = "rev-cMP4";
            public const string TMServer = "sTM";
            public const string TMReverseClientSpawnee = "rev-cTM";
            public const string Heartbeat = "sHD";
            public const string ReverseClientHeartbeat = "rev-cHA";
        }

        /// <summary>
        /// Built on first access to Instance. ResetInstance sets it back to null so the next access
        /// constructs a new Server.
        /// </summary>
        private static Server instance = null;

        private HostServerPlatform ServerPlatform_;
        private HostServerMode ServerMode_;

        /// <summary>
        /// Written only by RegisterCryptoProvider. It is static, so it keeps its value when
        /// ResetInstance replaces the instance.
        /// </summary>
        public static ICryptoV6Factory cryptofactory_;

        /// <summary>
        /// Static, so factory registrations survive ResetInstance. It is keyed by the application
        /// name carried on the incoming connection and read by CreateHostAppFromClientApp.
        /// </summary>
        private static Dictionary<string, HostApplicationFactory> HostApplicationFactories_ = new Dictionary<string, HostApplicationFactory>();

        /// <summary>
        /// Raised once at the end of each effective Stop call, after all cleanup has finished and
        /// the lock is released.
        /// </summary>
        public event EventHandler<EventArgs> ExitInstance;
        public event EventHandler<StopHostEventArgs> StopHostInstance;
        public sealed class StopHostEventArgs : EventArgs
        {
            /// <summary>
            /// Context string supplied by whoever calls NotifyStopHostInstance and passed to
            /// subscribers unchanged.
            /// </summary>
            public string Context;

            public StopHostEventArgs(string context)
            {
                Context = context;
            }
        }

        /// <summary>
        /// Maps a connection reference string to the handle a caller is waiting on. Register,
        /// Unregister and SignalReverseConnection touch it only while holding thisLock_.
        /// </summary>
        private Dictionary<string, EventWaitHandle> m_waiting;

        /// <summary>
        /// settingsAndStatusInitialized_ lets InitSettingsForMobileHost and Init share one round of
        /// setup. running_ guards Start and Stop against repeats, and suspend_ makes a second
        /// SystemSuspend return early.
        /// </summary>
        private bool settingsAndStatusInitialized_;
        private bool HODMode_;
        private bool hasClipboardServices_;
        private bool running_;
        private bool stopping_;
        private bool suspend_;

        private Settings settings;
        private Status status;

        /// <summary>
        /// Both objects are created with the Server. The first is passed to settings.Init and
        /// status.Init, and the second to HostRpcServer.Init.
        /// </summary>
        private DbDirectory dbdirectory = new DbDirectory();
        private RpcDirectory rpcdirectory = new RpcDirectory();

        /// <summary>
        /// Every SimpleLock in this class takes this field by ref. It guards applications_,
        /// m_waiting, acceptingAppContext_ and the running and suspend flags.
        /// </summary>
        private PrxCriticalSection thisLock_ = new PrxCriticalSection();

        /// <summary>
        /// Created in Start only when the TCP protocol descriptor exists and is enabled, and
        /// cleared to null again in Stop.
        /// </summary>
        private HostMessageServerListener listener;
        private int port_ = -1;

        /// <summary>
        /// Builds the host-side application for an accepted client connection. A null result makes
        /// NetClient_NewApplication throw, so that connection is never tracked.
        /// </summary>
        public delegate IHostApplication HostApplicationFactory(ClientApplication newClientApp);

        // The key is the Guid unique id for each of the instances
        private Dictionary<Guid, IHostApplication> applications_ = new Dictionary<Guid, IHostApplication>();
        /// <summary>
        /// Settings context of a reverse-client connection that is between its busy check and its
        /// finally block in NetClient_NewApplication. An empty string means no connection is being
        /// accepted at that moment.
        /// </summary>
        private string acceptingAppContext_ = "";
        /// <summary>
        /// Assigned in Init and null before it. Start, Stop, SystemSuspend, the network handlers
        /// and most other members dereference it, so they need Init to have run first.
        /// </summary>
        private IStatusReport statrpt;
        private InstanceLogger instanceLogger;

        /// <summary>
        /// Only Instance calls this constructor. It grabs the Settings and Status singletons but
        /// leaves them uninitialized, because Init or InitSettingsForMobileHost performs that step.
        /// </summary>
        private Server()
        {
            settings = Settings.Instance;
            status = Status.Instance;
            m_waiting = new Dictionary<string, EventWaitHandle>();
        }

        /// <summary>
        /// Subscribed to status.StatusChanged in Start. It ignores the ID and just tells the
        /// message-server manager that status changed.
        /// </summary>
        private void OnStatusChanged(int ID)
        {
            HostMessageServerManager.Instance.onStatusChanged();
        }

        /// <summary>
        /// Creates the Server the first time it is read and returns that same object until
        /// ResetInstance clears it.
        /// </summary>
        public static Server Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Server();
                }
                return instance;
            }
        }

        /// <summary>
        /// Only drops the static reference. The old object is not stopped, and its subscriptions on
        /// ServerMgr, NetworkChange, settings and status stay as they were.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Reading this creates the singleton if needed, and it returns null until Init has
        /// assigned the reporter.
        /// </summary>
        public static IStatusReport StatusReport
        {
            get { return Server.Instance.statrpt; }
        }

        /// <summary>
        /// Called at the end of Stop so subscribers learn the server has shut down.
        /// </summary>
        public void NotifyExitInstance()
        {
            if (ExitInstance != null)
            {
                ExitInstance.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps the context in StopHostEventArgs and raises StopHostInstance. Nothing inside this
        /// class calls it.
        /// </summary>
        public void NotifyStopHostInstance(string Context)
        {
            StopHostInstance?.Invoke(this, new StopHostEventArgs(Context));
        }

        /// <summary>
        /// Method to initialize settings when we know we will be a Mobile Host since
        /// we do not know that when Init is called
        /// </summary>
        public void InitSettingsForMobileHost()
        {
            // Prevent re-entry by starting and remain in critical section while
            // initializing.  Like nearly all other lock blocks in this class, we assume we
            // do not re-enter this lock and we assume none of the code inside
            // the lock will block for a length of time.
            using (new SimpleLock(ref thisLock_, true))
            {
                // Repeat calls return here. A later Init sees the same flag and skips these steps.
                if (settingsAndStatusInitialized_)
                {
                    return;
                }
                // If this throws, the flag stays false and the using block releases the lock, so
                // the next call retries the whole sequence from the start.
                settings.Init(dbdirectory); // May throw an exception
                status.Init(dbdirectory);
                // Runs the same steps in the same order as Init: platform first, then mode, which
                // also sets the transience and user on status.
                InitializePlatform(HostModuleState.Instance.ServerPlatform);
                InitializeMode(HostModuleState.Instance.ServerMode);
                settingsAndStatusInitialized_ = true;
            }
        }


        /// <summary>
        /// One-time setup that must come before Start. It returns while running, reuses any earlier
        /// mobile setup, picks StatRptMobile or StatRpt from forMobileHost, and initializes RPC
        /// and, when given, clipboard services. It can run again after Stop, which reassigns the
        /// reporter and calls HostRpcServer.Init again.
        /// </summary>
        public void Init(ClipboardServices hostimplClipboardServices, bool forMobileHost = false)
        {
            // Prevent re-entry by starting and remain in critical section while
            // initializing.  Like nearly all other lock blocks in this class, we assume we
            // do not re-enter this lock and we assume none of the code inside
            // the lock will block for a length of time.
            using (new SimpleLock(ref thisLock_, true))
            {
                // running_ is only true between Start and Stop, so Init is refused while the
                // server is live.
                if (running_)
                {
                    Log.WriteError(LogMask, "Init already running!");
                    return;
                }

                // When InitSettingsForMobileHost was called and we already performed these initializations just skip this step
                if (!settingsAndStatusInitialized_)
                {
                    settings.Init(dbdirectory); // May throw an exception
                    status.Init(dbdirectory);
                    InitializePlatform(HostModuleState.Instance.ServerPlatform);
                    InitializeMode(HostModuleState.Instance.ServerMode);
                    settingsAndStatusInitialized_ = true;
                }

                // Must be set before Start, because Start calls statrpt.StatusReportStartup and
                // the event handlers it wires up use statrpt.
                this.statrpt = forMobileHost ? (IStatusReport)StatRptMobile.Instance : (IStatusReport)StatRpt.Instance;
                HostRpcServer.Init(rpcdirectory);

                // hasClipboardServices_ is never cleared once set, so every later Start and Stop
                // also starts and stops ClipboardServer.
                if (hostimplClipboardServices != null)
                {
                    hasClipboardServices_ = true;
                    ClipboardServer.Instance.Init(hostimplClipboardServices);
                }
            }
        }

        /// <summary>
        /// Stores the platform and then passes the ServerPlatform property, which now equals the
        /// argument, on to settings.
        /// </summary>
        private void InitializePlatform(HostServerPlatform platform)
        {
            ServerPlatform_ = platform;
            settings.InitializePlatform(ServerPlatform);
        }

        /// <summary>
        /// Sets status transience and user by mode. Agentless, virtual and mobile modes become
        /// transient with a recording GUID and the current username. VDI gets a transient GUID but
        /// leaves User untouched. Every other mode is persistent, and a system-account user is
        /// shown as "Not-Logged-In". settings.InitializeMode runs only after status is updated.
        /// </summary>
        private void InitializeMode(HostServerMode mode)
        {
            ServerMode_ = mode;
            if (ServerMode == HostServerMode.HSM_AGENTLESS)
            {
                status.Transience = HostTransience.IA_TRANSIENT;
                status.InitTransientHostRecordingGUID();
                status.User = PrxPlatformGlobal.Handler.CurrentUsername;
            }
            else if (ServerMode == HostServerMode.HSM_VIRTUAL)
            {
                status.Transience = HostTransience.IA_TRANSIENT_VIRT;
                status.InitTransientHostRecordingGUID();
                status.User = PrxPlatformGlobal.Handler.CurrentUsername;
            }
            else if (ServerMode == HostServerMode.HSM_VDI)
            {
                status.Transience = HostTransience.IA_TRANSIENT_VDI;
                status.InitTransientHostRecordingGUID();
            }
            else if (ServerMode == HostServerMode.HSM_MOBILE)
            {
                status.Transience = HostTransience.IA_TRANSIENT_MOBILE;
                status.InitTransientHostRecordingGUID();
                status.User = PrxPlatformGlobal.Handler.CurrentUsername;
            }
            else
            {
                status.Transience = HostTransience.IA_PERSISTENT;

                // For example, when the current username equals the platform's system user name,
                // status.User becomes "Not-Logged-In" instead of that account name.
                string user = PrxPlatformGlobal.Handler.CurrentUsername;
                if (user == PrxPlatformGlobal.Handler.SystemUserName)
                    user = "Not-Logged-In";
                status.User = user;
            }

            settings.InitializeMode(ServerMode);
        }

        /// <summary>
        /// These private setters have empty bodies, so assigning through them changes nothing. The
        /// values come only from the backing fields.
        /// </summary>
        public DbDirectory DbDirectory
        {
            get { return dbdirectory; }
            private set { }
        }
        public RpcDirectory RpcDirectory
        {
            get { return rpcdirectory; }
            private set { }
        }
        public HostServerPlatform ServerPlatform
        {
            get { return this.ServerPlatform_; }
            private set { }
        }
        public HostServerMode ServerMode
        {
            get { return this.ServerMode_; }
            private set { }
        }

        /// <summary>
        /// Brings the server online under the lock and returns early if it is already running. It
        /// relies on Init having set statrpt and status.User. ClipboardServer starts only after the
        /// lock is released.
        /// </summary>
        public void Start()
        {
            using (new SimpleLock(ref thisLock_, true))
            {
                if (running_)
                {
                    Log.WriteError(LogMask, "Start already running!");
                    return;
                }

                Log.WriteInfo(LogMask, "Start Mode={0}", ServerMode);

                var sysinfo = PrxPlatformGlobal.Handler;

                // The macros take USER from status.User, which InitializeMode has set, so Init
                // must have run before this call.
                InitializeMacroSubstitutionMappings(
                    ServerMgr.Instance.NetworkName, sysinfo, Settings.Instance, PhSettings.Status.Instance);

                // Both handlers are removed again in Stop.
                ServerMgr.Instance.Error += NetClient_Error;
                ServerMgr.Instance.ReverseConnectionError += NetClient_ReverseConnectionError;

                // For example, a returned mask of 0x2004 has the remote-control and mobile-control
                // bits set, so the RC2 and MP4 pairs are registered but the TM pair is not. A mask
                // with none of the three bits registers nothing, and NetClient_NewApplication is
                // never called back.
                uint licenseCapabilites = License.Instance.CheckCapability(RemoteControlCapability);

                if (((licenseCapabilites & RemoteControlBits) != 0))
                {
                    ServerMgr.Instance.AddApplication(Applications.RC2Server);
                    ServerMgr.Instance.AddApplication(Applications.RC2ReverseClientSpawnee);
                    ServerMgr.Instance.WatchForNewApplications(Applications.RC2Server, NetClient_NewApplication);
                    ServerMgr.Instance.WatchForNewApplications(Applications.RC2ReverseClientSpawnee, NetClient_NewApplication);
                }

                if ((licenseCapabilites & MobileControlBits) != 0)
                {
                    ServerMgr.Instance.AddApplication(Applications.MP4Server);
                    ServerMgr.Instance.AddApplication(Applications.MP4ReverseClientSpawnee);
                    ServerMgr.Instance.WatchForNewApplications(Applications.MP4Server, NetClient_NewApplication);
                    ServerMgr.Instance.WatchForNewApplications(Applications.MP4ReverseClientSpawnee, NetClient_NewApplication);
                }

                if ((licenseCapabilites & TakeMeBits) != 0)
                {
                    ServerMgr.Instance.AddApplication(Applications.TMServer);
                    ServerMgr.Instance.AddApplication(Applications.TMReverseClientSpawnee);
                    ServerMgr.Instance.WatchForNewApplications(Applications.TMServer, NetClient_NewApplication);
                    ServerMgr.Instance.WatchForNewApplications(Applications.TMReverseClientSpawnee, NetClient_NewApplication);
                }

                settings.SettingsChangedOccasionally += OnSettingsChanged;
                status.StatusChanged += OnStatusChanged;

                // The listener is created only when TCP is enabled, and both heartbeat names
                // listen on that descriptor's port. Any exception is logged and swallowed, so
                // Start carries on without it, and listener may stay assigned for Stop to shut
                // down.
                ProtocolDescriptor descriptor = settings.Protocols.ByName("TCP");
                if (descriptor != null && descriptor.IsEnabled)
                {
                    try
                    {
                        listener = new HostMessageServerListener();
                        listener.AcceptConnection += OnMsgServerListenerAcceptConnection;
                        listener.Error += OnMsgServerListenerError;
                        listener.ProtocolVersionForV2Headers = MaxProtocolVersionForV2Headers;
                        listener.Listen(TransportProtocols.WebSocket, descriptor.Port, Applications.Heartbeat);
                        listener.Listen(TransportProtocols.WebSocket, descriptor.Port, Applications.ReverseClientHeartbeat);
                    }
                    catch (Exception ex)
                    {
                        Debug.Log.WriteException(ex);
                    }
                }

                // Runs after the listener setup, while the lock is still held, and before the
                // network subscriptions below.
                statrpt.StatusReportStartup();

                // Stop removes these with newly created delegates. Delegate equality compares
                // target and method, so that removal detaches these same handlers.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkAddressChanged);

                // Reached only if every earlier step returned normally. Stop does nothing while
                // this flag is false.
                running_ = true;
            }

            // Runs after the lock is released, so ClipboardServer.Start does not run while
            // thisLock_ is held.
            if (hasClipboardServices_)
            {
                ClipboardServer.Instance.Start();
            }
        }

        /// <summary>
        /// Clears running_ first under its own lock so a concurrent Stop returns early. It then
        /// reports shutdown and stops the clipboard without the lock, does all detaching and
        /// application cleanup under the lock, and raises ExitInstance last with the lock released.
        /// </summary>
        public void Stop()
        {
            using (new SimpleLock(ref thisLock_, true))
            {
                if (running_ == false)
                {
                    return;
                }
                running_ = false;
            }

            // The shutdown report goes out before any application is told it is not ready or
            // stopped.
            statrpt.StatusReportShutdown();

            if (hasClipboardServices_)
            {
                ClipboardServer.Instance.Stop();
            }

            using (new SimpleLock(ref thisLock_, true))
            {
                NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(NetworkAddressChanged);

                // Detaching HandleApplicationDisconnected before calling Stop keeps that handler
                // from running for these applications, so it cannot remove entries from
                // applications_ while this loop is enumerating it.
                foreach (KeyValuePair<Guid, IHostApplication> kvp in applications_)
                {
                    kvp.Value.ApplicationDisconnected -= HandleApplicationDisconnected;
                    // Each application gets the not-ready error before it is stopped, and the map
                    // is cleared only after all of them are handled.
                    kvp.Value.SendError(HostApplicationNotReadyError);
                    kvp.Value.Stop();
                }
                applications_.Clear();

                if (listener != null)
                {
                    listener.Stop();
                    listener.AcceptConnection -= OnMsgServerListenerAcceptConnection;
                    listener.Error -= OnMsgServerListenerError;
                    listener = null;
                }

                if (settings != null)
                {
                    settings.SettingsChangedOccasionally -= OnSettingsChanged;
                }

                if (status != null)
                {
                    status.StatusChanged -= OnStatusChanged;
                }

                ServerMgr.Instance.Error -= NetClient_Error;
                ServerMgr.Instance.ReverseConnectionError -= NetClient_ReverseConnectionError;

                running_ = false;
            }
            // Raised after the lock is released so subscribers can call back into Server without
            // waiting on thisLock_.
            NotifyExitInstance();
        }

        /// <summary>
        /// Static, so it can be called with any NetworkName and values without needing an instance.
        /// VER and INTVER get the same version text, and USER and USERNAME both get status.User.
        /// </summary>
        public static void InitializeMacroSubstitutionMappings(NetworkName nn, IPrxPlatformInfoHandler platformInfo,
            Settings settings, Status status)
        {
            nn.SetMacroSubstitution("VER", PrxConf.Version.ToString(3));
            nn.SetMacroSubstitution("INTVER", PrxConf.Version.ToString(3));
            nn.SetMacroSubstitution("NAME", platformInfo.MachineName);
            nn.SetMacroSubstitution("PLATFORM", platformInfo.PlatformName);
            nn.SetMacroSubstitution("USER", status.User); // Allow NetName to contain the current username
            nn.SetMacroSubstitution("USERNAME", status.User); // " " username
            nn.SetMacroSubstitution("SESSION", platformInfo.SessionId.ToString()); // " " the user sessionid
            nn.SetMacroSubstitution("PIN", settings.HostPIN);
        }

        /// <summary>
        /// Both network events just request a refresh from the reporter, and the event arguments
        /// are not read.
        /// </summary>
        public void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            statrpt.UpdateStatusReportAtInterrupt(StatusReportRefreshFlags);
        }

        public void NetworkAddressChanged(object sender, EventArgs e)
        {
            statrpt.UpdateStatusReportAtInterrupt(StatusReportRefreshFlags);
        }

        /// <summary>
        /// suspend_ makes a repeated suspend a no-op until SystemResume clears it. State is set to
        /// BLANK after the first RC2 or MP4 client in any context is ended.
        /// </summary>
        public void SystemSuspend()
        {
            // The flag is tested and set under the lock, so only the first of several concurrent
            // suspends carries on.
            using (new SimpleLock(ref thisLock_, true))
            {
                if (suspend_ == true)
                {
                    return;
                }
                suspend_ = true;
            }

            // TerminateConnection itself sets State to ATTENDED when it ends a client, so BLANK
            // has to be assigned after it to win. BLANK is set even when no client was found.
            TerminateConnection(ServerSuspendedError, "");
            status.State = HostState.BLANK;

            statrpt.UpdateStatusReportInternal(StatusReportSuspendFlags);
        }

        /// <summary>
        /// Does not check suspend_, so calling it without a prior suspend still sets State to
        /// ATTENDED and pushes a configuration report. The shutdown wait is aborted before anything
        /// else.
        /// </summary>
        public void SystemResume()
        {
            statrpt.AbortShutdownWait();

            using (new SimpleLock(ref thisLock_, true))
            {
                suspend_ = false;
            }

            status.State = HostState.ATTENDED;

            statrpt.UpdateStatusReportConfiguration();
        }

        /// <summary>
        /// Same request as ResendHostStatusToGateways but without the log line.
        /// </summary>
        public void UpdateStatusReportAtInterrupt()
        {
            statrpt.UpdateStatusReportAtInterrupt(StatusReportResyncFlags);
        }

        private void OnMsgServerListenerError(Exception exception)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Handles a message server accepted by the listener. It sends an initial admin-connection
        /// report, hooks the connect and disconnect events, registers the server with the manager,
        /// and then wakes any waiter for its reference. The disconnect handler detaches these hooks
        /// again.
        /// </summary>
        private void OnMsgServerListenerAcceptConnection(MessageServer server)
        {
            Log.WriteDebug("OnMsgServerListenerAcceptConnection server({0})", server.GetHashCode());

            HostMessageServer hostserver = (HostMessageServer)server;
            statrpt.StatusReportProcessOpenAdminConnection(hostserver, false, 0, true, STATRPT_CTX.STATRPT_CTX_INIT);

            hostserver.ConnectSucceeded += HandleMsgServerConnected;
            hostserver.Disconnected += HandleMsgServerDisconnected;

            HostMessageServerManager.Instance.RegisterMessageServer(hostserver);

            // Only connections that carry a reference signal a waiter. SignalReverseConnection
            // ignores references that no one has registered.
            if (server.CurrentConnection.Reference != null)
            {
                SignalReverseConnection(server.CurrentConnection.Reference);
            }
        }

        /// <summary>
        /// sender is cast directly to HostMessageServer, so any other sender type raises
        /// InvalidCastException.
        /// </summary>
        private void HandleMsgServerConnected(object sender, ConnectedEventArgs e)
        {
            HostMessageServer server = (HostMessageServer)sender;
            Log.WriteDebug("HandleMsgServerConnected server(0x{0:x8})", server.GetHashCode());

            statrpt.ProcessNewMessageServerConnection(server);
        }

        /// <summary>
        /// Detaches both handlers before unregistering, so this server object stops calling into
        /// Server once it has disconnected.
        /// </summary>
        private void HandleMsgServerDisconnected(object sender, DisconnectedEventArgs e)
        {
            HostMessageServer server = (HostMessageServer)sender;
            Log.WriteDebug("HandleMsgServerDisconnected server(0x{0:x8})", server.GetHashCode());

            server.ConnectSucceeded -= HandleMsgServerConnected;
            server.Disconnected -= HandleMsgServerDisconnected;

            HostMessageServerManager.Instance.UnregisterMessageServer(server);
        }


        private void NetClient_Error(Exception exception)
        {
            Debug.Log.WriteException(exception);
        }

        /// <summary>
        /// Hands the connection id and exception to the reporter so it can record the failed
        /// connection.
        /// </summary>
        private void NetClient_ReverseConnectionError(string id, Exception e)
        {
            statrpt.ProcessMessageServerConnectionError(id, e);
        }


        // This method handles new inbound connections not new user behind host
        // This is for RC2 and MP4.  
        private void NetClient_NewApplication(string id, ClientApplication newClientApp)
        {
            // Decides whether to accept a new connection. Reverse-client spawnees go through a
            // context and busy check, and rejected ones get BusyError. Accepted ones update
            // status, get a host app from the registered factory, are tracked and wired to events,
            // and are started.
            Log.WriteInfo(LogMask, "NetClient_NewApplication: Accepting new application: {0}.", newClientApp.CurrentConnection.Application);

            // Records whether this call claimed acceptingAppContext_, so the finally block only
            // clears a claim this call made itself.
            bool allocatingAcceptingAppContext = false;
            bool busy = false;
            License.Instance.CheckCapability(RemoteControlCapability);

            // Computed outside the lock because it reads the gateway settings. It is compared
            // against the claimed context below.
            string newContext = ContextOfReference(newClientApp.CurrentConnection.Reference);

            // Only reverse-client spawnees are checked. Connections under the server names skip
            // straight to acceptance.
            if (newClientApp.CurrentConnection.Application == Applications.RC2ReverseClientSpawnee ||
                newClientApp.CurrentConnection.Application == Applications.MP4ReverseClientSpawnee ||
                newClientApp.CurrentConnection.Application == Applications.TMReverseClientSpawnee)
            {
                using (new SimpleLock(ref thisLock_, true))
                {
                    // For example, if no acceptance is in progress and a tracked reverse client
                    // belongs to context "A", a new connection from context "B" is busy. A new one
                    // from "a" passes this test, because the comparison ignores case.
                    string connectContext = acceptingAppContext_;
                    if (connectContext == "")
                    {
                        var existingReverseClient = applications_.Values.FirstOrDefault(a => a.Application == Applications.RC2ReverseClientSpawnee || 
                            a.Application == Applications.MP4ReverseClientSpawnee || a.Application == Applications.TMReverseClientSpawnee);
                        if (existingReverseClient != null)
                        {
                            connectContext = ContextOfReference(existingReverseClient.ClientApplicationInstance?.CurrentConnection?.Reference);
                        }
                    }

                    if (connectContext != "" && !connectContext.EqualsNoCase(newContext))
                    {
                        busy = true;
                    }
                    else
                    {
                        // Within the same context, a new RC2 or MP4 spawnee is refused if any RC2
                        // or MP4 spawnee is already tracked. A TM spawnee skips this test, so it
                        // can join beside an existing screen-control connection.
                        if (newClientApp.CurrentConnection.Application != Applications.TMReverseClientSpawnee)
                        {
                            if (applications_.Values.Any(
                                    a => a.Application == Applications.RC2ReverseClientSpawnee
                                         || a.Application == Applications.MP4ReverseClientSpawnee))
                            {
                                //Server is busy- by default host can only manage 1 viewer connection
                                //TM does not count towards screen controls
                                busy = true;
                            }
                        }

                        // Only the first acceptor in a context claims acceptingAppContext_. A
                        // second connection from the same context that is not busy proceeds
                        // without holding a claim.
                        if (!busy && this.acceptingAppContext_ == "")
                        {
                            allocatingAcceptingAppContext = true;
                            this.acceptingAppContext_ = newContext;
                        }
                    }
                }
            }

            // On rejection the waiter for the reference is still signalled so it stops waiting,
            // and status is left untouched.
            if (busy)
            {
                Log.WriteError(LogMask, "NetClient_NewApplication: rejecting new application because acceptingAppContext={0}, Status.State={1}, applications_.Count={2}, ConnectedContext={3}, newContext={4}",
                    this.acceptingAppContext_, PhSettings.Status.Instance.State, this.applications_.Count, PhSettings.Status.Instance.ConnectedContext, newContext);
                newClientApp.SendError(BusyError);
                SignalReverseConnection(newClientApp.CurrentConnection.Reference);
                return;
            }

            //Do not do this under lock to avoid any possibility of deadlock
            PhSettings.Status.Instance.ConnectAddress = newClientApp.CurrentConnection.Peer.Address;
            PhSettings.Status.Instance.ApplicationID = newClientApp.CurrentConnection.Application;
            PhSettings.Status.Instance.ConnectProtocol = newClientApp.CurrentConnection.Protocol;
            PhSettings.Status.Instance.ConnectName = newClientApp.CurrentConnection.Peer.DisplayName;
            PhSettings.Status.Instance.AuthenticatedName = newClientApp.CurrentConnection.Peer.UserName;
            PhSettings.Status.Instance.AuthPackageName = newClientApp.CurrentConnection.Peer.AuthPackageName;
            // The workstation ID goes through StatRpt.EnsureWorkstationIDPrefix before it is
            // stored.
            PhSettings.Status.Instance.ClientWorkstationID = StatRpt.EnsureWorkstationIDPrefix(newClientApp.CurrentConnection.Peer.WorkstationID);
            PhSettings.Status.Instance.ClientProcessID = newClientApp.CurrentConnection.Peer.ProcessID;
            // Every status field here is written before the factory runs, so the values stay in
            // place even if creating the host app fails below.
            PhSettings.Status.Instance.ConnectedContext = newContext;

            try
            {
                // A missing or null factory yields null, and the exception thrown then propagates
                // out of this handler after the finally block releases any context claim.
                IHostApplication metalApp = CreateHostAppFromClientApp(newClientApp);
                if (metalApp == null)
                {
                    Log.WriteWarning(LogMask, "NetClient_NewApplication: Application: {0} is not registered.",
                    newClientApp.CurrentConnection.Application);
                    throw new PrxNetClientException("Application is not supported.", true);
                }

                // The metaApp will have a new unique Id for each connection

                // Setting the state to busy needs to be conditional on the app type and context
                using (new SimpleLock(ref this.thisLock_, true))
                {
                    // Each host app supplies its own Guid Id. Dictionary.Add throws if that Id is
                    // already present.
                    this.applications_.Add(metalApp.Id, metalApp);
                }

                // We really don't have any event listeners for these 1st 2
                metalApp.ApplicationDisconnected += HandleApplicationDisconnected;
                // HandleApplicationDisconnected detaches every one of these handlers.
                metalApp.ClientApplicationInstance.ViewerEnteredJoint += OnViewerEnteredJoint;
                metalApp.ClientApplicationInstance.ViewerLeftJoint += OnViewerLeftJoint;
                metalApp.ClientApplicationInstance.FyiMedControlId += this.OnFyiMedControlId;
                metalApp.ClientApplicationInstance.RestrictRights += OnRestrictRights;
                metalApp.ClientApplicationInstance.RestrictRightsExtended += OnRestrictRightsExtended;
                // We will get the rights mask via callbacks after we finishHandshake
                metalApp.ClientApplicationInstance.ReqAppOptions += OnReqAppOptions;
                metalApp.ClientApplicationInstance.RequestCommand += OnReqCommand;


                // Both masks are reset to all bits before Start so the restrict-rights messages
                // from this connection narrow a full mask. Because the masks are shared, a new
                // connection also discards any narrowing made by earlier ones.
                this.RightsMask = 0xffffffff;
                this.AdminRights = 0xffffffff;
                // Called after all handlers are attached so events raised while the app starts are
                // not lost.
                metalApp.Start();

                // In the interest of efficiency, notify Server that we are busy once
                // protocol version and identities are identified.

                if (newClientApp.CurrentConnection.Application == Applications.RC2ReverseClientSpawnee ||
                    newClientApp.CurrentConnection.Application == Applications.MP4ReverseClientSpawnee ||
                    newClientApp.CurrentConnection.Application == Applications.TMReverseClientSpawnee)
                {
                    // Only spawnees wake their waiter here and mark the host ACTIVE. Server-name
                    // connections leave State unchanged.
                    SignalReverseConnection(newClientApp.CurrentConnection.Reference);

                    // It might seem that nothing happens if the connection fails because the phone will never connect.
                    // But this server is usually a reverse client and it might also serve as a legacy server.
                    // The heartbeat application will not check Status.State so the cell phone will retry (maybe several times)
                    // while this server remains connected to the gateway until some other incident breaks that connection or
                    // this server stops or exits.
                    // If some calling application attempts to quiesce this server by stopping this servers reverse application, then
                    // the client connection state will go back to available, and the phone will get some other server than this one.
                    PhSettings.Status.Instance.State = HostState.ACTIVE;      
                }
            }
            finally
            {
                // Runs on success and on exception. From here on, the entry in applications_, not
                // the claim, is what makes later connections busy.
                if (allocatingAcceptingAppContext)
                {
                    using (new SimpleLock(ref this.thisLock_, true))
                    {
                        this.acceptingAppContext_ = "";
                    }
                }
            }
        }
        /// <summary>
        /// Uses the text before the first '|' as the gateway key, and a null or empty reference
        /// becomes the key "". For example, "gw1|x" looks up "gw1". A missing gateway or one with
        /// an empty SettingsContext gives "Root".
        /// </summary>
        private string ContextOfReference(string reference)
        {
            if (!string.IsNullOrEmpty(reference))
            {
                string[] splitReference = reference.Split('|');
                reference = splitReference[0];
            }
            else
            {
                reference = "";
            }
            GatewayConfig rev = PhSettings.Settings.Instance.GatewayConfigs.ByKey(reference);
            if (rev != null && rev.SettingsContext != "")
            {
                return rev.SettingsContext;
            }
            return "Root";
        }
        /// <summary>
        /// Reset to 0xffffffff for each new connection and only ever narrowed by bitwise AND in the
        /// two handlers below.
        /// </summary>
        public uint RightsMask { get; set; }
        public uint AdminRights { get; set; }

        // This is an old protocol message ( protocol version 6)
        private void OnRestrictRights(object sender, WireProtocolRestrictRights e)
        {
            Log.WriteDebug(LogMask, "OnRestrictRights(RightsMask=0x{0:x8})", e.RightsMask);

            // For example, 0xffffffff & 0x0000000f leaves 0x0000000f. A later message with
            // 0x00000003 leaves 0x00000003, because bits that have been cleared never return until
            // the next connection.
            this.RightsMask &= e.RightsMask;
        }

        // This is the newer protocol message (protocol version 7)
        private void OnRestrictRightsExtended(object sender, WireProtocolRestrictRightsExtended e)
        {
            Log.WriteInfo(LogMask, "OnRestrictRightsExtended Called (Service Rights Mask: 0x{0:x8}, Admin Rights Mask: 0x{1:x8})",
                e.ServiceRightsMask,
                e.AdminRightsMask);

            this.RightsMask &= e.ServiceRightsMask;
            this.AdminRights &= e.AdminRightsMask;
        }

        /// <summary>
        /// Reads the application options from the current settings on every call, so each reply
        /// reflects settings as they are now, and sends them to the app that asked.
        /// </summary>
        private void ExecuteReportStatus(ClientApplication app)
        {
            Asf.APPOPTION[] appOptions = Settings.Instance.GetApplicationOptions();
            Asf.ASF_FYI_APPOPTIONS fyi = new Asf.ASF_FYI_APPOPTIONS(appOptions);
            app.SendApplicationOptions(fyi);
        }

        private void OnReqAppOptions(object sender, Asf.ASF_SYS_REQ_APPOPTIONS e)
        {
            // Both request handlers ignore their event arguments, cast sender to
            // ClientApplication, and reply with the same options message.
            ClientApplication app = (ClientApplication)sender;
            ExecuteReportStatus(app);
        }

        private void OnReqCommand(object sender, WireProtocolRequestCommand e)
        {
            ClientApplication app = (ClientApplication)sender;
            ExecuteReportStatus(app);
        }

        /// <summary>
        /// Detaches every handler attached in NetClient_NewApplication and removes the app if it is
        /// still tracked; TerminateConnection and Stop may already have removed it. For a spawnee
        /// it may return the host to ATTENDED, records viewer departures, and queues a garbage
        /// collection.
        /// </summary>
        private void HandleApplicationDisconnected(object sender, AppIdEventArgs e)
        {
            IHostApplication app = (IHostApplication)sender;

            Log.WriteInfo(LogMask, "HandleApplicationDisconnected starting for AppId {0}, Application {1}, Status.State={2}, ConnectedContext={3}",
                app.Id, app.Application,
                 PhSettings.Status.Instance.State, PhSettings.Status.Instance.ConnectedContext);

            // We really don't have any event listeners for these 1st 2
            app.ApplicationDisconnected -= HandleApplicationDisconnected;
            app.ClientApplicationInstance.ViewerEnteredJoint -= OnViewerEnteredJoint;
            app.ClientApplicationInstance.ViewerLeftJoint -= OnViewerLeftJoint;
            app.ClientApplicationInstance.FyiMedControlId -= this.OnFyiMedControlId;
            app.ClientApplicationInstance.RestrictRights -= OnRestrictRights;
            app.ClientApplicationInstance.RestrictRightsExtended -= OnRestrictRightsExtended;
            // We will get the rights mask via callbacks
            app.ClientApplicationInstance.ReqAppOptions -= OnReqAppOptions;
            app.ClientApplicationInstance.RequestCommand -= OnReqCommand;

            // Setting the state to busy needs to be conditional on the app type and context
            using (new SimpleLock(ref this.thisLock_, true))
            {
                // An app already removed by TerminateConnection still reaches this handler when it
                // disconnects, and it only logs that the entry was absent.
                if (this.applications_.ContainsKey(app.Id))
                {
                    this.applications_.Remove(app.Id);
                    Log.WriteInfo(LogMask, "HandleApplicationDisconnected removed AppId {0}. applications_.Count={1}",
                        app.Id, this.applications_.Count);
                }
                else
                {
                    Log.WriteInfo(LogMask, "HandleApplicationDisconnected AppId {0} was already absent. applications_.Count={1}",
                        app.Id, this.applications_.Count);
                }
            }

            if (app.Application == Applications.RC2ReverseClientSpawnee ||
                app.Application == Applications.MP4ReverseClientSpawnee || app.Application == Applications.TMReverseClientSpawnee)
            {
                bool otherRCConnectionExists;
                using (new SimpleLock(ref thisLock_, true))
                {
                    // Checked after the removal above. Unlike the busy check, TM spawnees count
                    // here.
                    otherRCConnectionExists = applications_.Values.Any(a =>
                        a.Application == Applications.RC2ReverseClientSpawnee
                        || a.Application == Applications.MP4ReverseClientSpawnee || a.Application == Applications.TMReverseClientSpawnee);
                }

                // For example, with RC2 and TM spawnees connected, the RC2 one leaving leaves TM
                // in place, so State stays as it was. State returns to ATTENDED only when the last
                // spawnee leaves.
                if (otherRCConnectionExists == false)
                {
                    HostState saveHostState = PhSettings.Status.Instance.State;
                    PhSettings.Status.Instance.State = HostState.ATTENDED;
                    Log.WriteInfo(LogMask, "HandleApplicationDisconnected updated Status.State {0}=>{1} for AppId {2}",
                        saveHostState, PhSettings.Status.Instance.State, app.Id);
                }

                // MP4 spawnees also map to RC2 and TM spawnees map to RDP, so ActiveUsers receives
                // that type.
                HostApplicationType appType = ConvertApplicationToType(app.Application);

                List<WireProtocolViewerEnteredJointArgs> viewers = app.JoinedViewers;
                if (viewers == null)
                {
                    viewers = new List<WireProtocolViewerEnteredJointArgs>();
                }
            
                // With no joined viewers, one disconnect is recorded from the connection peer,
                // with an empty Guid and display name. Otherwise one disconnect is recorded per
                // viewer.
                if (viewers.Count == 0)
                {
                    string authUserName = app.ClientApplicationInstance?.CurrentConnection?.Peer?.UserName ?? string.Empty;
                    string address = app.ClientApplicationInstance?.CurrentConnection?.Peer?.Address ?? string.Empty;
                    ActiveUsers.Instance.ClientApplicationDisconnected(appType, authUserName, address, Guid.Empty, string.Empty);
                }
                else
                {
                    foreach (WireProtocolViewerEnteredJointArgs ste in viewers)
                    {
                        ActiveUsers.Instance.ClientApplicationDisconnected(appType, ste.AuthenticatedName,
                            ste.Address, ste.ProcessId, ste.DisplayName);
                    }
                }

                // Runs on the thread pool so this handler is not held up. It sets the large-object
                // heap to compact once and forces a blocking, compacting gen-2 collection, logging
                // total memory before and after.
                Task.Run(() => {
                    Debug.Log.WriteInfo("HandleApplicationDisconnected GC(5) Before Collect: TotalMemory {0} IsServerGC {1}", GC.GetTotalMemory(false), System.Runtime.GCSettings.IsServerGC);
                    System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect(2, GCCollectionMode.Forced, true, true);
                    Debug.Log.WriteInfo("HandleApplicationDisconnected GC(6) After Collect: TotalMemory {0} IsServerGC {1}", GC.GetTotalMemory(false), System.Runtime.GCSettings.IsServerGC);
                });
            }
        }

        /// <summary>
        /// Ends the first tracked RC2 or MP4 spawnee whose context matches; TM spawnees are never
        /// chosen. An empty context matches any app. The app is removed under the lock, and the
        /// error send and state change happen after the lock is released. It returns whether an app
        /// was found.
        /// </summary>
        public bool TerminateConnection(int hr, string context = "")
        {
            IHostApplication aApp = null;

            using (new SimpleLock(ref this.thisLock_, true))
            {
                foreach (KeyValuePair<Guid, IHostApplication> kvp in this.applications_)
                {
                    if (kvp.Value.Application == Applications.RC2ReverseClientSpawnee ||
                        kvp.Value.Application == Applications.MP4ReverseClientSpawnee)
                    {
                        bool matchContext = true;
                        if (context != "")
                        {
                            string reference = kvp.Value.ClientApplicationInstance.CurrentConnection.Reference;
                            if (reference != null && reference.Length > 0)
                            {
                                string[] splitReference = reference.Split('|');
                                reference = splitReference[0];
                            }
                            else
                            {
                                reference = "";
                            }
                            // If the reference has no gateway config, matchContext stays true and
                            // the app matches any context. "Root" also matches a gateway whose
                            // SettingsContext is empty.
                            GatewayConfig rev = PhSettings.Settings.Instance.GatewayConfigs.ByKey(reference);
                            if (rev != null)
                            {
                                matchContext = ((rev.SettingsContext.EqualsNoCase(context))
                                    || ((context == "Root") && (rev.SettingsContext == "")));
                            }
                        }
                        if (matchContext)
                        {
                            aApp = kvp.Value;
                            this.applications_.Remove(kvp.Key);
                            // Breaking right after Remove means the enumerator is never advanced
                            // past the change to the dictionary.
                            break;
                        }
                    }
                }
            }

            if (aApp != null)
            {
                // The app is only sent the error here and is not stopped. Its later disconnect
                // finds it already removed from applications_.
                aApp.SendError(hr);
                PhSettings.Status.Instance.State = HostState.ATTENDED;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same match rules as TerminateConnection but leaves the app in applications_.
        /// The direct cast to IHostRCApplication throws if the factory's object does not implement
        /// it. It returns true when a matching app received the pause request.
        /// </summary>
        public bool PauseScreenCapture(string context, int flags, string message, byte textAttributes, byte whitespaceAttributes, long pauseID)
        {
            IHostApplication aApp = null;
            using (new SimpleLock(ref this.thisLock_, true))
            {
                foreach (KeyValuePair<Guid, IHostApplication> kvp in this.applications_)
                {
                    if (kvp.Value.Application == Applications.RC2ReverseClientSpawnee ||
                        kvp.Value.Application == Applications.MP4ReverseClientSpawnee)
                    {
                        bool matchContext = true;
                        if (context != "")
                        {
                            string reference = kvp.Value.ClientApplicationInstance.CurrentConnection.Reference;
                            if (reference != null && reference.Length > 0)
                            {
                                string[] splitReference = reference.Split('|');
                                reference = splitReference[0];
                            }
                            else
                            {
                                reference = "";
                            }
                            GatewayConfig rev = PhSettings.Settings.Instance.GatewayConfigs.ByKey(reference);
                            if (rev != null)
                            {
                                matchContext = (rev.SettingsContext.EqualsNoCase(context)
                                    || ((context == "Root") && (rev.SettingsContext == "")));
                            }
                        }
                        if (matchContext)
                        {
                            aApp = kvp.Value;
                            break;
                        }
                    }
                }
            }
            if (aApp != null)
            {
                // Screen control app only now.
                IHostRCApplication app = (IHostRCApplication)aApp;
                app?.RequestPauseTime(flags, textAttributes, whitespaceAttributes, pauseID, message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same lookup as PauseScreenCapture, then forwards the pause ID to the matching app's
        /// RequestResumeTime. It returns false when no RC2 or MP4 spawnee matches.
        /// </summary>
        public bool ResumeScreenCapture(string context, long pauseID)
        {
            IHostApplication aApp = null;
            using (new SimpleLock(ref this.thisLock_, true))
            {
                foreach (KeyValuePair<Guid, IHostApplication> kvp in this.applications_)
                {
                    if (kvp.Value.Application == Applications.RC2ReverseClientSpawnee ||
                        kvp.Value.Application == Applications.MP4ReverseClientSpawnee)
                    {
                        bool matchContext = true;
                        if (context!= "")
                        {
                            string reference = kvp.Value.ClientApplicationInstance.CurrentConnection.Reference;
                            if (reference != null && reference.Length > 0)
                            {
                                string[] splitReference = reference.Split('|');
                                reference = splitReference[0];
                            }
                            else
                            {
                                reference = "";
                            }
                            GatewayConfig rev = PhSettings.Settings.Instance.GatewayConfigs.ByKey(reference);
                            if (rev != null)
                            {
                                matchContext = (rev.SettingsContext.EqualsNoCase(context)
                                    || ((context == "Root") && (rev.SettingsContext == "")));
                            }
                        }
                        if (matchContext)
                        {
                            aApp = kvp.Value;
                            break;
                        }
                    }
                }
            }

            if (aApp != null)
            {
                // Screen control app only now.
                IHostRCApplication app = (IHostRCApplication)aApp;
                app?.RequestResumeTime(pauseID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignores the ID and always asks for a full configuration report.
        /// </summary>
        private void DispatchSettingsChange(int ID)
        {
            statrpt.UpdateStatusReportConfiguration();
        }

        /// <summary>
        /// Routes a settings change. A StationName change updates the network name template. IDs
        /// outside the NetClientTimeout to ServerListenPort range trigger a configuration report.
        /// AlwaysReportContactInfo also requests an interrupt refresh. Every change is forwarded to
        /// the message-server manager.
        /// </summary>
        private void OnSettingsChanged(int ID)
        {
            SettingsID dispid = (SettingsID)ID;

            Log.WriteDebug(LogMask, "PhServer.Server.OnSettingsChanged(dispid={0})", dispid);

            if (dispid == SettingsID.StationName)
            {
                ServerMgr.Instance.SetNetworkNameTemplate(settings.StationName);
            }

            // Both range bounds are excluded from reporting, so IDs equal to NetClientTimeout or
            // ServerListenPort, or between them, produce no configuration report.
            if ((int)dispid < (int)SettingsID.NetClientTimeout || (int)dispid > (int)SettingsID.ServerListenPort)
            {
                Log.WriteDebug(LogMask, "PhServer.Server.OnSettingsChanged(dispid={0}) calling statrpt.UpdateStatusReportConfiguration", dispid);
                DispatchSettingsChange(ID);
            }

            if (dispid == SettingsID.AlwaysReportContactInfo)
            {
                statrpt.UpdateStatusReportAtInterrupt(StatusReportRefreshFlags);
            }

            // Notify the host message server manager of the configuration change.
            HostMessageServerManager.Instance.onSettingsChanged(ID);
        }

        /// <summary>
        /// applicationType actually holds the peer's DisplayName. When sender is not a
        /// ClientApplication, the values "unknown" and Generic are passed instead.
        /// </summary>
        private void OnViewerEnteredJoint(object sender, WireProtocolViewerEnteredJointArgs e)
        {
            string applicationType = "unknown";

            ClientApplication app = sender as ClientApplication;
            if (app != null)
            {
                applicationType = app.CurrentConnection.Peer.DisplayName;
            }

            HostApplicationType appType = HostApplicationType.Generic;
            if (app != null)
            {
                appType = ConvertApplicationToType(app.CurrentConnection.Application);
            }

            ActiveUsers.Instance.ViewerEnteredJoint(e, applicationType, appType);
        }

        /// <summary>
        /// Mirrors OnViewerEnteredJoint, using the same fallbacks when sender is not a
        /// ClientApplication.
        /// </summary>
        private void OnViewerLeftJoint(object sender, WireProtocolViewerLeftJointArgs e)
        {
            string applicationType = "unknown";
            ClientApplication app = sender as ClientApplication;
            if (app != null)
            {
                applicationType = app.CurrentConnection.Peer.DisplayName;
            }

            HostApplicationType appType = HostApplicationType.Generic;
            if (app != null)
            {
                appType = ConvertApplicationToType(app.CurrentConnection.Application);
            }

            ActiveUsers.Instance.ViewerLeftJoint(e, applicationType, appType);
        }

        /// <summary>
        /// Forwards the event arguments unchanged to ActiveUsers.
        /// </summary>
        private void OnFyiMedControlId(object sender, WireProtocolFyiControlIdEventArgs e)
        {
            ActiveUsers.Instance.FyiMedControlId(e);
        }

        /// <summary>
        /// Only the spawnee names map to a specific type. Server names, heartbeat names and unknown
        /// strings all map to Generic.
        /// </summary>
        private static HostApplicationType ConvertApplicationToType(string application)
        {
            if (application == Applications.RC2ReverseClientSpawnee ||
                application == Applications.MP4ReverseClientSpawnee)
                return HostApplicationType.RC2;
            else if (application == Applications.TMReverseClientSpawnee)
                return HostApplicationType.RDP;
            return HostApplicationType.Generic;
        }

        /// <summary>
        /// A registration for a name already present replaces the older factory. It always returns
        /// 0, and the static map is read and written without taking thisLock_.
        /// </summary>
        public static int RegisterApplication(string application, HostApplicationFactory factory)
        {
            if (HostApplicationFactories_.ContainsKey(application))
            {
                HostApplicationFactories_.Remove(application);
            }
            HostApplicationFactories_.Add(application, factory);
            return 0;
        }

        /// <summary>
        /// Overwrites any earlier provider and always returns 0.
        /// </summary>
        public static int RegisterCryptoProvider(ICryptoV6Factory factory)
        {
            Server.cryptofactory_ = factory;
            return 0;
        }

        /// <summary>
        /// ONLY CALL THE INVOCATION WITHIN THIS METHOD
        /// </summary>
        private IHostApplication CreateHostAppFromClientApp(ClientApplication newClientApp)
        {
            // Returns null when no factory is registered for the name or the registered one is
            // null. Exceptions thrown by the factory propagate to NetClient_NewApplication.
            IHostApplication returnedApp = null;

            if (HostApplicationFactories_.ContainsKey(newClientApp.CurrentConnection.Application))
            {
                HostApplicationFactory factory = HostApplicationFactories_[newClientApp.CurrentConnection.Application];
                if (factory != null)
                {
                    returnedApp = factory.Invoke(newClientApp);
                }
            }

            return returnedApp;
        }

        /// <summary>
        /// The indexer overwrites any handle already registered for the same reference.
        /// </summary>
        public void RegisterReverseConnectionWaiting(string reference, EventWaitHandle handle)
        {
            using (new SimpleLock(ref thisLock_, true))
            {
                m_waiting[reference] = handle;
            }
        }

        /// <summary>
        /// Sets the value to null instead of removing the key, so SignalReverseConnection still
        /// finds the key and its null-conditional call skips it. The handle argument is not
        /// compared with the stored one.
        /// </summary>
        public void UnregisterReverseConnectionWaiting(string reference, EventWaitHandle handle)
        {
            using (new SimpleLock(ref thisLock_, true))
            {
                if (m_waiting.ContainsKey(reference))
                {
                    m_waiting[reference] = null;
                }
            }
        }

        /// <summary>
        /// Sets the registered handle under the lock and ignores unknown references. It is called
        /// when a message server is accepted and when a reverse client is accepted or rejected.
        /// </summary>
        public void SignalReverseConnection(string reference)
        {
            using (new SimpleLock(ref thisLock_, true))
            {
                if (m_waiting.ContainsKey(reference))
                {
                    m_waiting[reference]?.Set();
                }
            }
        }

        /// <summary>
        /// Requests the same resync as UpdateStatusReportAtInterrupt and also logs that a resend
        /// was requested.
        /// </summary>
        public void ResendHostStatusToGateways()
        {
            Log.WriteInfo(LogMask, "Host Server received call to ResendHostStatusToGateways");
            statrpt.UpdateStatusReportAtInterrupt(StatusReportResyncFlags);
        }

        /// <summary>
        /// Inside this class the name Log resolves to this property, so Log.Write calls go through
        /// one lazily created InstanceLogger around Debug.Log. Exceptions are written to Debug.Log
        /// directly.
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
    }
}
