// Stand-in for the host daemon (Phd), the macOS service that runs the host and that the agents
// (Pha) connect to; it is not in the repository. It serves PhdService and PhClsService on a
// loopback port, keeps each settings context's settings (Proxy.Mono.Host.PhSettings) and answers
// the agent's calls from them, tests a gateway with a TCP connect, keeps what the agent sent
// (permission answers, terminated connections, suspend, exit, clipboard changes) for its caller to
// read, and renders clipboard formats from RemoteClipboard, the viewer's clipboard. It calls the
// registered agent back for the settings contexts it adds and deletes, the gateway tests and the
// progress reports; Pha, Phs and PhCla let its caller make the agent's other calls.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Phd;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxConfig;

namespace PhdDaemon
{
    public class Daemon
    {
        private readonly Dictionary<string, Settings> contexts_ = new Dictionary<string, Settings>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, StatusReportingMessage> progress_ = new ConcurrentDictionary<string, StatusReportingMessage>(StringComparer.OrdinalIgnoreCase);
        private WebApplication server_;
        private GrpcChannel agentChannel_;
        private CancellationTokenSource gatewayTest_;

        public string Address { get; private set; }
        public AgentRegistration Agent { get; private set; }
        public PhaService.PhaServiceClient Pha { get; private set; }
        public PhsService.PhsServiceClient Phs { get; private set; }
        public PhClaService.PhClaServiceClient PhCla { get; private set; }

        public ConcurrentQueue<PermissionToConnectMessage> PermissionAnswers { get; } = new ConcurrentQueue<PermissionToConnectMessage>();
        public ConcurrentQueue<int> TerminatedConnections { get; } = new ConcurrentQueue<int>();
        public ConcurrentDictionary<string, byte[]> RemoteClipboard { get; } = new ConcurrentDictionary<string, byte[]>();
        public int StatusResends;
        public int ClipboardChanges;
        public int GatewayTestsCancelled;
        public bool Suspended { get; internal set; }
        public bool ExitRequested { get; internal set; }

        /// <summary>
        /// Starts serving on the loopback port (0: any free port); Address tells where.
        /// </summary>
        public async Task StartAsync(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
                options.Listen(IPAddress.Loopback, port, listen => listen.Protocols = HttpProtocols.Http2));
            builder.Services.AddGrpc();
            builder.Services.AddSingleton(this);
            server_ = builder.Build();
            server_.MapGrpcService<PhdServiceImpl>();
            server_.MapGrpcService<PhClsServiceImpl>();
            await server_.StartAsync();
            Address = server_.Urls.First();
        }

        public async Task StopAsync()
        {
            agentChannel_?.Dispose();
            if (server_ != null)
            {
                await server_.StopAsync();
                await server_.DisposeAsync();
                server_ = null;
            }
        }

        /// <summary>
        /// A progress report of the status reporting to the gateways: kept for the context and
        /// sent to the agent.
        /// </summary>
        public async Task ReportProgress(string context, int eventCode, string info)
        {
            var msg = new StatusReportingMessage { EventCode = eventCode, Info = info };
            progress_[context] = msg;
            await Pha.StatusReportingProgressAsync(msg);
        }

        internal HResult Register(AgentRegistration agent)
        {
            if (Agent == null || Agent.Socket != agent.Socket)
            {
                agentChannel_?.Dispose();
                string socket = agent.Socket;
                var handler = new SocketsHttpHandler
                {
                    ConnectCallback = async (context, ct) =>
                    {
                        var s = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                        await s.ConnectAsync(new UnixDomainSocketEndPoint(socket), ct);
                        return new NetworkStream(s, true);
                    }
                };
                agentChannel_ = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
                {
                    HttpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) }
                });
                Pha = new PhaService.PhaServiceClient(agentChannel_);
                Phs = new PhsService.PhsServiceClient(agentChannel_);
                PhCla = new PhClaService.PhClaServiceClient(agentChannel_);
            }
            Agent = agent;
            return new HResult { Scode = HRESULT.S_OK };
        }

        /// <summary>
        /// The settings of a context, made with the machine's identity when first named.
        /// </summary>
        internal Settings Context(string name, bool fresh = false)
        {
            lock (contexts_)
            {
                Settings s;
                if (fresh || !contexts_.TryGetValue(name ?? "", out s))
                {
                    s = new Settings();
                    s.InitializePlatform(HostServerPlatform.Macintosh);
                    s.InitializeMode(name == "Root" ? HostServerMode.Root : HostServerMode.HostOnDemand);
                    s.InitWorkstationID(WorkstationConfig.Instance.WorkstationId.ToString("B"));
                    s.InitHostPIN(WorkstationConfig.Instance.HostPIN);
                    contexts_[name ?? ""] = s;
                }
                return s;
            }
        }

        internal bool Unload(string name)
        {
            lock (contexts_)
                return contexts_.Remove(name ?? "");
        }

        internal StatusReportingMessage LastProgress(string context)
        {
            return progress_.TryGetValue(context ?? "", out var msg) ? msg : new StatusReportingMessage { EventCode = 0, Info = "" };
        }

        /// <summary>
        /// Tests the gateway with a TCP connect to its port and sends the result to the agent,
        /// unless the test is cancelled first.
        /// </summary>
        internal void TestGateway(TestGatewayMessage test)
        {
            var cancel = new CancellationTokenSource();
            Interlocked.Exchange(ref gatewayTest_, cancel)?.Cancel();
            int port = new ProtocolAndPort(test.Protocol).Port;
            _ = Task.Run(async () =>
            {
                var result = new TestGatewayMessage { Protocol = test.Protocol, Gateway = test.Gateway, CertErrorJson = "", Socket = test.Socket };
                try
                {
                    using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token))
                    using (var tcp = new TcpClient())
                    {
                        timeout.CancelAfter(TimeSpan.FromSeconds(10));
                        await tcp.ConnectAsync(test.Gateway, port, timeout.Token);
                    }
                    result.HResult = HRESULT.S_OK;
                    result.Message = "Connected";
                }
                catch (Exception e)
                {
                    result.HResult = HRESULT.E_FAIL;
                    result.Message = e.Message;
                }
                if (!cancel.IsCancellationRequested)
                    await Pha.TestGatewayResultAsync(result);
            });
        }

        internal void CancelTestGateway()
        {
            Interlocked.Increment(ref GatewayTestsCancelled);
            Interlocked.Exchange(ref gatewayTest_, null)?.Cancel();
        }
    }
}
