/*
 * Initializes the transports, limiting WebSockets, SSL and the TLS upgrade provider to TLS 1.2 and
 * calling the TCP transport with no protocol argument. The client application then gets a crypto
 * factory built from the native Diffie-Hellman factory and a Windows SSPI provider factory, and
 * the interoperability id list is set to just 2.
 */
using System.Security.Authentication;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    public static class TransportState
    {
        public static void TransportInit()
        {
            Mono.Transport.TransportWebSockets.TransportWebSockets.Initialize(SslProtocols.Tls12);
            Mono.Transport.TransportTCP.TransportTCP.Initialize();

            //Transport ssl
            Mono.Transport.TransportSSL.TransportSSL.Initialize(SslProtocols.Tls12);
            Mono.Transport.TransportSSL.TlsUpgradeProvider.Initialize(SslProtocols.Tls12);

            Mono.Transport.PrxNetClient.ClientApplication.CryptoV6Factory =
                new Mono.Transport.Security.CryptoV6Factory(
                    new DiffieHellmanFactoryImpl(),
                    new Mono.Transport.Security.SSPIProviderWindowsFactory());

            Mono.Transport.PrxNetClient.ClientApplication.InteroperabilityIds = new ushort[] { 2 };
        }
    }
}
