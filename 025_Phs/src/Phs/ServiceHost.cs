using Grpc.Net.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Phd;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxClipboard;
using Proxy.Mono.Utility.PrxCom;

namespace Phs
{
    /// <summary>
    /// The agent's end of its link with the host daemon (Phd). It owns the gRPC channel to the
    /// daemon and the agent's own gRPC server on a Unix socket (Socket), which serves PhaService,
    /// PhsService and PhClaService to the daemon. Start registers the socket with the daemon.
    /// pha, phs and phcla serve those calls and make the agent's calls to the daemon.
    /// </summary>
    public class ServiceHost
    {
        public class SettingsChangedEventArgs : EventArgs
        {
            public SettingsChangedEventArgs(int id)
            {
                ID = id;
            }

            public int ID { get; private set; }
        }

        private static int lastId_ = 0;
        private WebApplication server_ = null;
        private bool active_ = false;

        public readonly PhaHostedService pha;
        public readonly PhsHostedService phs;
        public readonly PhClaHostedService phcla;

        /// <summary>
        /// The daemon's gRPC address on this machine (a setting; the agent's start points it at
        /// its daemon).
        /// </summary>
        public static string PhdAddress { get; set; } = "http://localhost:50700";

        public ServiceHost(IHostUI hostUI, ClipboardServices clipboardServices)
        {
            Id = Interlocked.Increment(ref lastId_);
            HostUI = hostUI;
            ClipboardServices = clipboardServices;
            pha = new PhaHostedService(this);
            phs = new PhsHostedService(this);
            phcla = new PhClaHostedService(this);
            RegistrationResult = new HResult { Scode = -1 };
        }

        public int Id { get; private set; }
        public IHostUI HostUI { get; private set; }
        public ClipboardServices ClipboardServices { get; private set; }
        public GrpcChannel Channel { get; private set; }
        public string Socket { get; private set; }
        public bool Running { get; private set; }

        /// <summary>
        /// The daemon's refusal of the last registration; Scode -1 while none was refused.
        /// </summary>
        public HResult RegistrationResult { get; private set; }

        public bool Sharing
        {
            get { return pha.sharing_ == HostSharingState.Sharing; }
        }

        public bool Waiting
        {
            get { return pha.waiting_; }
        }

        public SystemStatusReporting Reporting
        {
            get { return (SystemStatusReporting)pha.reporting_; }
        }

        public event EventHandler StatusUpdateEvent;
        public event EventHandler<SettingsChangedEventArgs> SettingsChangedEvent;

        public void NotifyStatusUpdate()
        {
            StatusUpdateEvent?.Invoke(this, EventArgs.Empty);
        }

        public void NotifySettingsChanged(int id)
        {
            SettingsChangedEvent?.Invoke(this, new SettingsChangedEventArgs(id));
        }

        /// <summary>
        /// Whether this agent runs in the active session; the registration tells the daemon.
        /// </summary>
        public void SetActive(bool active)
        {
            active_ = active;
        }

        public Task StopDisplayCapture()
        {
            return phs.StopDisplayCapture();
        }

        /// <summary>
        /// Starts the agent's server, opens the channel to the daemon and registers with it.
        /// Throws when the daemon cannot be reached or refuses the agent (RegistrationResult).
        /// </summary>
        public async Task Start(CancellationToken ct)
        {
            RegistrationResult = new HResult { Scode = -1 };
            Socket = Path.Combine(Path.GetTempPath(), string.Format("pha-{0}-{1}.sock", Environment.ProcessId, Id));
            File.Delete(Socket);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
                options.ListenUnixSocket(Socket, listen => listen.Protocols = HttpProtocols.Http2));
            builder.Services.AddGrpc();
            builder.Services.AddSingleton(pha);
            builder.Services.AddSingleton(phs);
            builder.Services.AddSingleton(phcla);
            server_ = builder.Build();
            server_.MapGrpcService<PhaServiceImpl>();
            server_.MapGrpcService<PhsServiceImpl>();
            server_.MapGrpcService<PhClaServiceImpl>();

            try
            {
                await server_.StartAsync(ct);
                Channel = GrpcChannel.ForAddress(PhdAddress);
                var client = new PhdService.PhdServiceClient(Channel);
                HResult reply = await client.SetActiveAgentAsync(new AgentRegistration
                {
                    Socket = Socket,
                    Pid = Environment.ProcessId,
                    User = Environment.UserName,
                    Isactive = active_,
                    Context = HostModuleState.Instance.ServerMode != HostServerMode.Root ? (HostModuleState.Instance.WebConsoleURL ?? "") : "Root"
                }, null, DateTime.UtcNow.AddSeconds(5), ct);
                if (HRESULT.FAILED(reply.Scode))
                {
                    RegistrationResult = reply;
                    throw new InvalidOperationException(string.Format("Phd refused the agent: 0x{0:X8}", reply.Scode));
                }
                Proxy.Debug.Log.WriteInfo("ServiceHost[{0}] started on {1}, registered with {2}", Id, Socket, PhdAddress);
                Running = true;
            }
            catch
            {
                await Stop(ct);
                throw;
            }
        }

        public async Task Stop(CancellationToken ct)
        {
            Running = false;
            if (server_ != null)
            {
                await server_.StopAsync(ct);
                await server_.DisposeAsync();
                server_ = null;
            }
            Channel?.Dispose();
            if (Socket != null)
                File.Delete(Socket);
            Proxy.Debug.Log.WriteInfo("ServiceHost[{0}] stopped", Id);
        }
    }
}
