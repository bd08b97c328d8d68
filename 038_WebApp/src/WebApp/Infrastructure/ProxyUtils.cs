namespace WebApp.Infrastructure
{
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Logging;
    using Proxy.Log;
    using ProxySDKv10;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Proxy Utilities class.
    /// </summary>
    public class ProxyUtils
    {
        /// <summary>
        /// Cached for the whole process; an empty value means not fetched yet, so a failed fetch is
        /// retried on the next call.
        /// </summary>
        private static string _workstationId = string.Empty;

        /// <summary>
        /// Method for fetching product version of appplication.
        /// </summary>
        /// <returns>Returns product version of application in string format</returns>
        public static string ProductVersion()
        {
            ProxyUtils utils = new ProxyUtils();

            Version ver = System.Reflection.Assembly.GetAssembly(utils.GetType()).GetName().Version;

            return $"{ver.Major}.{ver.Minor}.{ver.Revision}";
        }

        /// <summary>
        /// Get server workstation id by existing workstation id or by fetching workstation id
        /// </summary>
        /// <returns>Returns workstation id</returns>
        public static string GetWorkstationId()
        {
            if (string.IsNullOrEmpty(_workstationId))
            {
                ProxyGW proxyGW = null;
                try
                {
                    proxyGW = new ProxyGWClass();

                    // removing the two prepended characters
                    _workstationId = proxyGW.workstationID.Substring(2);

                    LogManager.PrxLog.WriteInfo($"GetWorkstationId found workstationId: {_workstationId}");
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteInfo($"GetWorkstationId - Exception occured getting workstationId");
                    LogManager.PrxLog.WriteException(ex);
                }
                finally
                {
                    if (proxyGW != null && Marshal.IsComObject(proxyGW))
                    {
                        // Releases the COM object on both success and failure paths.
                        Marshal.ReleaseComObject(proxyGW);
                    }
                }
            }

            return _workstationId;
        }

        /// <summary>
        /// Get client address with hash key using client ip address and gateway server PIM API secure key
        /// </summary>
        /// <param name="httpContext">Http Request context</param>
        /// <returns>Client address in string format</returns>
        public static string GetEnduserClientAddr(HttpContext httpContext)
        {
            string clientAddress = ComputeClientAddress(httpContext);
            // The key is wrapped as "GWPIMAPIKey=<key>" before hashing, so the same wrapping is
            // needed wherever this signature is checked.
            string secureKey = $"GWPIMAPIKey={AppConfiguration.GetGatewayServerPIMAPIKey()}";

            // compute the hashed client address with known gateway server secure key
            using (SHA256 algorithm = SHA256.Create())
            {
                // First pass: SHA-256 of the wrapped key gives a 32-byte secret.
                byte[] hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(secureKey));

                // compute the hashed client address with random hash key          
                hash = algorithm.ComputeHash(Concat(Encoding.UTF8.GetBytes(clientAddress), hash));

                secureKey = Convert.ToBase64String(hash);
            }

            // Client address is delimiting by pipe
            return $"{clientAddress}|{secureKey}";
        }

        /// <summary>
        /// Method for computig clinet address using x forarded for header and remote Ip address. 
        /// </summary>
        /// <param name="httpContext">Http Request context</param>
        /// <returns>Ip address in string format.</returns>
        public static string ComputeClientAddress(HttpContext httpContext)
        {
            try
            {
                string netAddrList = string.Empty;
                string netAddrExcepList = string.Empty;
                string trustedDeviceList = string.Empty;

                AppConfiguration.GetNetworkConfigStrings(out netAddrList, out netAddrExcepList, out trustedDeviceList);

                // Only the first X-Forwarded-For header value is used; RemoteIpAddress may be null
                // and is passed on as null.
                return EvaluateClientIpAddress(httpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault(), httpContext.Connection.RemoteIpAddress?.ToString(), netAddrList, netAddrExcepList, trustedDeviceList);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("ProxyUtils::ComputeClientAddress");
                LogManager.PrxLog.WriteException(ex);
            }

            // Any failure, including in reading configuration, yields an empty address, which is
            // still signed by GetEnduserClientAddr.
            return string.Empty;
        }

        /// <summary>
        /// Evaluate client ip address using x forwarded for ip address
        /// </summary>
        /// <param name="xForwardedFor">X forwarded for header</param>
        /// <param name="remoteAddr">Remote ip address</param>
        /// <param name="netAddrList">Local network address configuration</param>
        /// <param name="netAddrExcepList">Local network address exception configration</param>
        /// <param name="trustedDeviceList">Trusted device list configuration</param>
        /// <returns>Client ip address</returns>
        public static string EvaluateClientIpAddress(string xForwardedFor, string remoteAddr, string netAddrList, string netAddrExcepList, string trustedDeviceList)
        {
            var clientIpAddress = string.Empty;
            var clientIpAddressFromException = string.Empty;
            bool isClientIpTrusted = false;
            bool isClientIpInLocalNetworkAddressException = false;
            bool isClientIpLocalNetworkAddress = false;

            try
            {
                LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - xForwardedFor: {0}, remoteAddr: {1}, netAddrList: {2}, netAddrExcepList: {3}, trustedDeviceList: {4}", xForwardedFor, remoteAddr, netAddrList, netAddrExcepList, trustedDeviceList);

                if (string.IsNullOrEmpty(xForwardedFor))
                {
                    LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - empty xForwardedFor value, selecting remoteAddr as ClientIpAddress");
                    // Without a forwarded header the socket peer is the client; a null peer
                    // becomes empty.
                    clientIpAddress = remoteAddr ?? string.Empty;
                }
                else
                {
                    IProxyNetworkUtilities networkUtilities = new ProxyNetworkUtilitiesClass();
                    // The socket peer is appended as the last hop so the walk below starts from
                    // the connection nearest this server.
                    var ipAddressList = xForwardedFor + "," + remoteAddr;
                    LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - IPAddresslist before reversing {0}", ipAddressList);

                    var xForwardedForIpList = new List<string>(ipAddressList.Split(',').Select(s => s.Trim()));
                    // Walks the chain from the nearest hop outward, e.g. "a, b" with peer c is
                    // checked as c, "b", "a".
                    xForwardedForIpList.Reverse();

                    foreach (var ipAddress in xForwardedForIpList)
                    {
                        var ipAddressToVerify = string.Empty;
                        // check if ipaddress has port
                        if (ipAddress.StartsWith("["))
                        {
                            // Bracketed IPv6 such as "[::1]:443" yields "::1"; a "[" with no "]"
                            // makes Substring throw, caught by the outer handler.
                            ipAddressToVerify = ipAddress.Substring(1, ipAddress.IndexOf("]") - 1);
                        }
                        else if (ipAddress.Count(c => c.Equals(char.Parse(":"))) == 1)
                        {
                            ipAddressToVerify = ipAddress.Substring(0, ipAddress.IndexOf(":"));
                        }
                        else
                        {
                            ipAddressToVerify = ipAddress;
                        }

                        isClientIpTrusted = false;
                        isClientIpInLocalNetworkAddressException = false;
                        try
                        {
                            // The trusted-device list is evaluated with no exception list; a
                            // nonzero result means the hop is trusted.
                            isClientIpTrusted = networkUtilities.EvaluateLocalNetworkAddressWithExceptions(ipAddressToVerify, trustedDeviceList, string.Empty) != 0;
                        }
                        catch (Exception)
                        {
                            LogManager.PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
                            LogManager.PrxLog.WriteWarning($"EvaluateLocalNetworkAddressWithExceptions threw exception for IpAddress{ipAddressToVerify} with TrustedDeviceList {trustedDeviceList}");
                            // A hop that cannot be evaluated is skipped rather than chosen.
                            continue;
                        }

                        // An untrusted direct peer is taken as the client at once, so forwarded
                        // headers are honoured only behind a trusted device.
                        if (ipAddressToVerify.Equals(remoteAddr) && !isClientIpTrusted)
                        {
                            clientIpAddress = ipAddressToVerify;
                            break;
                        }

                        if (isClientIpTrusted)
                        {
                            // A trusted hop is remembered as the fallback, and the flag lets the
                            // next hop be examined instead of chosen outright.
                            isClientIpLocalNetworkAddress = true;
                            clientIpAddressFromException = ipAddressToVerify;
                            continue;
                        }

                        if (isClientIpLocalNetworkAddress)
                        {
                            // Only the hop right after a trusted one goes on to the local-network
                            // test; a hop after that is chosen directly.
                            isClientIpLocalNetworkAddress = false;
                        }
                        else
                        {
                            clientIpAddress = ipAddressToVerify;
                            break;
                        }

                        try
                        {
                            // Nonzero means the hop lies in the local network list and not in its
                            // exception list.
                            isClientIpInLocalNetworkAddressException = networkUtilities.EvaluateLocalNetworkAddressWithExceptions(ipAddressToVerify, netAddrList, netAddrExcepList) != 0;
                        }
                        catch (Exception)
                        {
                            LogManager.PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
                            LogManager.PrxLog.WriteWarning($"EvaluateLocalNetworkAddressWithExceptions threw exception for IpAddress{ipAddressToVerify} with LocalNetworkAddress {netAddrList} & LocalNetworkAddressException {netAddrExcepList}");
                            continue;
                        }

                        if (isClientIpInLocalNetworkAddressException == false)
                        {
                            clientIpAddress = ipAddressToVerify;
                            break;
                        }
                        else
                        {
                            // A local hop is kept as the fallback and the walk continues outward.
                            clientIpAddressFromException = ipAddressToVerify;
                        }

                    }

                    if (string.IsNullOrEmpty(clientIpAddress) && !string.IsNullOrEmpty(clientIpAddressFromException))
                    {
                        // When no hop was chosen, the last trusted or local hop seen is used.
                        clientIpAddress = clientIpAddressFromException;
                    }

                    if (string.IsNullOrEmpty(clientIpAddress))
                    {
                        // Final fallback is the socket peer, or empty when it is null.
                        clientIpAddress = remoteAddr ?? string.Empty;
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
                LogManager.PrxLog.WriteException(ex);
            }

            LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - Computed Client IpAddress: {0}", clientIpAddress);

            // Returns whatever was chosen before any exception, possibly empty.
            return clientIpAddress;
        }

        /// <summary>
        /// Method for concatenating client ip addreess and gateway server secure key.
        /// </summary>
        /// <param name="a">Client Ip address in bytes</param>
        /// <param name="b">Hash code generated from gateway server secure key</param>
        /// <returns>Combined client ip address with hash key in bytes format</returns>
        private static byte[] Concat(byte[] a, byte[] b)
        {
            // Output is a followed by b, with length a.Length + b.Length.
            byte[] output = new byte[a.Length + b.Length];
            a.CopyTo(output, 0);
            b.CopyTo(output, a.Length);
            return output;
        }
    }
}
