/*
 * Holds the values needed to open a connection: protocol, gateway and port, host key, credentials,
 * and whether an untrusted certificate is accepted. The setters are private, so only the
 * constructor fills them.
 */
namespace Proxy.WebApps.ClientSDK.WebRC
{
    internal struct ConnectionParams
    {
        public ConnectionParams(string protocol, string gateway, int port, string hostKey, string username, string password, bool allowUntrustedCertificate)
        {
            Protocol = protocol;
            Gateway = gateway;
            Port = port;
			HostKey = hostKey;
            Username = username;
            Password = password;
            this.AllowUntrustedCertificate = allowUntrustedCertificate;
        }

        public string Protocol { get; private set; }
        public string Gateway { get; private set; }
        public int Port { get; private set; }

		public string HostKey { get; private set; }

		public string Username { get; private set; }
        public string Password { get; private set; }
        public bool AllowUntrustedCertificate { get; private set; }
    }
}
