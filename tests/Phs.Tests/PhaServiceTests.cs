using Google.Protobuf.WellKnownTypes;
using Phd;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhServer;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Utility.PrxCom;
using Xunit;

namespace Phs.Tests
{
    /// <summary>
    /// The daemon's calls to the agent's PhaService.
    /// </summary>
    [Collection("Agent")]
    public class PhaServiceTests
    {
        private readonly Agent a;

        public PhaServiceTests(Agent agent)
        {
            a = agent;
        }

        [Fact]
        public async Task StatusUpdateReachesTheAgentsState()
        {
            int updates = 0;
            EventHandler count = (s, e) => updates++;
            a.Host.StatusUpdateEvent += count;
            await a.Daemon.Pha.StatusUpdateAsync(new StatusUpdateMessage { State = gRPCHostState.HostStateRunning, Sharing = gRPCSharingState.SharingStateSharing, Reporting = gRPCStatusReportingState.StatusReportingStarting, Waiting = true });
            a.Host.StatusUpdateEvent -= count;

            Assert.Equal(1, updates);
            Assert.True(a.Host.Sharing);
            Assert.True(a.Host.Waiting);
            Assert.Equal(SystemStatusReporting.Starting, a.Host.Reporting);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task PermissionToConnectAnswerGoesBackToTheDaemon(bool granted)
        {
            while (a.Daemon.PermissionAnswers.TryDequeue(out _)) { }
            a.UI.Answer = granted;
            await a.Daemon.Pha.RequestPermissionToConnectAsync(new PermissionToConnectMessage { Application = "RC", Gateway = "gw", Permission = 2, Timeoutsecs = 30 });

            Agent.WaitFor(() => !a.Daemon.PermissionAnswers.IsEmpty);
            a.Daemon.PermissionAnswers.TryPeek(out var answer);
            Assert.Equal(granted, answer.Granted);
            Assert.Equal("RC", answer.Application);
            Assert.Equal("gw", answer.Gateway);
            Assert.True(RCMacNativeCapturing.ScreenSaverActive);
        }

        [Fact]
        public async Task UserNotificationAndScreenAsleepGoToTheUI()
        {
            await a.Daemon.Pha.UserNotificationAsync(new UserNotificationMessage { Title = "Host", Text = "hello" });
            a.UI.ScreenIsAsleep = true;
            BoolValue asleep = await a.Daemon.Pha.IsScreenAsleepAsync(new Empty());
            a.UI.ScreenIsAsleep = false;

            Assert.Contains("Host: hello", a.UI.Notifications);
            Assert.True(asleep.Value);
        }

        [Fact]
        public async Task ViewersGoIntoActiveUsers()
        {
            Guid app = Guid.NewGuid(), process = Guid.NewGuid();
            var viewer = new ViewerJointMessage { Gateway = "gw", AppIdIsGuid = true, AppIdGuid = Agent.Bytes(app), WksId = Agent.Bytes(Guid.NewGuid()), ProcessId = Agent.Bytes(process), DisplayName = "Viewer", AuthenticatedName = "viewer", Protocol = "TCP", Address = "localhost", AppType = gRPCHostApplicationType.Terminal };
            Func<ActiveUserRecord> record = () => ActiveUsers.Instance.Records.Find(r => r.ProcessId == process);

            await a.Daemon.Pha.ViewerEnteredJointAsync(viewer);
            viewer.AppType = gRPCHostApplicationType.Clipboard;
            await a.Daemon.Pha.ViewerEnteredJointAsync(viewer);
            await a.Daemon.Pha.FyiMedControlIdAsync(new FyiMedControlIdMessage { IsGuid = true, ControlIdGuid = Agent.Bytes(app) });
            Assert.Equal(ActiveUserRecord.Services.Terminal | ActiveUserRecord.Services.Clipboard | ActiveUserRecord.Services.RemoteControl, record().ActiveServices);
            Assert.Equal("gw", record().Gateway);

            viewer.AppType = gRPCHostApplicationType.Terminal;
            await a.Daemon.Pha.ViewerLeftJointAsync(viewer);
            await a.Daemon.Pha.ClientApplicationDisconnectedAsync(new ClientApplicationDisconnectedMessage { AppType = gRPCHostApplicationType.Clipboard, AuthenticatedName = "viewer", Address = "localhost", ProcessId = viewer.ProcessId, DisplayName = "Viewer" });
            Assert.Equal(ActiveUserRecord.Services.RemoteControl, record().ActiveServices);

            await a.Daemon.Pha.FyiMedControlIdAsync(new FyiMedControlIdMessage { IsGuid = true, ControlIdGuid = Agent.Bytes(Guid.Empty) });
            Assert.Null(record());
        }

        [Fact]
        public async Task SettingsChangedRaisesTheHostsEvent()
        {
            int id = 0;
            EventHandler<ServiceHost.SettingsChangedEventArgs> changed = (s, e) => id = e.ID;
            a.Host.SettingsChangedEvent += changed;
            await a.Daemon.Pha.SettingsChangedAsync(new SettingsChangedMessage { DispID = (int)SettingsID.ShowPinPanel });
            a.Host.SettingsChangedEvent -= changed;

            Assert.Equal((int)SettingsID.ShowPinPanel, id);
        }

        [Fact]
        public async Task TestGatewayResultIsReportedWithItsCertificateError()
        {
            string protocol = null;
            int port = 0, hr = 0;
            ProxyCertError cert = null;
            PhaHostedService.OnTestGatewayConnectionReport report = (p, po, station, h, message, ce) => { protocol = p; port = po; hr = h; cert = ce; };
            a.Host.pha.TestGatewayConnectionReport += report;
            string certJson = PrxCertErrorJson.SerializeProxyCertError(new ProxyCertError { Error = 7, Action = CertErrorAction.Warn }).ToString();
            await a.Daemon.Pha.TestGatewayResultAsync(new TestGatewayMessage { Protocol = "SSL:2303", Gateway = "gw", HResult = HRESULT.E_FAIL, Message = "untrusted", CertErrorJson = certJson });
            a.Host.pha.TestGatewayConnectionReport -= report;

            Assert.Equal("SSL", protocol);
            Assert.Equal(2303, port);
            Assert.Equal(HRESULT.E_FAIL, hr);
            Assert.Equal(7, cert.Error);
            Assert.Equal(CertErrorAction.Warn, cert.Action);
        }

        [Fact]
        public async Task StatusReportingProgressIsRaisedAndKeptAtTheDaemon()
        {
            ReportingModuleEventCode code = ReportingModuleEventCode.idle;
            string info = null;
            PhaHostedService.OnStatusReportingProgress progress = (c, i) => { code = c; info = i; };
            a.Host.pha.StatusReportingProgressEvent += progress;
            await a.Daemon.ReportProgress("Root", (int)ReportingModuleEventCode.connectto_result, "gw connected");
            a.Host.pha.StatusReportingProgressEvent -= progress;
            StatusReportingMessage last = await a.Host.pha.LastStatusReportingProgress("Root");

            Assert.Equal(ReportingModuleEventCode.connectto_result, code);
            Assert.Equal("gw connected", info);
            Assert.Equal((int)ReportingModuleEventCode.connectto_result, last.EventCode);
        }

        [Fact]
        public async Task PlatformInfoGivesTheOSAndHostVersions()
        {
            PlatformInfoMessage info = await a.Daemon.Pha.PlatformInfoAsync(new Empty());
            Version version = Proxy.Mono.Utility.PrxConfig.Global.Version;

            Assert.Equal(Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.PlatformVersionAsString, info.OSVersion);
            Assert.NotEmpty(info.OSVersion);
            Assert.Equal(new Version(version.Major, version.Minor, version.Build), new Version(info.HostVerMajor, info.HostVerMinor, info.HostVerBuild));
        }
    }
}
