/*
 * Declares a COM-visible interface whose methods take names, paths or a URL and return a bool
 * flag, an int or a byte array.
 */
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Web.Administration;

namespace Proxy.OnDemandMgr.Helper
{
    /// <summary>
    /// COM clients bind to this fixed interface ID, so changing it breaks existing callers.
    /// </summary>
    [Guid("F63235BC-2910-11E2-A0AC-005056C00008")]
    [ComVisible(true)]
    public interface IProxyOnDemandMgrHelper
    {
        int TouchURL(string appURL);

        bool EnsureApplicationPoolStarted(string appPoolName);
        
        bool CreateSigningCertificate(string certName, string userName);

        bool RecycleApplicationPool(string appPoolName);

        bool RecycleApplicationPoolByPath(string appDomainAppId, string appDomainAppPath);

        bool RestartWindowsService(string serviceName);

        byte[] GetSSLCertificateForGatewayService();
    }
}
