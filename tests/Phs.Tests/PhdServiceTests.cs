using System.Net;
using System.Net.Sockets;
using Phd;
using PhdDaemon;
using Proxy.Mono.Common.PrxClipboard;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Utility.PrxCom;
using Xunit;

namespace Phs.Tests
{
    /// <summary>
    /// The agent's calls to the daemon's PhdService through the client wrappers.
    /// </summary>
    [Collection("Agent")]
    public class PhdServiceTests
    {
        private readonly Agent a;

        public PhdServiceTests(Agent agent)
        {
            a = agent;
        }

        [Fact]
        public async Task SessionParametersAndSettingsComeFromTheDaemon()
        {
            SessionParameters parms = await a.Host.pha.GetSessionParameters("Root");
            Assert.Equal(Proxy.Mono.Utility.PrxConfig.WorkstationConfig.Instance.WorkstationId.ToString("B"), parms.WorkstationID);

            var mine = new Settings();
            mine.InitializePlatform(Proxy.Mono.Common.Host.HostServerPlatform.Mac);
            mine.LoadSettingsInternal("Root", (await a.Host.pha.GetSettingsJson("Root")).Settings, false);
            mine.StationName = "Station of %NAME%";
            await a.Host.pha.PutSettingsJson("Root", mine.SaveSettingsInternal("Root", true));

            Assert.Contains("\"Station of %NAME%\"", (await a.Host.pha.GetSettingsJson("Root")).Settings);
            Assert.Equal("Station of " + Environment.MachineName, await a.Host.pha.GetStationNameEvaluated("Root"));
        }

        [Fact]
        public async Task SettingsContextIsLoadedAndUnloadedAtBothEnds()
        {
            Assert.True(await a.Host.pha.LoadSettingsContext("https://console", "{\"stationName\":\"Console\"}"));
            Agent.WaitFor(() => SettingsContextManager.Instance.GetContext("https://console") != null);
            Assert.Equal((await a.Host.pha.GetSessionParameters("https://console")).WorkstationID, SettingsContextManager.Instance.GetContext("https://console").WorkstationID);
            Assert.Equal("Console", await a.Host.pha.GetStationNameEvaluated("https://console"));

            Assert.True(await a.Host.pha.UnloadSettingsContext("https://console"));
            Agent.WaitFor(() => SettingsContextManager.Instance.GetContext("https://console") == null);
            Assert.False(await a.Host.pha.LoadSettingsContext("https://console", "not json"));
        }

        [Fact]
        public async Task HostControlCallsReachTheDaemon()
        {
            int resends = a.Daemon.StatusResends;
            await a.Host.pha.ResendHostStatusToGateways();
            await a.Host.pha.SystemSuspend();
            Assert.True(a.Daemon.Suspended);
            await a.Host.pha.SystemResume();
            Assert.False(a.Daemon.Suspended);
            await a.Host.pha.SetActiveAgent();
            Assert.True(a.Daemon.Agent.Isactive);
            HResult terminated = await a.Host.phs.TerminateConnection(-1978858746);
            await a.Host.pha.ExitHost();

            Assert.Equal(resends + 1, a.Daemon.StatusResends);
            Assert.Equal(0, terminated.Scode);
            Assert.Contains(-1978858746, a.Daemon.TerminatedConnections);
            Assert.True(a.Daemon.ExitRequested);
        }

        [Fact]
        public async Task GatewayTestReportsConnectAndFailure()
        {
            var results = new List<int>();
            PhaHostedService.OnTestGatewayConnectionReport report = (p, port, station, hr, message, cert) => { lock (results) results.Add(hr); };
            a.Host.pha.TestGatewayConnectionReport += report;
            var gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            int port = ((IPEndPoint)gateway.LocalEndpoint).Port;
            await a.Host.pha.TestGateway("TCP", port, "localhost");
            Agent.WaitFor(() => results.Count == 1);
            gateway.Stop();
            await a.Host.pha.TestGateway("TCP", port, "localhost");
            Agent.WaitFor(() => results.Count == 2);
            int cancelled = a.Daemon.GatewayTestsCancelled;
            await a.Host.pha.CancelTestGateway();
            a.Host.pha.TestGatewayConnectionReport -= report;

            Assert.Equal(HRESULT.S_OK, results[0]);
            Assert.True(HRESULT.FAILED(results[1]));
            Assert.Equal(cancelled + 1, a.Daemon.GatewayTestsCancelled);
        }

        [Fact]
        public async Task StatusCheckReportsTheDaemonGone()
        {
            var daemon = new Daemon();
            await daemon.StartAsync();
            string address = ServiceHost.PhdAddress;
            ServiceHost.PhdAddress = daemon.Address;
            var host = new ServiceHost(new TestHostUI(), new ClipboardServicesForPha());
            try
            {
                await host.Start(CancellationToken.None);
                Assert.True(host.Running);

                Task<StatusReportingMessage> check = host.pha.CheckStatusReportingProgress("Root");
                await daemon.StopAsync();
                Assert.Same(check, await Task.WhenAny(check, Task.Delay(10000)));
                Assert.Equal(-1, (await check).EventCode);

                await host.Stop(CancellationToken.None);
                await Assert.ThrowsAnyAsync<Exception>(() => host.Start(CancellationToken.None));
                Assert.False(host.Running);
                Assert.Equal(-1, host.RegistrationResult.Scode);
            }
            finally
            {
                ServiceHost.PhdAddress = address;
            }
        }
    }
}
