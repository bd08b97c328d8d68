// Does the Mac agent's part (what 027's AppController does with Phs.ServiceHost), with a console in
// place of its AppKit windows, against the host daemon stand-in: the agent starts its services and
// registers, loads its settings, then the daemon makes each of its calls to the agent and the agent
// each of its calls to the daemon. Answer the permission prompt with y (anything else denies).
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Phd;
using PhdDaemon;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxClipboard;
using Proxy.Mono.Host.PhServer;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Transport.PrxNetClient;

class Program
{
    static async Task Main()
    {
        // The agent's configuration store and platform information, as AppController sets them.
        Proxy.Mono.Utility.PrxConfig.Global.Handler = new Proxy.Mono.Utility.PrxConfig.PrxConfigMacOnDisk("hostservice.settings.config", "com.brisarix", "", true, 4);
        Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = new Proxy.Mono.Utility.PrxPlatformInfo.PrxPlatformInfoMac();
        HostModuleState.Instance.ServerPlatform = HostServerPlatform.Mac;
        HostModuleState.Instance.ServerMode = HostServerMode.Root;
        Settings.Instance.InitializePlatform(HostServerPlatform.Mac);
        Settings.Instance.InitializeMode(HostServerMode.Root);

        var daemon = new Daemon();
        await daemon.StartAsync();
        Phs.ServiceHost.PhdAddress = daemon.Address;

        var clipboard = new ClipboardServicesForPha();
        var services = new Phs.ServiceHost(new ConsoleHostUI(), clipboard);
        clipboard.Renderer = services.phcla.RenderData;
        clipboard.ContentsChanged += async () => await services.phcla.ClipboardContentsChanged();
        services.StatusUpdateEvent += (s, e) => Console.WriteLine("Status: sharing {0}, waiting {1}, reporting {2}", services.Sharing, services.Waiting, services.Reporting);
        services.SettingsChangedEvent += (s, e) => Console.WriteLine("Settings changed at the daemon: {0}", (SettingsID)e.ID);
        services.pha.StatusReportingProgressEvent += (code, info) => Console.WriteLine("Status reporting: {0} {1}", code, info);
        services.pha.TestGatewayConnectionReport += (protocol, port, station, hr, message, cert) =>
            Console.WriteLine("Gateway test {0}:{1} {2}: 0x{3:X8} {4}", protocol, port, station, hr, message);
        await services.Start(CancellationToken.None);
        Console.WriteLine("Agent registered with the daemon at {0}, serving on {1}", daemon.Address, services.Socket);

        // RunAfterStart: the identity and settings of the agent's context.
        SessionParameters parms = await services.pha.GetSessionParameters("Root");
        Settings.Instance.InitHostPIN(parms.HostPIN);
        Settings.Instance.InitWorkstationID(parms.WorkstationID);
        Settings.Instance.LoadSettingsInternal("Root", (await services.pha.GetSettingsJson("Root")).Settings, false);
        Console.WriteLine("Session: workstation {0}, station {1}", parms.WorkstationID, parms.Station);

        // The daemon's calls to the agent.
        await daemon.Pha.StatusUpdateAsync(new StatusUpdateMessage { State = gRPCHostState.HostStateRunning, Sharing = gRPCSharingState.SharingStateSharing, Reporting = gRPCStatusReportingState.StatusReportingRunning });
        await daemon.Pha.RequestPermissionToConnectAsync(new PermissionToConnectMessage { Application = "Remote Control", Gateway = "gateway", Permission = 2, Timeoutsecs = 20 });
        await WaitFor(() => !daemon.PermissionAnswers.IsEmpty, 25);
        Console.WriteLine("Permission answer at the daemon: {0}", daemon.PermissionAnswers.TryPeek(out var answer) && answer.Granted ? "granted" : "denied");
        await daemon.Pha.UserNotificationAsync(new UserNotificationMessage { Title = "Host", Text = "A viewer is connecting" });
        Console.WriteLine("Screen asleep: {0}", (await daemon.Pha.IsScreenAsleepAsync(new Empty())).Value);
        var viewer = new ViewerJointMessage { Gateway = "gateway", AppIdIsGuid = true, AppIdGuid = Bytes(Guid.NewGuid()), WksId = Bytes(Guid.NewGuid()), ProcessId = Bytes(Guid.NewGuid()), DisplayName = "Viewer", AuthenticatedName = "viewer", Protocol = "TCP", Address = "localhost", AppType = gRPCHostApplicationType.Terminal };
        await daemon.Pha.ViewerEnteredJointAsync(viewer);
        await daemon.Pha.FyiMedControlIdAsync(new FyiMedControlIdMessage { IsGuid = true, ControlIdGuid = viewer.AppIdGuid });
        Console.WriteLine("Active users: {0}, in control: {1}", ActiveUsers.Instance.Records.Count, ActiveUsers.Instance.Records[0].ActiveServices);
        await daemon.Pha.FyiMedControlIdAsync(new FyiMedControlIdMessage { IsGuid = true, ControlIdGuid = Bytes(Guid.Empty) });
        await daemon.Pha.ViewerLeftJointAsync(viewer);
        await daemon.Pha.ClientApplicationDisconnectedAsync(new ClientApplicationDisconnectedMessage { AppType = gRPCHostApplicationType.Terminal, AuthenticatedName = "viewer", Address = "localhost", ProcessId = viewer.ProcessId, DisplayName = "Viewer" });
        Console.WriteLine("Active users: {0}", ActiveUsers.Instance.Records.Count);
        await daemon.Pha.SettingsChangedAsync(new SettingsChangedMessage { DispID = (int)SettingsID.StationName });
        await daemon.ReportProgress("Root", (int)ReportingModuleEventCode.connectto, "gateway");
        PlatformInfoMessage platform = await daemon.Pha.PlatformInfoAsync(new Empty());
        Console.WriteLine("Agent platform: {0}, version {1}.{2}.{3}", platform.OSVersion, platform.HostVerMajor, platform.HostVerMinor, platform.HostVerBuild);

        // Screen capture through the capture stand-in.
        var profile = new gRPCCapturingProfile { Profile = new gRPCUserModeProfile { Key = "default", Description = "Default", ImageType = 1, ImageQuality = 80 } };
        await daemon.Phs.OnConstructionAsync(new PhsServiceConstructMessage { ScreenBufferSize = 4096 });
        Console.WriteLine("Capture started: {0}", (await daemon.Phs.BeginDisplayCaptureAsync(new BeginDisplayCaptureMessage { Profile = profile, WakeScreen = true })).Scode);
        Console.WriteLine("Capture protocol: {0}", (await daemon.Phs.ActualProtocolAsync(new Empty())).Protocol);
        ScreenDataMessage frame = await daemon.Phs.ReadScreenDataAsync(new ScreenDataRequest { BufferSize = 8192 });
        Console.WriteLine("Screen data: {0}, {1} bytes", frame.Opcode, frame.Size);
        await daemon.Phs.ProcessMessageAsync(new ProcessDisplayCaptureMessage { Buffer = ByteString.CopyFrom(1, 1, 0, 0x2a), Shift = 0, Size = 4, HeaderSize = 3 });
        await daemon.Phs.RefreshCapturingProfileAsync(profile);
        await daemon.Phs.RefreshDisplayCaptureAsync(new Empty());
        Console.WriteLine("Capture profile: {0}", (await daemon.Phs.CurrentCapturingProfileAsync(new Empty())).Profile.Description);
        await daemon.Phs.StopDisplayCaptureAsync(new Empty());
        Console.WriteLine("Capture error after stop: {0}", (await daemon.Phs.LastErrorAsync(new Empty())).Result);

        // The clipboard: a local copy goes to the daemon, the viewer's clipboard is pasted here.
        await daemon.PhCla.EnableContentsChangedEventsAsync(new BoolValue { Value = true });
        clipboard.Copy("public.utf8-plain-text", System.Text.Encoding.UTF8.GetBytes("copied on the host"));
        gRPCDataObject local = await daemon.PhCla.CaptureLocalClipboardAsync(new Empty());
        Console.WriteLine("Local clipboard: {0}", local.Formats[0].Data.ToStringUtf8());
        daemon.RemoteClipboard["public.utf8-plain-text"] = System.Text.Encoding.UTF8.GetBytes("copied at the viewer");
        var remote = new gRPCDataObject();
        remote.Formats.Add(new gRPCFormatEtc { Format = 13, Name = "public.utf8-plain-text", Aspect = 1, Tymed = 1, Index = -1 });
        await daemon.PhCla.DelayRenderDataObjectAsync(remote);
        Console.WriteLine("Pasted: {0}", System.Text.Encoding.UTF8.GetString(await clipboard.Paste("public.utf8-plain-text")));
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "a file sent to the viewer");
        Console.WriteLine("File size: {0}", (await daemon.PhCla.GetFileSystemInfoAsync(new StringValue { Value = file })).Length);
        gRPCFileStream stream = await daemon.PhCla.GetReadStreamForFileAsync(new StringValue { Value = file });
        FileDataMessage data = await daemon.PhCla.ReadFromFileStreamAsync(new FileStreamReadMessage { Stream = stream, BufferSize = 1024 });
        Console.WriteLine("File read: {0}", data.Data.Span.Slice(0, data.Size).ToArray().Length);
        await daemon.PhCla.CloseFileStreamAsync(stream);
        File.Delete(file);

        // The agent's other calls to the daemon.
        await services.pha.PutSettingsJson("Root", Settings.Instance.SaveSettingsInternal("Root", true));
        Console.WriteLine("Context loaded: {0}", await services.pha.LoadSettingsContext("https://console.example", "{}"));
        Console.WriteLine("Contexts at the agent: {0}", SettingsContextManager.Instance.GetAllContexts().Count);
        await services.pha.UnloadSettingsContext("https://console.example");
        Console.WriteLine("Station name: {0}", await services.pha.GetStationNameEvaluated("Root"));
        await services.pha.ResendHostStatusToGateways();
        await services.pha.SystemSuspend();
        await services.pha.SystemResume();
        await services.pha.TestGateway("TCP", new Uri(daemon.Address).Port, "localhost");
        await Task.Delay(500);
        await services.pha.CancelTestGateway();
        Console.WriteLine("Last progress: {0}", (await services.pha.LastStatusReportingProgress("Root")).Info);
        await services.phs.TerminateConnection(-1978858746);
        await services.pha.ExitHost();
        Console.WriteLine("At the daemon: {0} resend(s), {1} clipboard change(s), terminated {2}, exit {3}",
            daemon.StatusResends, daemon.ClipboardChanges, daemon.TerminatedConnections.Count, daemon.ExitRequested);

        await services.Stop(CancellationToken.None);
        await daemon.StopAsync();
    }

    static ByteString Bytes(Guid g)
    {
        return ByteString.CopyFrom(g.ToByteArray());
    }

    static async Task WaitFor(Func<bool> done, int seconds)
    {
        for (int i = 0; i < seconds * 10 && !done(); i++)
            await Task.Delay(100);
    }

    /// <summary>
    /// The agent's user interface on the console, joined to the host's records as AppController
    /// joins its windows.
    /// </summary>
    class ConsoleHostUI : IHostUI, IHostUIEx
    {
        public event EventHandler<PermissionGrantedEventArgs> PermissionGrantedEvent;
        public bool ScreenIsAsleep { get; set; }

        public void RequestPermissionToConnect(string Application, IHostApplication AppInstance, string Gateway)
        {
        }

        public bool RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, IHostApplication AppInstance, string Gateway)
        {
            Console.Write("Allow {0} from {1}? [y/N, {2} s] ", Application, Gateway, Timeoutsecs);
            Task<string> answer = Task.Run(Console.ReadLine);
            _ = Task.Run(() =>
            {
                bool granted = answer.Wait(Timeoutsecs * 1000) && answer.Result?.Trim() == "y";
                Console.WriteLine(granted ? "granted" : "denied");
                PermissionGrantedEvent?.Invoke(this, new PermissionGrantedEventArgs(granted));
            });
            return true;
        }

        public void UserNotification(string Title, string Text)
        {
            Console.WriteLine("Notification: {0}: {1}", Title, Text);
        }

        public void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, HostApplicationType ApplicationType)
        {
            ActiveUsers.Instance.ViewerEnteredJoint(Viewer, Gateway, ApplicationType);
        }

        public void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, HostApplicationType ApplicationType)
        {
            ActiveUsers.Instance.ViewerLeftJoint(Viewer, Gateway, ApplicationType);
        }

        public void FyiMedControlId(WireProtocolFyiControlIdEventArgs ev)
        {
            ActiveUsers.Instance.FyiMedControlId(ev);
        }

        public void ClientApplicationDisconnected(HostApplicationType ApplicationType, string AuthenticatedName, string Address, Guid ProcessId, string DisplayName)
        {
            ActiveUsers.Instance.ClientApplicationDisconnected(ApplicationType, AuthenticatedName, Address, ProcessId, DisplayName);
        }

        public void SettingsContextAdded(string Context, string WorkstationID, string HostPIN)
        {
            SettingsContextManager.Instance.LoadSettingsContext(Context, null, WorkstationID, HostPIN);
        }

        public void SettingsContextDeleted(string Context)
        {
            SettingsContextManager.Instance.UnloadSettingsContext(Context);
        }

        public void SettingsContextChanged(string Context, int ID)
        {
        }
    }
}
