using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Proxy.Mono.Utility.PrxPlatformInfo
{
#pragma warning disable CA1416 // macOS is not a supported platform for this class

    /// <summary>
    /// Platform facts for macOS; most values are recomputed on each access rather than cached.
    /// </summary>
    public class PrxPlatformInfoMac : IPrxPlatformInfoHandler
    {         
        public string CurrentUsername
        {
            get { return Environment.UserName; }
        }

        public string MachineName
        {
            get { return MacComputerName; }
        }

        internal static string MacComputerName
        {
            // Calls into native code on every access.
            get { return MacNames.GetComputerName(); }
        }

        /// <summary>
        /// OSVersion returns Version (Unix) and VersionString returns Unix plus the Darwin version
        /// </summary>
        public string PlatformVersionAsString
        {
            get
            {
                //Attempt to streamline this based on Mono's OSVersion and VersionString in .NET
                if (versionString_ == "")
                {
                    versionString_ = Environment.OSVersion.VersionString;
                }
                if(versionString_.StartsWith("Version"))
                {
                    versionString_ = versionString_.Substring("Version".Length);
                }

                if(versionString_.StartsWith("Unix"))
                {
                    versionString_ = versionString_.Substring("Unix".Length);
                }

                // Cuts at the first parenthesis, dropping any trailing text, leaving only the
                // numeric version.
                var first_non_number = versionString_.IndexOf('(');
                if(first_non_number != -1)
                {
                    versionString_ = versionString_.Substring(0,first_non_number);
                }

                return versionString_.Trim();
            }
            set
            {
                versionString_ = value;
            }
        }

        public string PlatformName
        {
            get
            {
                // Any architecture other than X64 is reported as Arm64.
                var arch = RuntimeInformation.OSArchitecture == Architecture.X64 ? "x64" : "Arm64";

                return "macOS(" + arch + ") " + PlatformVersionAsString;
            }
        }

        /// <summary>
        /// OSVersion returns Version (Unix) and VersionString returns Unix plus the Darwin version
        /// </summary>
        public System.Version PlatformVersion
        {
            get
            {
                // Parsing throws FormatException on a non-numeric part; any count other than 2 to
                // 4 parts falls back to 10.0.0.
                var split = PlatformVersionAsString.Split('.');
                switch (split.Length)
                {
                    case 4:
                        // With four parts, the third is skipped and the fourth becomes the build.
                        return new System.Version(int.Parse(split[0].Trim()), int.Parse(split[1].Trim()),
                            int.Parse(split[3].Trim()));
                    case 3:
                        return new System.Version(int.Parse(split[0].Trim()), int.Parse(split[1].Trim()),
                            int.Parse(split[2].Trim()));
                    case 2:
                        return new System.Version(int.Parse(split[0].Trim()), int.Parse(split[1].Trim()), 0);
                }
                return new System.Version(10, 0, 0);
            }
        }

        public ushort PlatformID
        {
            get
            {
                // macOS = 0xE000 (System 1.0 - 9.2.2), 0xE600-0xE60F (Mac OS), 0xE610-0xE61F (OS X (Mavericks))

                if (PlatformVersion.Major == 10)
                {
                    // Mac OS X, OS X
                    System.Diagnostics.Debug.Assert((ushort)(0xE000 | PlatformVersion.Minor) >= 0xE000 );
                    // For 10.x the minor number is ORed into the low bits, so 10.15 gives 0xE00F.
                    return (ushort)(0xE000 | PlatformVersion.Minor);
                }
                else
                {
                    // macOS 11 and later
                    // example for 11.3.1: Major 11, Minor 3
                    System.Diagnostics.Debug.Assert((ushort)(0xE600 + 0x10 * (PlatformVersion.Major - 11) + Math.Min(PlatformVersion.Minor, 15)) >= 0xE600);
                    // For 11 and later each major takes a block of 16 and the minor is capped at
                    // 15; for example 13.2 gives 0xE600 + 0x20 + 2 = 0xE622.
                    return (ushort)(0xE600 + 0x10 * (PlatformVersion.Major - 11) + Math.Min(PlatformVersion.Minor, 15));
                }
            }
        }

        public string PlatformVersionName
        {
            get
            {
                return PlatformName;
            }
        }

        public string FullyQualifiedDomainName
        {
            get
            {
                return Dns.GetHostName();
            }
        }

        public string MACAddresses
        {
            get
            {
                ArrayList macs = new ArrayList();

                // Interfaces with no hardware address give an empty string and are skipped;
                // duplicates are listed once.
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string s_mac = nic.GetPhysicalAddress().ToString();
                    if (s_mac.Length > 0 && !macs.Contains(s_mac))
                        macs.Add(s_mac);
                    
                }
                
                return String.Join(",", macs.ToArray());
            }
        }

        public int SessionId
        {
            get
            {
                try
                {
                    // Platforms that cannot report a session id report 0.
                    return Process.GetCurrentProcess().SessionId;
                }
                catch (NotSupportedException)
                {
                    return 0;
                }
                catch (NotImplementedException)
                {
                    return 0;
                }
            }
        }

        public bool IsDCReachable
        {
            get
            {
                return false;
            }
        }

        public IWebProxyConfiguration WebProxyConfiguration
        {
            // don't cache this, because it changes.
            get { return new WebProxyConfiguration(); }
        }

        public string IPv4Address
        {
            get
            {
                string ipv4_address = "";

                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces in Unknown state are kept because some report no status even when
                    // usable.
                    if (nic.OperationalStatus != OperationalStatus.Up && nic.OperationalStatus != OperationalStatus.Unknown)
                        continue;

                    foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        // Takes the first non-loopback IPv4 address of the first usable interface;
                        // an empty string means none was found.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.Address.Equals(new IPAddress(new byte[] { 127, 0, 0, 1 })) == false)
                        {
                            ipv4_address = ip.Address.ToString();
                            break;
                        }
                    }

                    if (ipv4_address != "")
                        break;
                }

                return ipv4_address;
            }
        }

        public void GetConnectionNegotiatorEncryptionKeyLengths(out System.UInt32 Min, out System.UInt32 Max, out System.UInt32 Desired)
        {
            Min = 1024;
            Max = 2048;
            Desired = 1024;
        }
    

        /// <summary>
        /// Returns base-64 string according to spec
        /// </summary>
        public string ClientUniqueCode
        {
            get
            {
                // The lock ensures concurrent callers get one shared code per instance.
                lock (clientUniqueCodeCachedSync)
                {
                    if (string.IsNullOrEmpty(clientUniqueCodeCached))
                    {
                        clientUniqueCodeCached = CreateRandomizedString(30);
                    }
                    return clientUniqueCodeCached;
                }
            }
        }

        string CreateRandomizedString(int nLength)
        {
            var rand = RandomNumberGenerator.Create();
            // Rounds the length up to whole base-64 groups: 30 gives 3 * 8 = 24 bytes, which
            // encode to 32 characters.
            byte[] rnd = new byte[3 * ((nLength + 3) / 4)];
            rand.GetBytes(rnd);
            return Convert.ToBase64String(rnd);
        }

        public string SystemUserName
        {
            get
            {
                return "root"; // on mac the Pha will be run outside of the RDS session
            }
        }

        string versionString_ = "";
        private string clientUniqueCodeCached;
        private object clientUniqueCodeCachedSync = new object();
    }
#pragma warning restore CA1416
}
