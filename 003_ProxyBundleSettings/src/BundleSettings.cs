/*
 * Applies installer bundle settings to the machine for one of four modes chosen on the command
 * line. For install or upgrade, an encoded bundle context string is decoded into name/value pairs
 * by InstallUtil. WriteBundleInfo then writes the server database settings, including protected
 * passwords and optional site port bindings, into the 64-bit registry view and applies an optional
 * on-demand access mode through the database helper. It also clears old bundle keys from the
 * 32-bit view and can run msiexec to remove older packages. Preflight runs msiexec removals chosen
 * by bundle properties, and Remove deletes the bundle registry subtree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProxyHelperManaged;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace ProxyBundleSettings
{
    /// <summary>
    /// Holds only the mode and the raw context string; the constructor stores both without checking
    /// them, and every piece of work happens in Run.
    /// </summary>
    public class BundleSettings
    {
        /// <summary>
        /// Encoded property string, read only by the InstallOrUpgrade and Preflight branches; other
        /// modes never decode it.
        /// </summary>
        string bundleContext;
        internal BundleSettingsMode mode;

        public BundleSettings(BundleSettingsMode Mode, string BundleContext)
        {
            mode = Mode;
            bundleContext = BundleContext;
        }

        /// <summary>
        /// Dispatches on the mode; a mode that matches none of the four branches does nothing.
        /// Exceptions from the install branch are not caught here and reach Main, which turns them
        /// into exit code 1.
        /// </summary>
        public void Run()
        {
            if (mode == BundleSettingsMode.InstallOrUpgrade)
            {
                InstallUtil inst = new InstallUtil();
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::InstallorUpgrade got InstallUtil object");

                // The decoded pairs are keyed by property name, such as PROXY_SQLSERVER_SERVER,
                // and are the only input WriteBundleInfo reads.
                Dictionary<string, string> bundleProperties = inst.DecodeBundleContext(bundleContext);
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::InstallorUpgrade bundleProperties has {0} pairs", bundleProperties.Count);
                WriteBundleInfo(bundleProperties);
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::InstallorUpgrade WriteBundleInfo complete");
            }
            else if (mode == BundleSettingsMode.Remove)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::Remove calling DeleteBundleInfo");

                DeleteBundleInfo();
            }
            else if (mode == BundleSettingsMode.Preflight)
            {
                InstallUtil inst = new InstallUtil();
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::Preflight got InstallUtil object");

                Dictionary<string, string> bundleProperties = inst.DecodeBundleContext(bundleContext);

                string removeODBC17;
                if (bundleProperties.TryGetValue("PROXY_REMOVE_ODBCDRIVER17", out removeODBC17))
                {
                    Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo found RemoveODBCDriver17={0}", removeODBC17);
                }
                // Any non-empty value, whatever its text, starts the uninstall; a missing or empty
                // property skips it.
                if (!string.IsNullOrEmpty(removeODBC17))
                {
                    // /qn runs msiexec silently with no UI and /x uninstalls the product code that
                    // follows; the leading space is kept as part of the argument string.
                    string cl = " /qn /x {0E0F96AC-80DE-4400-A40C-429D63293651}";
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling ODBC Driver 17 via 'msiexec.exe {0}'", cl);
                    // Process.Start may return null, so the null-conditional calls skip waiting
                    // and log an empty exit code in that case. Waiting here makes each uninstall
                    // finish before the next step starts.
                    Process process = Process.Start(new ProcessStartInfo("msiexec.exe", cl));
                    process?.WaitForExit();
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling ODBC Driver 17 result = {0}", process?.ExitCode);
                }

                string removeOLE18;
                if (bundleProperties.TryGetValue("PROXY_REMOVE_OLEDBDRIVER", out removeOLE18))
                {
                    Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo found RemoveOLEDBDriver={0}", removeOLE18);
                }
                // Same rule as above: only a non-empty property value triggers this second silent
                // msiexec uninstall.
                if (!string.IsNullOrEmpty(removeOLE18))
                {
                    string cl18 = " /qn /x {76EB75D2-CCF6-41A9-90B6-922DE9146276}";
                    Process process = Process.Start(new ProcessStartInfo("msiexec.exe", cl18));
                    process?.WaitForExit();
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling OLE DB Driver 18 result = {0}", process?.ExitCode);
                }
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::Preflight complete");
            }
            else if (mode == BundleSettingsMode.RemovePreflight)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("BundleSettings::Run::RemovePreflight - nothing to do");
            }
        }

        /// <summary>
        /// Writes the decoded properties to the machine in a fixed order: logs them, writes the
        /// server database values, logs account names, rebuilds port bindings, sets the access
        /// mode, removes old bundle keys, and finally removes older packages on upgrade. A null
        /// dictionary returns before anything is written.
        /// </summary>
        private void WriteBundleInfo(Dictionary<string, string> BundleProperties)
        {
            InstallUtil inst = new InstallUtil();

            if (BundleProperties == null)
            {
                return;
            }
            foreach (var kvp in BundleProperties)
            {
                // Any key containing PASSWORD, in any case, is logged as asterisks, so
                // PROXY_SQLSERVER_ADMIN_PASSWORD never shows its value in the log.
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo dictionary: {0} = {1}", kvp.Key, kvp.Key.IndexOf("PASSWORD", StringComparison.OrdinalIgnoreCase) >= 0 ? "********" : kvp.Value);
            }

            // Opens the key if it exists or creates it, in the 64-bit view, so the values land in
            // the native hive even when this runs as a 32-bit process.
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH);
            // These properties are read with the indexer, so each one is required; a missing name
            // throws KeyNotFoundException, which stops the method with the key partly written.
            key.SetValue(CommonHelper.REG_NAM_SQLINSTANCE, BundleProperties["PROXY_SQLSERVER_SERVER"]);
            key.SetValue(CommonHelper.REG_NAM_SQLDATABASE, BundleProperties["PROXY_SQLSERVER_DATABASE"]);
            key.SetValue(CommonHelper.REG_NAM_SQLADMINAUTHTYPE, BundleProperties["PROXY_SQLSERVER_ADMIN_AUTHENTICATION"]);
            key.SetValue(CommonHelper.REG_NAM_SQLADMINUSERNAME, BundleProperties["PROXY_SQLSERVER_ADMIN_USERNAME"]);
            string readableString = BundleProperties["PROXY_SQLSERVER_ADMIN_PASSWORD"];
            // Both passwords go through ProxyProtectMachineData.Encrypt and only the returned
            // string is stored in the registry.
            string protectedString = ProxyProtection.ProxyProtectMachineData.Encrypt(readableString);
            key.SetValue(CommonHelper.REG_NAM_SQLADMINPASSWORD, protectedString);
            key.SetValue(CommonHelper.REG_NAM_SQLSERVICEAUTHTYPE, BundleProperties["PROXY_SQLSERVER_SERVICE_AUTHENTICATION"]);
            key.SetValue(CommonHelper.REG_NAM_SQLSERVICEUSERNAME, BundleProperties["PROXY_SQLSERVER_SERVICE_USERNAME"]);
            readableString = BundleProperties["PROXY_SQLSERVER_SERVICE_PASSWORD"];
            protectedString = ProxyProtection.ProxyProtectMachineData.Encrypt(readableString);
            key.SetValue(CommonHelper.REG_NAM_SQLSERVICEPASSWORD, protectedString);
            string sitePorts = null;
            // The port list is optional and is written only when present and non-empty; the same
            // value later decides whether bindings are rebuilt.
            if (BundleProperties.TryGetValue("PROXY_IIS_WEBSITE_PORTS", out sitePorts) && string.IsNullOrEmpty(sitePorts) == false)
            {
                key.SetValue(CommonHelper.REG_NAM_SECURESITE_PORT, sitePorts);
            }
            Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo wrote to registry '{0}'", CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH);

            string provisionPIMAccount;
            if (BundleProperties.TryGetValue("PIMACCOUNTNAME", out provisionPIMAccount))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo has PIMACCOUNTNAME={0}", provisionPIMAccount);
            }

            string provisionWCAccount;
            if (BundleProperties.TryGetValue("WCACCOUNTNAME", out provisionWCAccount))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo has WCACCOUNTNAME={0}", provisionWCAccount);
            }
            
            string provisionGWSAccount;
            if (BundleProperties.TryGetValue("GWSACCOUNTNAME", out provisionGWSAccount))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo has GWSACCOUNTNAME={0}", provisionGWSAccount);
            }

            // These checks only log; nothing is provisioned here. Each distinct name is logged
            // once: with PIM and WC both "svc" and GWS "gws", "svc" is logged once and "gws" once.
            if (provisionPIMAccount != null)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo should provision account {0}", provisionPIMAccount);
            }

            if (provisionWCAccount != null && provisionPIMAccount != provisionWCAccount)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo should provision account {0}", provisionWCAccount);
            }

            if (provisionGWSAccount != null && provisionPIMAccount != provisionGWSAccount && provisionWCAccount != provisionGWSAccount)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo should provision account {0}", provisionGWSAccount);
            }

            if (!string.IsNullOrEmpty(sitePorts))
            {
                // configure port window settings - first nuke any existing bindings settings
                RegistryKey proxyServerKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.WriteKey);
                // The false argument keeps this from throwing when no Bindings subkey exists yet,
                // as on a first install.
                proxyServerKey.DeleteSubKey("Bindings", false);
                // now rebuild the sub key and set the windows from the user input
                RegistryKey bindingsKey = proxyServerKey.CreateSubKey("Bindings");
                string[] inputPorts = sitePorts.Split(',');
                foreach (string portStr in inputPorts)
                {
                    Int64 port = long.Parse(portStr);
                    string ip = String.Format("https://+:{0}/", port);
                    bindingsKey.SetValue(ip, port.ToString(), RegistryValueKind.String);
                }
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo wrote Bindings = {0}", sitePorts);
            }

            string secretCertThumbprint;
            if (BundleProperties.TryGetValue("PROXY_SECRETCERTTHUMBPRINT", out secretCertThumbprint))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo has Secret thumbprint={0}", secretCertThumbprint);
            }

            string onDemandAccessMode;
            // The mode string is parsed as an integer and cast to the access-type enum, so "2"
            // passes value 2. Parse or database errors are logged and swallowed, so the remaining
            // steps still run.
            if (BundleProperties.TryGetValue("ONDEMANDACCESSMODE", out onDemandAccessMode))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo has OnDemandAccessMode={0}", onDemandAccessMode);
                try
                {
                    ProxyDbHelper.FarmDbInfo serverConfigInfo = new ProxyDbHelper.FarmDbInfo(new ProxyDbHelper.PrxDbConnectionInfo(true));
                    ProxyDbHelper.OnDemandApplicationAccessType accessTypeCode = (ProxyDbHelper.OnDemandApplicationAccessType)int.Parse(onDemandAccessMode);
                    serverConfigInfo.SetOnDemandAccessMode(accessTypeCode, string.Empty);
                }
                catch (Exception exc)
                {
                    Proxy.Log.LogManager.PrxLog.WriteError("WriteBundleInfo/ONDEMANDACCESSMODE block caught exception:");
                    Proxy.Log.LogManager.PrxLog.WriteException(exc);
                }

            }

            string removeOnUpgrade;
            if (BundleProperties.TryGetValue("PROXY_REMOVE_PIMANDWC_ON_UPGRADE", out removeOnUpgrade))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("WriteBundleInfo found RemoveOnUpgrade={0}", removeOnUpgrade);
            }

            // Now, nuke any Bootstrap bundle registry settings from old Bootstrap installs.
            key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM);
            key.DeleteSubKeyTree(CommonHelper.PROXYV10_BUNDLE_REG_PATH, false);

            // if upgrading, remove any obsolete MSIs (PIM/WC)
            if (!string.IsNullOrEmpty(removeOnUpgrade))
            {
                // A missing subkey gives null and a missing value gives the "" default, and either
                // case skips the uninstall.
                string unInst = (string)key.OpenSubKey(CommonHelper.PROXYV10_WC_REG_PATH)?.GetValue("SilentUninstall", "");
                if (!string.IsNullOrEmpty(unInst) && unInst.StartsWith("msiexec.exe "))
                {
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling Web Console via '{0}'", unInst);
                    // "msiexec.exe" is 11 characters, so Substring(11) keeps the arguments with
                    // their leading space: "msiexec.exe /x {id} /qn" runs msiexec with " /x {id}
                    // /qn".
                    Process process = Process.Start(new ProcessStartInfo("msiexec.exe", unInst.Substring(11)));
                    process?.WaitForExit();
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling Web Console result = {0}", process?.ExitCode);
                }

                unInst = (string)key.OpenSubKey(CommonHelper.PROXYV10_PIM_REG_PATH)?.GetValue("SilentUninstall", "");
                if (!string.IsNullOrEmpty(unInst) && unInst.StartsWith("msiexec.exe "))
                {
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling Identity Manager via '{0}'", unInst);
                    Process process = Process.Start(new ProcessStartInfo("msiexec.exe", unInst.Substring(11)));
                    process?.WaitForExit();
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Uninstalling Identity Manager result = {0}", process?.ExitCode);
                }
            }
        }

        /// <summary>
        /// Removes the bundle subtree through Registry.LocalMachine, which uses the process's own
        /// registry view. A missing subtree makes DeleteSubKeyTree throw ArgumentException; that
        /// and any other error is logged and not rethrown.
        /// </summary>
        void DeleteBundleInfo()
        {
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH);
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteError("DeleteBundleInfo exception");
                Proxy.Log.LogManager.PrxLog.WriteException(e);
            }
        }
        /// <summary>
        /// Deletes the whole server database subtree in the 64-bit view, the same key
        /// WriteBundleInfo fills. Errors are logged and not rethrown.
        /// </summary>
        void DeleteProxyServerDatabaseInfo()
        {
            try
            {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH);
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteError("DeleteProxyServerDatabaseInfo exception");
                Proxy.Log.LogManager.PrxLog.WriteException(e);
            }
        }
    }
}
