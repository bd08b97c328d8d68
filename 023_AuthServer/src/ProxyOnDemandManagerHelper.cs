/*
 * Restarts the Windows service named in authMgrServiceName through a COM manager object and
 * reports success as a bool. Any exception from creating or calling that object is logged and
 * becomes false.
 */
using WebApp.Infrastructure;

namespace AuthServer
{

    public class ProxyOnDemandManagerHelper
    {
        /// <summary>
        /// Fixed name of the service that RecycleThisApplicationPool restarts.
        /// </summary>
        static readonly string authMgrServiceName = "ProxyAuthenticationService";


        public static bool RecycleThisApplicationPool()
        {
            LogManager.PrxLog.WriteInfo("RecycleThisApplicationPool entered");
            try
            {
                ProxyOnDemandMgrLib.IProxyOnDemandMgr ManagerObject = new ProxyOnDemandMgrLib.ProxyOnDemandMgrClass();

                //
                // Call the restart function on our object to actually 
                // perform the service restart
                //
                LogManager.PrxLog.WriteInfo("RecycleThisApplicationPool requesting restart of service='{0}'", authMgrServiceName);
                return ManagerObject.RestartWindowsService(authMgrServiceName);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // COM failures are caught before the general handler, which catches everything
                // else. Both handlers log and then fall through to false.
                LogManager.PrxLog.WriteError("RecycleThisApplicationPool failed: COM exception is...");
                LogManager.PrxLog.WriteException(e);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteError("RecycleThisApplicationPool failed: exception is...");
                LogManager.PrxLog.WriteException(e);
            }

            return false;
        }
    }
}
