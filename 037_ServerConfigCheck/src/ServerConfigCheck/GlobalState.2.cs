using PrxCertificateLib;
using System;
using System.Linq;

namespace ServerConfigCheck
{
    /// <summary>
    /// Just hold states
    /// </summary>
    class GlobalState
    {
        /// <summary>
        /// Static and shared: every change request reads _proposedConfiguration when it executes.
        /// </summary>
        public static ConfigurationState _currentConfiguration, _proposedConfiguration;
        public static Guid machineGuid;
        public static string machineServerName;

        /// <summary>
        /// This runs once, on first access to GlobalState. If it throws, the type stays unusable
        /// and later accesses raise a TypeInitializationException.
        /// </summary>
        static GlobalState()
        {
            ProxyHelperManaged.ProxyWorkstationId proxyWorkstationId = new ProxyHelperManaged.ProxyWorkstationId();
            machineGuid = proxyWorkstationId.GetWorkstationId(true);
            machineServerName = ProxyHelperManaged.HelperUtils.GetMachineFQDN();

            // Ensure we have the TLS version we need regardless of the underpinning OS version (e.g., Windows Server 2008 R2 defaults to allowing only 1.0)
            TLSEnvironment.ConfigureTLSSecureProtocol();
        }

        /// <summary>
        /// New machine name validation from HC98277 ("failed to connect to Machine Management" error page)
        /// Should look like a fully qualified DNS name
        /// </summary>
        /// <param name="fqdn"></param>
        /// <returns></returns>
        public static string ValidateDNSName(string fqdn)
        {
            // Whitespace-only names and single labels such as "gateway" are rejected; a null fqdn
            // throws a NullReferenceException.
            if (fqdn.Trim() == "" || fqdn.IndexOf('.') < 0)
            {
                // empty or no dot in name
                throw new Exception("Please enter a valid fully qualified domain name, which must include at least one dot.");
            }
            try
            {
                // Only success matters, and the resolved addresses are discarded. Exceptions other
                // than SocketException pass through unchanged.
                System.Net.Dns.GetHostEntry(fqdn);
            }
            catch (System.Net.Sockets.SocketException dnsException)
            {
                string message = "";
                if (dnsException.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
                {
                    message = "The specified name could not be resolved. This might be expected if the name has not been entered into DNS yet; this should be done first.";
                }
                else
                {
                    message = string.Format("An error ocurred while trying to resolve the name: {0}.", dnsException.Message);
                }
                throw new Exception(message);
            }
            // The result is lowercased but not trimmed, e.g. "GW.Corp.Local" becomes
            // "gw.corp.local".
            return fqdn.ToLower();
        }
    }
}
