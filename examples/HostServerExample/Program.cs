// Does the host daemon's part for the host server (026): it sets the platform, starts the server
// with settings from a file, lets a gateway open its admin connection and a viewer connect
// through the transport stand-in, and stops the server.
using System;
using System.Collections.Generic;
using System.IO;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhServer;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Transport.PrxNetClient;

class Program
{
    static int Main(string[] args)
    {
        string settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "hostsettings.json");

        Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = new Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK.PrxPlatformInfoNETSDK();
        HostModuleState.Instance.ServerPlatform = HostServerPlatform.Linux;
        HostModuleState.Instance.ServerMode = HostServerMode.Normal;
        Server.RegisterApplication("rev-cTM", app => new TerminalApplication(app));

        Server server = Server.Instance;
        server.Init(null);
        Settings.Instance.LoadSettings(File.ReadAllText(settingsFile));
        server.Start();
        Console.WriteLine("Host started as \"{0}\" with {1} gateway config(s)", Settings.Instance.StationNameEvaluated, Settings.Instance.GatewayConfigs.Count);

        // The gateway of the settings opens its admin connection and marks it as its control link.
        string gatewayKey = Settings.Instance.GatewayConfigs[0].Key;
        MessageServer admin = MessageServerListener.Connect("sHD", new PeerInfo { DisplayName = "Gateway", Address = "localhost" }, gatewayKey + "|admin");
        admin.Request(2, "MarkAsGWSControlConnection");

        // A viewer comes in through the gateway as a reverse terminal client.
        var viewer = new PeerInfo { UserName = "viewer", DisplayName = "Viewer", Address = "localhost", ProcessID = Guid.NewGuid() };
        ClientApplication session = ServerMgr.Instance.Connect("rev-cTM", viewer, gatewayKey + "|1");
        Console.WriteLine("Viewer {0}: host state {1}, connected from {2}", session.LastError == 0 ? "admitted" : "refused", Status.Instance.State, Status.Instance.ConnectAddress);

        server.ResendHostStatusToGateways();
        RpcClient report = admin.SentCalls[admin.SentCalls.Count - 1];
        Console.WriteLine("Status resent to the gateway: report flags 0x{0:X}", report.Params[0]);

        session.Close();
        server.Stop();
        Console.WriteLine("Host stopped: state {0}", Status.Instance.State);
        return session.LastError == 0 ? 0 : 1;
    }

    /// <summary>
    /// The host daemon's terminal application for one viewer connection.
    /// </summary>
    class TerminalApplication : IHostApplication
    {
        public TerminalApplication(ClientApplication app)
        {
            ClientApplicationInstance = app;
            app.Disconnected += (s, e) => ApplicationDisconnected?.Invoke(this, new AppIdEventArgs(Id));
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Application { get { return ClientApplicationInstance.CurrentConnection.Application; } }
        public ClientApplication ClientApplicationInstance { get; private set; }
        public List<WireProtocolViewerEnteredJointArgs> JoinedViewers { get; } = new List<WireProtocolViewerEnteredJointArgs>();
        public event EventHandler<AppIdEventArgs> ApplicationDisconnected;
        public void SendError(int hr) { ClientApplicationInstance.SendError(hr); }
        public void Start() { Console.WriteLine("Terminal session started for {0}", ClientApplicationInstance.CurrentConnection.Peer.DisplayName); }
        public void Stop() { }
    }
}
