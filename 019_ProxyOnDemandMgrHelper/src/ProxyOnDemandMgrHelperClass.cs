using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Web.Administration;

namespace Proxy.OnDemandMgr.Helper
{
    /// <summary>
    /// The helper's class: IIS application pools through ServerManager and the machine's Windows
    /// services. A missing pool or service, or a failing call, answers false.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ProxyOnDemandMgrHelperClass : IProxyOnDemandMgrHelper
    {
        public int TouchURL(string appURL)
        {
            throw new NotSupportedException("TouchURL has no caller in this repository");
        }

        /// <summary>
        /// True when the pool runs, after starting it if it was stopped.
        /// </summary>
        public bool EnsureApplicationPoolStarted(string appPoolName)
        {
            return WithPool(appPoolName, pool => pool.State == ObjectState.Started || pool.Start() == ObjectState.Started);
        }

        public bool CreateSigningCertificate(string certName, string userName)
        {
            throw new NotSupportedException("CreateSigningCertificate has no caller in this repository");
        }

        public bool RecycleApplicationPool(string appPoolName)
        {
            return WithPool(appPoolName, pool => pool.Recycle() == ObjectState.Started);
        }

        public bool RecycleApplicationPoolByPath(string appDomainAppId, string appDomainAppPath)
        {
            throw new NotSupportedException("RecycleApplicationPoolByPath has no caller in this repository");
        }

        /// <summary>
        /// Stops the service if it runs, then starts it, waiting up to a minute for each.
        /// </summary>
        public bool RestartWindowsService(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] GetSSLCertificateForGatewayService()
        {
            throw new NotSupportedException("GetSSLCertificateForGatewayService has no caller in this repository");
        }

        private static bool WithPool(string appPoolName, Func<ApplicationPool, bool> action)
        {
            try
            {
                using (ServerManager iis = new ServerManager())
                {
                    ApplicationPool pool = iis.ApplicationPools[appPoolName];
                    return pool != null && action(pool);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
