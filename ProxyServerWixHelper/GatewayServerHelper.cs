using System.Collections.Generic;
using Microsoft.Win32;
using ProxyHelperManaged;

namespace ProxyServerWixHelper
{
    public static class GatewayServerHelper
    {
        /// <summary>
        /// The ports of the server products' HTTPS bindings, as the bundle recorded them under the
        /// server database key's Bindings (one value per URL, the port as its data). Empty when
        /// none are recorded.
        /// </summary>
        public static List<string> ReadPROXYPortList(IMsi msi)
        {
            List<string> ports = new List<string>();
            string path = CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH + "\\Bindings";
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path))
            {
                foreach (string url in key?.GetValueNames() ?? new string[0])
                {
                    ports.Add((string)key.GetValue(url));
                }
            }
            msi.Log("ReadPROXYPortList: '{0}'", string.Join(",", ports));
            return ports;
        }
    }
}
