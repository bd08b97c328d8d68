// Stand-in for the native ProxySDKv10 gateway client object (ProxyGW). This machine has no
// gateway service; the object reports this machine's workstation id and carries the members that
// the callers use.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ProxySDKv10
{
    public interface IProxyGW
    {
        /// <summary>
        /// Two type characters followed by the workstation GUID.
        /// </summary>
        string workstationID { get; }
    }

    [ComImport, Guid("0D3E2F4A-5B6C-4D7E-8F90-A1B2C3D4E5F6"), CoClass(typeof(ProxyGWClass))]
    public interface ProxyGW : IProxyGW { }

    public class ProxyGWClass : ProxyGW
    {
        public string workstationID
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    return "W:" + new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString("B").ToUpperInvariant();
                }
            }
        }
    }
}
