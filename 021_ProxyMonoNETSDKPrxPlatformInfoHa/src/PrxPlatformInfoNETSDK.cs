using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using Proxy.Mono.Utility.PrxPlatformInfo;

namespace Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK
{
    public class PrxPlatformInfoNETSDK : IPrxPlatformInfoHandler
    {
        #region PrxPlatformInfo Interface Implementation

        public string CurrentUsername { get {
            // This is Windows only. Other platforms throw instead of returning a name.
            if (Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
                return WindowsIdentity.GetCurrent().Name;
            } else {
                throw new NotImplementedException("CurrentUsername is only implemented for Windows");
            }
        } }
        
        public string MachineName
        {
            get { return Environment.MachineName; }
        }
        
        public string PlatformName
        {
            get { return Environment.OSVersion.ToString(); }
        }
        
        public string FullyQualifiedDomainName
        {
            get
            {
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                string hostName = properties.HostName;
                string domainName = properties.DomainName;
                // An empty domain leaves the bare host name with no trailing dot.
                if (domainName.Length > 0) hostName += "." + domainName;
                return hostName;
            }
        }
        
        public string MACAddresses
        {
            get
            {
                string macAddresses = "";
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in interfaces)
                {
                    // Every interface contributes an entry, including loopback and down ones, so
                    // entries may be empty. With no interfaces the result is an empty string.
                    if (macAddresses.Length > 0) { macAddresses += ","; }
                    macAddresses += nic.GetPhysicalAddress().ToString();
                }

                return macAddresses;
            }
        }
        
        public int SessionId
        {
            get { return Process.GetCurrentProcess().SessionId; }
        }
        
        public bool IsDCReachable
        {
            get { throw new NotImplementedException(); }
        }
        
        public IWebProxyConfiguration WebProxyConfiguration
        {
            get { return null; }
        }

        public string IPv4Address
        {
            get
            {
                string ipv4Address = "";
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in interfaces)
                {
                    // Interfaces that are not up are ignored even if they still hold addresses.
                    if (nic.OperationalStatus != OperationalStatus.Up) continue;

                    foreach (UnicastIPAddressInformation ipInfo in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                        // Only addresses in the Preferred state count, which leaves out tentative,
                        // duplicate and deprecated ones.
                        if (OperatingSystem.IsWindows() && ipInfo.DuplicateAddressDetectionState != DuplicateAddressDetectionState.Preferred) continue;
                        // Loopback is skipped so that only an address another host can reach is
                        // reported.
                        if (ipInfo.Address.Equals(new IPAddress(new byte[] { 127, 0, 0, 1 }))) continue;

                        ipv4Address = ipInfo.Address.ToString();
                        break;
                    }

                    // The first matching address across all interfaces wins. If nothing matches,
                    // the result is an empty string.
                    if (ipv4Address != "") break;
                }

                return ipv4Address;
            }
        }

        public Version PlatformVersion { get { throw new NotImplementedException(); } }
        /// <summary>
        /// The getter always throws, because PlatformVersion throws.
        /// </summary>
        public string PlatformVersionAsString { get { return PlatformVersion.ToString(3); } set { throw new NotImplementedException("No platform information handler defined"); } }
        public UInt16 PlatformID { get { throw new NotImplementedException(); } }
        public string PlatformVersionName { get { throw new NotImplementedException(); } }


        public void GetConnectionNegotiatorEncryptionKeyLengths(out uint Min, out uint Max, out uint Desired)
        {
            Min = 1024;
            Max = 2048;
            Desired = 2048;
        }

        public string ClientUniqueCode { get {
            // The lock makes concurrent first readers share one generated code. Without it, two
            // threads could each create and return a different value.
            lock (clientUniqueCodeCachedSync)
            {
                // The code is generated once per instance and kept for its lifetime. A new
                // instance produces a different code.
                if (string.IsNullOrEmpty(clientUniqueCodeCached)) clientUniqueCodeCached = CreateRandomizedString(30);
                return clientUniqueCodeCached;
            }
        } }
        private string CreateRandomizedString(int nLength)
        {
            System.Security.Cryptography.RNGCryptoServiceProvider randomObject = new System.Security.Cryptography.RNGCryptoServiceProvider();
            // Allocating 3 bytes per 4 requested characters, rounded up, makes the Base64 text
            // exactly a multiple of 4 characters with no padding. For 30: 3 * (33 / 4) = 24 bytes
            // give 32 characters, so the result can be up to 3 characters longer than nLength.
            Byte[] randomBytes = new Byte[3 * ((nLength + 3) / 4)];
            randomObject.GetBytes(randomBytes);

            return Convert.ToBase64String(randomBytes);
        }

        private string clientUniqueCodeCached;
        private object clientUniqueCodeCachedSync = new object();

        public string SystemUserName { get { return "System"; } }

        #endregion
	}
}
