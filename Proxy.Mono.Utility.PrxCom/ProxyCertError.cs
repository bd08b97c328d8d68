using System;

namespace Proxy.Mono.Utility.PrxCom
{
    /// <summary>
    /// What to do about a gateway certificate that failed validation.
    /// </summary>
    public enum CertErrorAction
    {
        Reject = 0,
        Allow = 1,
        Any = 2,
        Warn = 3,
        Always = 4
    }

    /// <summary>
    /// The certificate a gateway presented.
    /// </summary>
    public class ProxyCertificate
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A certificate validation error, the certificate and the action chosen for it.
    /// </summary>
    public class ProxyCertError
    {
        public int Error { get; set; }
        public CertErrorAction Action { get; set; }
        public ProxyCertificate Cert { get; set; }
    }

    /// <summary>
    /// A protocol and port carried as one string, "protocol:port" (no port reads as 0).
    /// </summary>
    public class ProtocolAndPort
    {
        public ProtocolAndPort(string protocol, int port)
        {
            Protocol = protocol;
            Port = port;
        }

        public ProtocolAndPort(string protocolAndPort)
        {
            string s = protocolAndPort ?? "";
            int colon = s.LastIndexOf(':');
            int port;
            if (colon >= 0 && int.TryParse(s.Substring(colon + 1), out port))
            {
                Protocol = s.Substring(0, colon);
                Port = port;
            }
            else
            {
                Protocol = s;
            }
        }

        public string Protocol { get; private set; }
        public int Port { get; private set; }

        public override string ToString()
        {
            return Protocol + ":" + Port;
        }
    }
}
