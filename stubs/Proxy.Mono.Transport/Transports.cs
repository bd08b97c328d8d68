// Stand-in for the transport's protocol layer: the registry of transports by protocol and the
// TCP, SSL and WebSocket transports. The stand-in transport opens a plain TCP stream to the
// given address and port (wrapped in SSL for SSL); the product's framing is not carried.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Utility.PrxCom;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public interface ITransport : IDisposable
    {
        Task<TransportConnectionAttributes> OpenAsync(TransportProtocols protocol, string address, int port, ProxyCertError certError,
            IProgress<NetSessionMgrDef.ProgressState> onProgress = null, CancellationToken cancellationToken = default(CancellationToken));
        void Close(bool Terminate = false);
        bool AllowUntrustedCertificate { get; set; }
        bool Connected { get; }
        Stream GetStream();
        TransportProtocols TransportProtocol { get; }
        bool NeedFlush { get; }
        bool FlushAfterEveryWrite { get; set; }
        bool TrustedSSLCertificate { get; set; }
        string SecurityLevelString { get; }
    }

    public interface ITransportFactory
    {
        ITransport Create(TransportProtocols protocol);
    }

    public class PeerAddress
    {
        public string Name { get; set; }
        public int Port { get; set; }
    }

    public class PeerConnection
    {
        public TransportProtocols Protocol { get; set; }
        public PeerAddress Address { get; set; }
    }

    public class TransportConnectionAttributes
    {
        public TransportConnectionAttributes(PeerConnection connection, ProxyCertError certError)
        {
            Connection = connection;
            CertError = certError;
        }

        public PeerConnection Connection { get; private set; }
        public ProxyCertError CertError { get; private set; }
    }

    public class TransportManager
    {
        private static readonly TransportManager instance = new TransportManager();
        private readonly Dictionary<TransportProtocols, ITransportFactory> factories = new Dictionary<TransportProtocols, ITransportFactory>();

        public static TransportManager Instance
        {
            get { return instance; }
        }

        public void RegisterTransportFactory(TransportProtocols protocol, ITransportFactory factory)
        {
            lock (factories)
                factories[protocol] = factory;
        }

        public ITransport Create(TransportProtocols protocol)
        {
            ITransportFactory factory;
            lock (factories)
            {
                if (!factories.TryGetValue(protocol, out factory))
                    throw new UnknownProtocolException();
            }
            return factory.Create(protocol);
        }
    }

    internal class TcpTransportFactory : ITransportFactory
    {
        private readonly SslProtocols sslProtocols;

        public TcpTransportFactory(SslProtocols sslProtocols)
        {
            this.sslProtocols = sslProtocols;
        }

        public ITransport Create(TransportProtocols protocol)
        {
            return new TcpTransport(protocol, sslProtocols);
        }
    }

    internal class TcpTransport : ITransport
    {
        private readonly SslProtocols sslProtocols;
        private TcpClient client;
        private Stream stream;

        public TcpTransport(TransportProtocols protocol, SslProtocols sslProtocols)
        {
            TransportProtocol = protocol;
            this.sslProtocols = sslProtocols;
        }

        public async Task<TransportConnectionAttributes> OpenAsync(TransportProtocols protocol, string address, int port, ProxyCertError certError,
            IProgress<NetSessionMgrDef.ProgressState> onProgress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            onProgress?.Report(NetSessionMgrDef.ProgressState.Connecting);
            client = new TcpClient();
            await client.ConnectAsync(address, port).ConfigureAwait(false);
            stream = client.GetStream();
            if (protocol == TransportProtocols.SSL)
            {
                var ssl = new SslStream(stream, false, (s, c, ch, errors) => errors == SslPolicyErrors.None || AllowUntrustedCertificate);
                await ssl.AuthenticateAsClientAsync(address, null, sslProtocols, false).ConfigureAwait(false);
                stream = ssl;
            }
            onProgress?.Report(NetSessionMgrDef.ProgressState.Connected);
            return new TransportConnectionAttributes(new PeerConnection { Protocol = protocol, Address = new PeerAddress { Name = address, Port = port } }, null);
        }

        public void Close(bool Terminate = false)
        {
            stream?.Dispose();
            client?.Dispose();
        }

        public void Dispose()
        {
            Close();
        }

        public bool AllowUntrustedCertificate { get; set; }
        public bool Connected { get { return client != null && client.Connected; } }
        public Stream GetStream() { return stream; }
        public TransportProtocols TransportProtocol { get; private set; }
        public bool NeedFlush { get { return false; } }
        public bool FlushAfterEveryWrite { get; set; }
        public bool TrustedSSLCertificate { get; set; }
        public string SecurityLevelString { get { return stream is SslStream ? "SSL" : "None"; } }
    }
}

namespace Proxy.Mono.Transport.TransportTCP
{
    public static class TransportTCP
    {
        public static void Initialize()
        {
            TransportManager.Instance.RegisterTransportFactory(TransportProtocols.TCP, new TcpTransportFactory(SslProtocols.None));
        }
    }
}

namespace Proxy.Mono.Transport.TransportSSL
{
    public static class TransportSSL
    {
        public static void Initialize(SslProtocols protocols = SslProtocols.None)
        {
            TransportManager.Instance.RegisterTransportFactory(TransportProtocols.SSL, new TcpTransportFactory(protocols));
        }
    }

    /// <summary>
    /// Upgrading a connection to TLS is part of the SSL transport here.
    /// </summary>
    public static class TlsUpgradeProvider
    {
        public static SslProtocols Protocols { get; private set; }

        public static void Initialize(SslProtocols protocols = SslProtocols.None)
        {
            Protocols = protocols;
        }
    }
}

namespace Proxy.Mono.Transport.TransportWebSockets
{
    public static class TransportWebSockets
    {
        public static void Initialize(SslProtocols protocols = SslProtocols.None)
        {
            TransportManager.Instance.RegisterTransportFactory(TransportProtocols.WebSocket, new TcpTransportFactory(protocols));
        }
    }
}

namespace Proxy.Mono.Transport.Security
{
    public interface IDiffieHellmanPrx : IDisposable
    {
        bool Init(byte[] p, byte[] g, int l);
        byte[] CreateKeyExchange();
        byte[] DecryptKeyExchange(byte[] keyEx);
    }

    public interface IDiffieHellmanPrxFactory
    {
        IDiffieHellmanPrx Create();
    }

    public interface ICryptoV6
    {
        IDiffieHellmanPrxFactory DiffieHellmanFactory { get; }
    }

    public interface ICryptoV6Factory
    {
        ICryptoV6 Create();
    }

    /// <summary>
    /// The connection cryptography: it carries the key-exchange implementation of the platform.
    /// </summary>
    public class CryptoV6 : ICryptoV6
    {
        public CryptoV6(IDiffieHellmanPrxFactory diffieHellmanFactory, object sspiProviderFactory)
        {
            DiffieHellmanFactory = diffieHellmanFactory;
            SspiProviderFactory = sspiProviderFactory;
        }

        public IDiffieHellmanPrxFactory DiffieHellmanFactory { get; private set; }
        public object SspiProviderFactory { get; private set; }
    }

    /// <summary>
    /// The factory of Windows' SSPI (integrated sign-on) providers that a connection's
    /// cryptography may carry; the stand-in transport signs on with user name and password only,
    /// so it makes none.
    /// </summary>
    public class SSPIProviderWindowsFactory
    {
    }

    public class CryptoV6Factory : ICryptoV6Factory
    {
        private readonly IDiffieHellmanPrxFactory diffieHellmanFactory;
        private readonly object sspiProviderFactory;

        public CryptoV6Factory(IDiffieHellmanPrxFactory diffieHellmanFactory, object sspiProviderFactory)
        {
            this.diffieHellmanFactory = diffieHellmanFactory;
            this.sspiProviderFactory = sspiProviderFactory;
        }

        public ICryptoV6 Create()
        {
            return new CryptoV6(diffieHellmanFactory, sspiProviderFactory);
        }
    }
}

namespace Proxy.Mono.Common.PrxClipboard
{
    /// <summary>
    /// The clipboard application of the transport: it shares the platform's clipboard with
    /// viewers over clipboard connections, which the stand-in does not carry.
    /// </summary>
    public class ClipboardServer
    {
        private static readonly ClipboardServer instance = new ClipboardServer();

        public static ClipboardServer Instance
        {
            get { return instance; }
        }

        public ClipboardServices Services { get; private set; }
        public bool Running { get; private set; }

        public void Init(ClipboardServices services = null)
        {
            Services = services;
        }

        public void Start()
        {
            Running = true;
        }

        public void Stop()
        {
            Running = false;
            Services?.StopClipboard();
        }
    }
}
