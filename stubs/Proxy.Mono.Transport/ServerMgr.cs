// Stand-in for the transport's server manager and client applications. A viewer reaches an
// application in process through ServerMgr.Connect; what the viewer sends is handed in through
// the Receive... calls, and what the host sends is kept on the ClientApplication.
using System;
using System.Collections.Generic;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.Security;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public delegate void NewApplicationHandler(string id, ClientApplication newClientApp);
    public delegate void NetClientErrorHandler(Exception exception);
    public delegate void ReverseConnectionErrorHandler(string id, Exception exception);

    /// <summary>
    /// One connection of a viewer to an application of this host.
    /// </summary>
    public partial class ClientApplication
    {
        public static ICryptoV6Factory CryptoV6Factory { get; set; }
        public static ushort[] InteroperabilityIds { get; set; } = new ushort[] { 2 };

        private readonly List<ASF_FYI_APPOPTIONS> sentOptions = new List<ASF_FYI_APPOPTIONS>();

        public ClientApplication(ConnectionInfo connection)
        {
            CurrentConnection = connection;
        }

        public ConnectionInfo CurrentConnection { get; private set; }

        /// <summary>
        /// The error that the host sent, which ended the connection; 0 while none was sent.
        /// </summary>
        public int LastError { get; private set; }

        public bool Closed { get; private set; }

        public List<ASF_FYI_APPOPTIONS> SentOptions
        {
            get { lock (sentOptions) return new List<ASF_FYI_APPOPTIONS>(sentOptions); }
        }

        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<WireProtocolViewerEnteredJointArgs> ViewerEnteredJoint;
        public event EventHandler<WireProtocolViewerLeftJointArgs> ViewerLeftJoint;
        public event EventHandler<WireProtocolFyiControlIdEventArgs> FyiMedControlId;
        public event EventHandler<WireProtocolRestrictRights> RestrictRights;
        public event EventHandler<WireProtocolRestrictRightsExtended> RestrictRightsExtended;
        public event EventHandler<ASF_SYS_REQ_APPOPTIONS> ReqAppOptions;
        public event EventHandler<WireProtocolRequestCommand> RequestCommand;

        /// <summary>
        /// Sends the error to the viewer and closes the connection.
        /// </summary>
        public void SendError(int hr)
        {
            session?.SendError(hr);
            LastError = hr;
            Close(hr);
        }

        public void SendApplicationOptions(ASF_FYI_APPOPTIONS options)
        {
            lock (sentOptions)
                sentOptions.Add(options);
        }

        /// <summary>
        /// The connection ends (either side); Disconnected is raised once.
        /// </summary>
        public void Close(int hr = 0)
        {
            lock (sentOptions)
            {
                if (Closed)
                    return;
                Closed = true;
            }
            CloseSession();
            Disconnected?.Invoke(this, new DisconnectedEventArgs(hr));
        }

        public void ReceiveViewerEnteredJoint(WireProtocolViewerEnteredJointArgs e) { ViewerEnteredJoint?.Invoke(this, e); }
        public void ReceiveViewerLeftJoint(WireProtocolViewerLeftJointArgs e) { ViewerLeftJoint?.Invoke(this, e); }
        public void ReceiveFyiMedControlId(WireProtocolFyiControlIdEventArgs e) { FyiMedControlId?.Invoke(this, e); }
        public void ReceiveRestrictRights(WireProtocolRestrictRights e) { RestrictRights?.Invoke(this, e); }
        public void ReceiveRestrictRightsExtended(WireProtocolRestrictRightsExtended e) { RestrictRightsExtended?.Invoke(this, e); }
        public void ReceiveReqAppOptions(ASF_SYS_REQ_APPOPTIONS e) { ReqAppOptions?.Invoke(this, e); }
        public void ReceiveRequestCommand(WireProtocolRequestCommand e) { RequestCommand?.Invoke(this, e); }
    }

    /// <summary>
    /// The applications this host offers, the handlers that accept their connections, and the
    /// station name it announces.
    /// </summary>
    public class ServerMgr
    {
        private static readonly ServerMgr instance = new ServerMgr();
        private readonly HashSet<string> applications = new HashSet<string>();
        private readonly Dictionary<string, NewApplicationHandler> watchers = new Dictionary<string, NewApplicationHandler>();

        public static ServerMgr Instance
        {
            get { return instance; }
        }

        public NetworkName NetworkName { get; } = new NetworkName();

        public event NetClientErrorHandler Error;
        public event ReverseConnectionErrorHandler ReverseConnectionError;

        public void SetNetworkNameTemplate(string template)
        {
            NetworkName.SetTemplate(template);
        }

        public void AddApplication(string application)
        {
            lock (applications)
                applications.Add(application);
        }

        public void RemoveApplication(string application)
        {
            lock (applications)
            {
                applications.Remove(application);
                watchers.Remove(application);
            }
        }

        public bool HasApplication(string application)
        {
            lock (applications)
                return applications.Contains(application);
        }

        /// <summary>
        /// The handler that accepts the application's connections; a later call replaces it.
        /// </summary>
        public void WatchForNewApplications(string application, NewApplicationHandler handler)
        {
            lock (applications)
                watchers[application] = handler;
        }

        /// <summary>
        /// A viewer connects to an application of this host. An application that is not offered is
        /// refused; the new connection is handed to the application's handler.
        /// </summary>
        public ClientApplication Connect(string application, PeerInfo peer, string reference = "", string protocol = "WebSocket")
        {
            NewApplicationHandler handler;
            lock (applications)
            {
                if (!applications.Contains(application))
                    throw new PrxNetClientException("The application " + application + " is not available.", true);
                watchers.TryGetValue(application, out handler);
            }

            var app = new ClientApplication(new ConnectionInfo
            {
                Application = application,
                Reference = reference ?? "",
                Protocol = protocol,
                Peer = peer ?? new PeerInfo()
            });
            try
            {
                handler?.Invoke(application, app);
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
                app.Close(ex.HResult);
            }
            return app;
        }

        /// <summary>
        /// A reverse connection to a gateway failed.
        /// </summary>
        public void ReportReverseConnectionError(string id, Exception exception)
        {
            ReverseConnectionError?.Invoke(id, exception);
        }
    }
}
