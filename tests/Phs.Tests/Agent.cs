using Google.Protobuf;
using PhdDaemon;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxClipboard;
using Proxy.Mono.Host.PhServer;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Transport.PrxNetClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Phs.Tests
{
    /// <summary>
    /// The agent's window side as AppController joins it: viewers go to ActiveUsers, contexts to
    /// the SettingsContextManager; the user answers permission prompts with Answer.
    /// </summary>
    public class TestHostUI : IHostUI, IHostUIEx
    {
        public bool Answer;
        public readonly List<string> Notifications = new List<string>();
        public event EventHandler<PermissionGrantedEventArgs> PermissionGrantedEvent;
        public bool ScreenIsAsleep { get; set; }

        public void RequestPermissionToConnect(string Application, IHostApplication AppInstance, string Gateway) { }

        public bool RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, IHostApplication AppInstance, string Gateway)
        {
            Task.Run(() => PermissionGrantedEvent?.Invoke(this, new PermissionGrantedEventArgs(Answer)));
            return true;
        }

        public void UserNotification(string Title, string Text) { Notifications.Add(Title + ": " + Text); }
        public void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, HostApplicationType ApplicationType) { ActiveUsers.Instance.ViewerEnteredJoint(Viewer, Gateway, ApplicationType); }
        public void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, HostApplicationType ApplicationType) { ActiveUsers.Instance.ViewerLeftJoint(Viewer, Gateway, ApplicationType); }
        public void FyiMedControlId(WireProtocolFyiControlIdEventArgs ev) { ActiveUsers.Instance.FyiMedControlId(ev); }
        public void ClientApplicationDisconnected(HostApplicationType ApplicationType, string AuthenticatedName, string Address, Guid ProcessId, string DisplayName) { ActiveUsers.Instance.ClientApplicationDisconnected(ApplicationType, AuthenticatedName, Address, ProcessId, DisplayName); }
        public void SettingsContextAdded(string Context, string WorkstationID, string HostPIN) { SettingsContextManager.Instance.LoadSettingsContext(Context, null, WorkstationID, HostPIN); }
        public void SettingsContextDeleted(string Context) { SettingsContextManager.Instance.UnloadSettingsContext(Context); }
        public void SettingsContextChanged(string Context, int ID) { }
    }

    /// <summary>
    /// The daemon stand-in and an agent (ServiceHost) registered with it over gRPC.
    /// </summary>
    public class Agent : IAsyncLifetime
    {
        public readonly Daemon Daemon = new Daemon();
        public readonly TestHostUI UI = new TestHostUI();
        public readonly ClipboardServicesForPha Clipboard = new ClipboardServicesForPha();
        public ServiceHost Host;

        public async Task InitializeAsync()
        {
            Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = new Proxy.Mono.Utility.PrxPlatformInfo.PrxPlatformInfoMac();
            Settings.Instance.InitializePlatform(HostServerPlatform.Mac);
            Settings.Instance.InitializeMode(HostServerMode.Root);
            HostModuleState.Instance.ServerMode = HostServerMode.Root;
            await Daemon.StartAsync();
            ServiceHost.PhdAddress = Daemon.Address;
            Host = new ServiceHost(UI, Clipboard);
            Clipboard.Renderer = Host.phcla.RenderData;
            Clipboard.ContentsChanged += async () => await Host.phcla.ClipboardContentsChanged();
            await Host.Start(CancellationToken.None);
        }

        public async Task DisposeAsync()
        {
            await Host.Stop(CancellationToken.None);
            await Daemon.StopAsync();
        }

        public static ByteString Bytes(Guid g)
        {
            return ByteString.CopyFrom(g.ToByteArray());
        }

        /// <summary>
        /// Waits up to ten seconds for what the other side does after a call returns.
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            Assert.True(SpinWait.SpinUntil(done, TimeSpan.FromSeconds(10)));
        }
    }

    [CollectionDefinition("Agent")]
    public class AgentCollection : ICollectionFixture<Agent>
    {
    }
}
