using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Transport.PrxNetClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Proxy.Mono.Host.PhServer.Tests
{
    /// <summary>
    /// The host program's screen application for one viewer connection.
    /// </summary>
    internal class HostApp : IHostRCApplication
    {
        public static readonly List<HostApp> Started = new List<HostApp>();
        public readonly List<string> Requests = new List<string>();

        public HostApp(ClientApplication app)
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
        public void Start() { Started.Add(this); }
        public void Stop() { }
        public void RequestPauseTime(int flags, byte text, byte white, long pauseID, string message) { Requests.Add("pause " + pauseID + " " + message); }
        public void RequestResumeTime(long pauseID) { Requests.Add("resume " + pauseID); }
    }

    public class ServerTests : IDisposable
    {
        private const int BusyError = unchecked((int)0xC004C012);
        private readonly Server server;
        private readonly GatewayConfig rootGateway;
        private readonly GatewayConfig web1Gateway;

        public ServerTests()
        {
            Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = new Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK.PrxPlatformInfoNETSDK();
            HostModuleState.Instance.ServerPlatform = HostServerPlatform.Macintosh;
            HostModuleState.Instance.ServerMode = HostServerMode.Normal;
            Settings.ResetInstance();
            Server.ResetInstance();
            Server.RegisterApplication("rev-cRC2", app => new HostApp(app));
            Server.RegisterApplication("rev-cTM", app => new HostApp(app));
            HostApp.Started.Clear();

            server = Server.Instance;
            server.Init(null);
            SettingsContextManager.Instance.LoadSettingsContext("web1", null, Guid.NewGuid().ToString(), "9999");
            rootGateway = Settings.Instance.AddGatewayConfig("Root", "WebSocket", 443, "gw.example", 1);
            web1Gateway = Settings.Instance.AddGatewayConfig("web1", "WebSocket", 443, "web1.example", 1);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            SettingsContextManager.Instance.UnloadSettingsContext("web1");
            Settings.Instance.Dispose();
            Settings.ResetInstance();
            Server.ResetInstance();
        }

        private static ClientApplication Connect(string application, GatewayConfig gateway, string user = "viewer")
        {
            var peer = new PeerInfo { UserName = user, DisplayName = user, Address = "localhost", ProcessID = Guid.NewGuid() };
            return ServerMgr.Instance.Connect(application, peer, gateway.Key + "|" + user);
        }

        [Fact]
        public void Start_offers_the_licensed_applications_and_Stop_withdraws_the_listener()
        {
            bool exited = false;
            server.ExitInstance += (s, e) => exited = true;

            Assert.True(ServerMgr.Instance.HasApplication("rev-cRC2"));
            Assert.True(ServerMgr.Instance.HasApplication("rev-cTM"));
            Assert.False(ServerMgr.Instance.HasApplication("rev-cMP4"));
            Assert.True(MessageServerListener.IsListening("sHD"));

            server.Stop();

            Assert.True(exited);
            Assert.False(MessageServerListener.IsListening("rev-cHA"));
        }

        [Fact]
        public void Only_one_reverse_screen_viewer_and_one_settings_context_are_admitted_at_a_time()
        {
            ClientApplication first = Connect("rev-cRC2", rootGateway, "a");
            ClientApplication second = Connect("rev-cRC2", rootGateway, "b");
            ClientApplication terminal = Connect("rev-cTM", rootGateway, "c");
            ClientApplication otherContext = Connect("rev-cTM", web1Gateway, "d");

            Assert.Equal(new[] { 0, BusyError, 0, BusyError }, new[] { first, second, terminal, otherContext }.Select(c => c.LastError));
            Assert.Equal(new[] { first, terminal }, HostApp.Started.Select(a => a.ClientApplicationInstance));
            Assert.Equal(HostState.ACTIVE, Status.Instance.State);
            Assert.Equal("c", Status.Instance.AuthenticatedName);

            first.Close();
            Assert.Equal(0, Connect("rev-cRC2", rootGateway, "e").LastError);
        }

        [Fact]
        public void A_reverse_client_that_no_application_serves_is_closed_and_reserves_nothing()
        {
            Server.RegisterApplication("rev-cTM", app => null);

            ClientApplication refused = Connect("rev-cTM", rootGateway);
            ClientApplication next = Connect("rev-cRC2", web1Gateway);

            Assert.True(refused.Closed);
            Assert.Equal(0, next.LastError);
            Assert.Equal("web1", Status.Instance.ConnectedContext);
        }

        [Fact]
        public void TerminateConnection_ends_the_screen_viewer_of_the_matching_context()
        {
            ClientApplication screen = Connect("rev-cRC2", rootGateway);
            ClientApplication terminal = Connect("rev-cTM", rootGateway);

            Assert.False(server.TerminateConnection(42, "web1"));
            Assert.True(server.TerminateConnection(42, "Root"));
            Assert.False(server.TerminateConnection(42));

            Assert.Equal((42, true), (screen.LastError, screen.Closed));
            Assert.False(terminal.Closed);
            Assert.Equal(HostState.ATTENDED, Status.Instance.State);
        }

        [Fact]
        public void A_suspend_ends_the_screen_viewer_and_leaves_the_host_blank_until_resume()
        {
            ClientApplication screen = Connect("rev-cRC2", rootGateway);

            server.SystemSuspend();

            Assert.True(screen.Closed);
            Assert.Equal(HostState.BLANK, Status.Instance.State);
            server.SystemResume();
            Assert.Equal(HostState.ATTENDED, Status.Instance.State);
        }

        [Fact]
        public void Pause_and_resume_reach_the_screen_application_of_the_context()
        {
            Connect("rev-cTM", rootGateway);
            Assert.False(server.PauseScreenCapture("", 0, "wait", 1, 2, 7));
            Connect("rev-cRC2", rootGateway);

            Assert.False(server.ResumeScreenCapture("web1", 7));
            Assert.True(server.PauseScreenCapture("Root", 0, "wait", 1, 2, 7));
            Assert.True(server.ResumeScreenCapture("", 7));

            Assert.Equal(new[] { "pause 7 wait", "resume 7" }, HostApp.Started.Single(a => a.Application == "rev-cRC2").Requests);
        }

        [Fact]
        public void A_gateway_admin_connection_is_tracked_marked_and_sent_the_host_status()
        {
            MessageServer admin = MessageServerListener.Connect("rev-cHA", new PeerInfo { DisplayName = "gw" }, web1Gateway.Key + "|admin");
            var host = (HostMessageServer)admin;

            Assert.Contains(host, HostMessageServerManager.Instance.MessageServers);
            Assert.Equal("web1", admin.ApplicationParameters["context"]);
            Assert.Equal(2, ((List<object>)admin.Request(1, "GatewayConfigs")).Count);

            admin.Request(2, "MarkAsGWSControlConnection");
            server.ResendHostStatusToGateways();

            Assert.True(host.IsGatewayControlConnection && web1Gateway.IsControlConnection);
            RpcClient report = admin.SentCalls.Last();
            Assert.Equal((StatRpt.StatusReportRpcId, (object)0x28u), (report.RpcId, report.Params[0]));

            admin.Disconnect();
            Assert.DoesNotContain(host, HostMessageServerManager.Instance.MessageServers);
            Assert.False(web1Gateway.IsConnectionActive);
        }

        [Fact]
        public void Viewer_events_of_a_connection_reach_the_active_users()
        {
            var added = new List<ActiveUserRecord>();
            EventHandler<ActiveUserEventArgs> onAdded = (s, e) => added.Add(e.Record);
            ActiveUsers.Instance.ActiveUserAdded += onAdded;
            ClientApplication client = Connect("rev-cRC2", rootGateway, "ann");
            var viewer = new WireProtocolViewerEnteredJointArgs(515, 0, Guid.NewGuid(), Guid.NewGuid(), "Ann", "ann", "WebSocket", "localhost");

            client.ReceiveViewerEnteredJoint(viewer);
            client.ReceiveFyiMedControlId(new WireProtocolFyiControlIdEventArgs(515));
            ActiveUsers.Instance.ActiveUserAdded -= onAdded;

            ActiveUserRecord record = Assert.Single(added);
            Assert.Equal("ann", record.Gateway);
            Assert.Equal(ActiveUserRecord.Services.RemoteControl, ActiveUsers.Instance.Records.Single(r => r.ProcessId == viewer.ProcessId).ActiveServices);
        }
    }

    public class ActiveUsersTests
    {
        private static WireProtocolViewerEnteredJointArgs Viewer(long appId, string name)
        {
            return new WireProtocolViewerEnteredJointArgs(appId, 0, Guid.NewGuid(), Guid.NewGuid(), name, name, "TCP", name + ".host");
        }

        [Fact]
        public void Services_are_counted_per_viewer_and_control_moves_between_viewers()
        {
            ActiveUsers users = ActiveUsers.Instance;
            var a = Viewer(1001, "ua");
            var b = Viewer(1002, "ub");

            users.ViewerEnteredJoint(a, "gw", HostApplicationType.ViewOnly);
            users.ViewerEnteredJoint(a, "gw", HostApplicationType.ViewOnly);
            users.ViewerEnteredJoint(b, "gw", HostApplicationType.Clipboard);
            users.ViewerLeftJoint(a, "gw", HostApplicationType.ViewOnly);
            users.FyiMedControlId(new WireProtocolFyiControlIdEventArgs(1001));
            ActiveUserRecord.Services ServicesOf(WireProtocolViewerEnteredJointArgs v) => users.Records.SingleOrDefault(r => r.ProcessId == v.ProcessId)?.ActiveServices ?? ActiveUserRecord.Services.None;

            Assert.Equal(ActiveUserRecord.Services.ViewOnly | ActiveUserRecord.Services.RemoteControl, ServicesOf(a));
            users.FyiMedControlId(new WireProtocolFyiControlIdEventArgs(1002));
            Assert.Equal(ActiveUserRecord.Services.ViewOnly, ServicesOf(a));
            Assert.Equal(ActiveUserRecord.Services.Clipboard | ActiveUserRecord.Services.RemoteControl, ServicesOf(b));

            users.ClientApplicationDisconnected(HostApplicationType.ViewOnly, "ua", "ua.host", Guid.Empty, "");
            users.ClientApplicationDisconnected(HostApplicationType.Clipboard, "ub", "ub.host", b.ProcessId, "ub");

            Assert.Equal(ActiveUserRecord.Services.None, ServicesOf(a));
            Assert.Equal(ActiveUserRecord.Services.RemoteControl, ServicesOf(b));
        }
    }
}
