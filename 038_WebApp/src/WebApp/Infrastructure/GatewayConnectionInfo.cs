/*
 * Immutable holder for a gateway connection's protocol, port and specifier string, all set once
 * through the constructor.
 */
namespace WebApp.Infrastructure
{
    public class GatewayConnectionInfo
    {
        public GatewayConnectionInfo(string _prot, long _port, string _specifier)
        {
            Protocol = _prot;
            Port = _port;
            Specifier = _specifier;
        }

        public string Protocol { get; }
        public long Port { get; }
        public string Specifier { get; }
    }
}
