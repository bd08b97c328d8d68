/*
 * Holds process-wide static state: the current and proposed configurations, the machine id and its
 * fully qualified name, and a single ServerCheckManager. The static constructor runs once, before
 * any member is first used. It fills these values and sets up TLS. ValidateDNSName checks that a
 * name is well formed and resolves, and returns it in lowercase.
 */
using System;
using System.Windows;

using PrxCertificateLib;
using ProxyHelperManaged;
using Proxy.OnDemandMgr.Helper;
using Microsoft.Win32;
using ProxyDbHelper;
using System.Resources;

using ProxyServerConfigUtil;
using System.Net;

namespace ServerConfigCheck
{
    class GlobalState
    {
        public static ConfigurationState _currentConfiguration;
        public static ConfigurationState _proposedConfiguration;

        public static Guid machineGuid;
        public static string machineServerName;

        public static ServerCheckManager changemanager;

        static GlobalState()
        {
            // be sure we get the same workstation id the unmanaged code would give
            ProxyWorkstationId ws = new ProxyWorkstationId();
            machineGuid = ws.GetWorkstationId(true);

            machineServerName = HelperUtils.GetMachineFQDN();
            changemanager = new ServerCheckManager();

            // TLS is configured inside the static constructor, so it happens before any code can
            // read a GlobalState member.
            TLSEnvironment.ConfigureTLSSecureProtocol();
        }

        /// <summary>
        /// A null name throws NullReferenceException at Trim. Whitespace-only input fails the first
        /// check, and a single label such as "localhost" fails the second.
        /// </summary>
        public static string ValidateDNSName(string fqdn)
        {
            if(fqdn.Trim() == "")
                throw new Exception("Please enter a valid fully qualified domain name, which must include at least one dot.");

            if(fqdn.IndexOf('.')<0)
                throw new Exception("Please enter a valid fully qualified domain name, which must include at least one dot.");

            try
            {
                // The result is not used; the lookup only has to succeed. Exceptions from
                // GetHostEntry other than SocketException propagate unchanged.
                IPHostEntry entry = Dns.GetHostEntry(fqdn);
            }
            catch(System.Net.Sockets.SocketException ex)
            {
                var message = "";
                if(ex.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
                    message = "The specified name could not be resolved. This might be expected if the name has not been entered into DNS yet; this should be done first.";
                else
                    message = string.Format("An error ocurred while trying to resolve the name: {0}.", ex.Message);
                throw new Exception(message);
            }

            // The returned name is the input in lowercase and is not trimmed.
            return fqdn.ToLower();
        }

    }
}
