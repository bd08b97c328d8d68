/*
 * Defines the concrete change requests, one class per kind of configuration change. Each
 * constructor only stores its arguments; TypeDescription gives a category label, ToString a
 * readable description, and ExecuteChange logs the call and then applies it. Most requests act
 * through GlobalState._proposedConfiguration, its manager and actualWebSite, so that configuration
 * must be set before any ExecuteChange runs. The registry, HTTP.SYS and database requests instead
 * call the registry API, HttpSysAPIUtils or a FarmDbInfo directly. ChangeRequestTesting builds a
 * sample list of these requests for the local machine without executing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProxyHelperManaged;
using Microsoft.Win32;
using PrxCertificateLib;

namespace ServerConfigCheck
{
    /// <summary>
    /// All change request classes
    /// </summary>
    class ChangeRequest_UpdatePIMSetting : ChangeRequest // different from UpdateDBSetting in TimeOut value for command execution
    {
        /// <summary>
        /// Name and value are kept as given and passed unchanged to UpdatePIMSetting; nothing here
        /// checks them for null or empty.
        /// </summary>
        private string name;
        private string value;
        public ChangeRequest_UpdatePIMSetting(string _name, string _value)
        {
            name = _name;
            value = _value;
        }

        public override string TypeDescription
        {
            get { return "Database"; }
        }
        public override string ToString()
        {
            return string.Format("Setting '{0}' will be set to '{1}'", name, value);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePIMSetting: UpdatePIMSetting({0}, {1})", name, value);
            // Reads the manager from GlobalState at execution time rather than at construction, so
            // a null _proposedConfiguration only fails here, with a NullReferenceException.
            GlobalState._proposedConfiguration.manager.UpdatePIMSetting(name, value);
        }
    }

    class ChangeRequest_ChangeIISBinding : ChangeRequest
    {
        private string op;
        private string port;
        /// <summary>
        /// Stays null when the constructor gets no certificate; the Remove path never reads it, but
        /// Add passes it on even when it is null.
        /// </summary>
        private string certThumbprint; // not always needed, so a foo value will do (same applies below in other classes)

        public ChangeRequest_ChangeIISBinding(string _op, string _port, CertificateInfo _cert = null)
        {
            op = _op;
            port = _port;
            if (_cert != null)
            {
                certThumbprint = _cert.Thumbprint;
            }
            // The check runs after the fields are set, and the comparison is case-sensitive: "add"
            // or "remove" throw too, so ExecuteChange only ever sees exactly "Add" or "Remove".
            if ((op != "Add") && (op != "Remove"))
            {
                throw new Exception("ChangeRequest_ChangeIISBinding supports operations 'Add' and 'Remove' only");
            }
        }
        public override string TypeDescription
        {
            get { return "IIS Binding"; }
        }
        public override string ToString()
        {
            return string.Format("{0} binding on IIS port {1}", op, port);
        }
        public override void ExecuteChange()
        {
            if (op == "Add")
            {
                // The target site comes from the proposed configuration, not from this request, so
                // every binding change applies to whichever site actualWebSite names when it runs.
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISBinding: AddWebSiteBinding({0}, {1}, {2})", GlobalState._proposedConfiguration.actualWebSite, port, certThumbprint);
                GlobalState._proposedConfiguration.manager.AddWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port, certThumbprint);
            }
            else if (op == "Remove")
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISBinding: RemoveWebSiteBinding({0}, {1})", GlobalState._proposedConfiguration.actualWebSite, port);
                GlobalState._proposedConfiguration.manager.RemoveWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port);
            }
       }
    }

    class ChangeRequest_ChangeGWSBinding : ChangeRequest
    {
        /// <summary>
        /// Kept as a string; the value "0" has a special meaning in ToString.
        /// </summary>
        private string port;

        public ChangeRequest_ChangeGWSBinding(string _port)
        {
            port = _port;
        }
        public override string TypeDescription
        {
            get { return "GWS SSL Port"; }
        }
        public override string ToString()
        {
            // For example port "0" reads "Gateway Server SSL listening port is < disabled >",
            // while "5432" is shown as is.
            return string.Format("Gateway Server SSL listening port is {0}",
                port == "0" ? "< disabled >" : port);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSBinding: UpdateGwsPortBinding({0}, {1})", "SSL", port);
            GlobalState._proposedConfiguration.manager.UpdateGwsPortBinding("SSL", port); // yep, we only do SSL for now
        }
    }

    class ChangeRequest_ChangeIISCertificate : ChangeRequest
    {
        /// <summary>
        /// Must not be null: ToString reads cert.Description, and ExecuteChange passes the whole
        /// object to AlterWebSiteBinding rather than only its thumbprint.
        /// </summary>
        private CertificateInfo cert;
        private string port;
        public ChangeRequest_ChangeIISCertificate(CertificateInfo _cert, string _port)
        {
            cert = _cert;
            port = _port;
        }
        public override string TypeDescription
        {
            get { return "IIS Certificate"; }
        }
        public override string ToString()
        {
            return string.Format("Select certificate {0} on IIS port {1}", cert.Description, port);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISCertificate: AlterWebSiteBinding({0}, {1}, {2})", GlobalState._proposedConfiguration.actualWebSite, port, cert);
            GlobalState._proposedConfiguration.manager.AlterWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port, cert);
        }
    }

    class ChangeRequest_ChangeGWSCertificate : ChangeRequest
    {
        private CertificateInfo cert;
        public ChangeRequest_ChangeGWSCertificate(CertificateInfo _cert)
        {
            cert = _cert;
        }
        public override string TypeDescription
        {
            get { return "GWS Certificate"; }
        }
        public override string ToString()
        {
            return string.Format("Select certificate {0} into Gateway Server", cert.Description);
        }
        public override void ExecuteChange()
        {
            CertificateUtils certUtil = new CertificateUtils();
            // The private-key read right is granted only when a GWS service account is known and
            // the certificate has a non-empty thumbprint; otherwise the selection below still
            // runs, without it.
            if (GlobalState._proposedConfiguration.gwsServiceAccount != null &&
                !String.IsNullOrEmpty(cert.Thumbprint))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSCertificate: SetPrivateKeyAccessRightReadForTheUser({0}, {1})", cert.Thumbprint, GlobalState._proposedConfiguration.gwsServiceAccount);
                certUtil.SetPrivateKeyAccessRightReadForTheUser(cert.Thumbprint, GlobalState._proposedConfiguration.gwsServiceAccount);
            }
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSCertificate: UpdateGwsCertficiateSelection({0})", cert);
            // Runs after the access-right step, so by the time the gateway certificate selection
            // changes, the service account already has read access to the key when that step
            // applied.
            GlobalState._proposedConfiguration.manager.UpdateGwsCertficiateSelection(cert);
        }
    }

    class ChangeRequest_WriteRegistryValue : ChangeRequest
    {
        private RegistryView view;
        /// <summary>
        /// No constructor changes this, so every write goes to HKEY_LOCAL_MACHINE, which is why the
        /// log lines prefix the key with "HKLM\\".
        /// </summary>
        private RegistryHive hive = RegistryHive.LocalMachine;
        private string key;
        private string name;
        private object value = null;
        private RegistryValueKind type;
        // default is RegistryValueKind.String, defined just below
        public ChangeRequest_WriteRegistryValue(RegistryView _view, string _key, string _name, string _value)
        {
            view = _view;
            key = _key;
            name = _name;
            value = _value;
            type = RegistryValueKind.String;
        }

        /// <summary>
        /// The value must match the type: Binary needs a byte[] because PrettyValueString casts it,
        /// and DWord needs a value whose ToString parses as an Int64.
        /// </summary>
        public ChangeRequest_WriteRegistryValue(RegistryView _view, string _key, string _name, object _value, RegistryValueKind _type)
        {
            view = _view;
            key = _key;
            name = _name;
            value = _value;
            type = _type;
        }

        public override string TypeDescription
        {
            get { return "Registry"; }
        }

        /// <summary>
        /// Used both for display and for the DWord write below; a null value throws a
        /// NullReferenceException from ToString.
        /// </summary>
        public string PrettyValueString
        {
            get
            {
                if (type == RegistryValueKind.Binary)
                {
                    return CommonHelper.ByteArrayToThumbPrintString((byte[])value);
                }
                else
                {
                    return value.ToString();
                }
            }
        }

        public override string ToString()
        {
            return string.Format("Registry name/value pair [{0}]=[{1}] in '{2}'", name, PrettyValueString, key);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_WriteRegistryValue: SetValue({0}, {1}, {2}, {3})", 
                ("HKLM\\" + key), name, PrettyValueString, type);
            // The view selects the 64-bit or 32-bit registry, so the same key path can land in
            // different places depending on the view passed in.
            RegistryKey hklm = RegistryKey.OpenBaseKey(hive, view);
            // CreateSubKey opens the key if it exists or creates the whole missing path, writable
            // in both cases.
            RegistryKey keyToWrite = hklm.CreateSubKey(key, true);
            // The value goes through its string form, is parsed as a 64-bit number and is narrowed
            // without overflow checks, so "4294967295" becomes the int -1, which stores the same
            // 32 bits as 0xFFFFFFFF.
            if (type == RegistryValueKind.DWord)
            {
                // apparently if value is reg_dword we have to pass an int or we'll get an InvalidCastException
                keyToWrite.SetValue(name, unchecked((int)Int64.Parse(PrettyValueString)), type);
            }
            else
            {
                keyToWrite.SetValue(name, value, type);
            }
            keyToWrite.Close();
            hklm.Close();
        }
    }

    class ChangeRequest_DeleteRegistryValue : ChangeRequest
    {
        private RegistryView view;
        private RegistryHive hive = RegistryHive.LocalMachine;
        private string key;
        private string name;
        public ChangeRequest_DeleteRegistryValue(RegistryView _view, string _key, string _name)
        {
            view = _view;
            key = _key;
            name = _name;
        }

        public override string TypeDescription
        {
            get { return "Registry"; }
        }

        public override string ToString()
        {
            return string.Format("Registry name [{0}] will be deleted in '{1}'", name, key);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_DeleteRegistryValue: DeleteValue({0}, {1})",
                ("HKLM\\" + key), name);
            RegistryKey hklm = RegistryKey.OpenBaseKey(hive, view);
            // OpenSubKey returns null when the key path does not exist, so a missing key is
            // skipped without an error or a log entry.
            RegistryKey keyToWrite = hklm.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue);
            if (keyToWrite != null)
            {
                try
                {
                    // DeleteValue throws when the name is absent; that case and any other failure
                    // is logged and swallowed, so the caller sees success either way.
                    keyToWrite.DeleteValue(name);
                }
                catch (Exception e)
                {
                    Proxy.Log.LogManager.PrxLog.WriteError("ChangeRequest_DeleteRegistryValue: unable to DeleteValue({0}, {1})",
                        ("HKLM\\" + key), name);
                    Proxy.Log.LogManager.PrxLog.WriteException(e);
                }
            }
        }
    }

    class ChangeRequest_AddHttpSysReservation : ChangeRequest
    {
        private string url;
        private string svcAcctName;
        public ChangeRequest_AddHttpSysReservation(string _url, string _svcAcctName)
        {
            url = _url;
            svcAcctName = _svcAcctName;
        }

        public override string TypeDescription
        {
            get { return "HTTP.SYS Reservation"; }
        }

        public override string ToString()
        {
            // The placeholders are swapped relative to the arguments: {1} is the account name and
            // {0} the URL.
            return string.Format("HTTP.SYS Reservation for {1} at [{0}] will be made", url, svcAcctName);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_AddHttpSysReservation: AddURL({0}, {1})", url, svcAcctName);
            HttpSysAPIUtils httpSysUtils = new HttpSysAPIUtils();
            try
            {
                // A non-zero result is treated as failure and reported with the code in the
                // exception message.
                uint result = httpSysUtils.AddURL(url, svcAcctName, true, false, true);
                if (result != 0)
                {
                    throw new Exception(string.Format("ChangeRequest_AddHttpSysReservation for {2} at [{1}] failed, error = {0}", result, url, svcAcctName));
                }
            }
            catch (System.Security.Principal.IdentityNotMappedException e)
            {
                // Only an account that cannot be resolved is turned into a ChangeRequestWarning
                // carrying the account name; other exceptions, including the non-zero result
                // above, propagate unchanged.
                Proxy.Log.LogManager.PrxLog.WriteError("ChangeRequest_AddHttpSysReservation::ExecuteChange error:");
                Proxy.Log.LogManager.PrxLog.WriteException(e);
                throw new ChangeRequestWarning(string.Format("Warning: {0} not found - this is unexpected in production.\r\n", svcAcctName));
            }
        }
    }

    class ChangeRequest_RemoveHttpSysReservation : ChangeRequest
    {
        private string url;
        public ChangeRequest_RemoveHttpSysReservation(string _url)
        {
            url = _url;
        }

        public override string TypeDescription
        {
            get { return "HTTP.SYS Reservation"; }
        }

        public override string ToString()
        {
            return string.Format("HTTP.SYS Reservation for [{0}] will be removed", url);
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_RemoveHttpSysReservation: RemoveURL({0})", url);
            HttpSysAPIUtils httpSysUtils = new HttpSysAPIUtils();
            if (httpSysUtils == null)
            {
                throw new Exception(string.Format("ChangeRequest_RemoveHttpSysReservation for [{0}]  failed, unable to create HttpSysAPIUtils", url));
            }
            // Any non-zero return code becomes an exception that includes the URL and the code.
            uint result = httpSysUtils.RemoveURL(url);
            if (result != 0)
            {
                throw new Exception(string.Format("ChangeRequest_RemoveHttpSysReservation for [{0}]  failed, error = {1}", url, result));
            }
        }
    }

    class ChangeRequest_ApplyMultitenantConfigurationScript : ChangeRequest
    {
        /// <summary>
        /// Supplied by the caller; unlike the other requests this one does not go through
        /// GlobalState.
        /// </summary>
        ProxyDbHelper.FarmDbInfo _dbInfo;

        public ChangeRequest_ApplyMultitenantConfigurationScript(ProxyDbHelper.FarmDbInfo dbInfo) 
        {
            _dbInfo = dbInfo;
        }

        public override string TypeDescription
        {
            get { return "MultiTenant Mode"; }
        }

        public override string ToString()
        {
            return string.Format("SQL Script will be run to update database");
        }
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ApplyMultitenantConfigurationScript");
            // The script text comes from DatabaseScripts and is the same for every instance, which
            // is why ToString does not mention any parameters.
            string sql = DatabaseScripts.ConvertDatabaseToMultitenant;
            _dbInfo.ExecuteNonQueryWithTimeout(0, sql); // high timeout as this script might update many records
        }
    }

    /// <summary>
    /// The requests built here are only returned, not executed.
    /// </summary>
    class ChangeRequestTesting
    {
        /// <summary>
        /// Builds a list of sample change requests for the local machine.
        /// </summary>
        /// <returns></returns>
        public static List<ChangeRequest> GetChangeRequestTestList()
        {
            // prep
            List<ChangeRequest> result = new List<ChangeRequest>();
            string machineName = HelperUtils.GetMachineFQDN();

            CertificateUtils certUtils = new CertificateUtils();
            List<CertificateInfo> certInfos = certUtils.FindMatchingCertificates(machineName);
            // we pick the cert with the latest expiration date
            certInfos.Sort((CertificateInfo a, CertificateInfo b) => { return b.ExpirationDate.CompareTo(a.ExpirationDate); });
            // If no certificate matches the machine name the list is empty and this index throws
            // an ArgumentOutOfRangeException.
            CertificateInfo certInfo = certInfos[0];

            // Reading GlobalState.machineGuid runs GlobalState's static constructor first if it
            // has not run yet.
            result.Add(new ChangeRequest_UpdatePrxComponentMachineName("2" /* gw = 2 */, GlobalState.machineGuid, machineName));
            result.Add(new ChangeRequest_UpdatePIMSetting("IdentityManagerRoot", "https://" + machineName + "/auth/"));
            // The same certificate is used for the IIS binding and the gateway certificate
            // request.
            result.Add(new ChangeRequest_ChangeIISBinding("Add", "4321", certInfo));
            result.Add(new ChangeRequest_ChangeGWSBinding("5432"));
            result.Add(new ChangeRequest_ChangeGWSCertificate(certInfo));
            result.Add(new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, "Software\\Proxy Networks, Inc.\\Proxy v10\\Proxy Gateway", "TestName", "TestValue"));
            return result;
        }
    }
}
