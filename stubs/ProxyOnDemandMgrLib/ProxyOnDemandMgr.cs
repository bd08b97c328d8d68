// Stand-in for the native on-demand manager COM object (ProxyOnDemandMgrLib.ProxyOnDemandMgr),
// with the one member its callers use: restarting a Windows service. Like the native manager it
// works outside the caller's process, so a service can restart itself: a detached command stops
// and starts the service. Where Windows' command processor is missing (Linux) starting it
// throws, and the callers log that.
using System.Diagnostics;

namespace ProxyOnDemandMgrLib
{
    public interface IProxyOnDemandMgr
    {
        bool RestartWindowsService(string serviceName);
    }

    public class ProxyOnDemandMgrClass : IProxyOnDemandMgr
    {
        public bool RestartWindowsService(string serviceName)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", $"/c net stop \"{serviceName}\" & net start \"{serviceName}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (Process.Start(startInfo))
            {
            }
            return true;
        }
    }
}
