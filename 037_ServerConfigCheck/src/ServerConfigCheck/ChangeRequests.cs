/*
 * Defines ChangeRequest subclasses, and each one describes a single configuration change.
 * TypeDescription gives its category, ToString gives a line for display, GetRequirements reports
 * what must be reloaded or restarted afterwards, and ExecuteChange applies the change.
 * Constructors only store their inputs. ExecuteChange reads the shared GlobalState (the proposed
 * configuration and changemanager) at the moment it runs, so that state must already be set. Most
 * failures reach the caller as exceptions with a wrapped message. A failed private-key grant for
 * IIS and a failed registry delete are only logged. An unmapped account in an HTTP.SYS reservation
 * becomes a ChangeRequestWarning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;

using Microsoft.Win32;

using Proxy.Log;
using ProxyServerConfigUtil;
using ProxyHelperManaged;
using System.Security.AccessControl;
using System.Security.Principal;

using static Proxy.Log.LogManager;
    

namespace ServerConfigCheck
{
    /// <summary>
    /// Binds a certificate to a port on the IIS site named in the proposed configuration. When a
    /// service account is given, it first grants read access to the certificate's private key.
    /// </summary>
    class ChangeRequest_ChangeIISCertificate : ChangeRequest
    {
        private PrxCertificateLib.CertificateInfo cert;
        private string port;
        private string svcaccount;

        public ChangeRequest_ChangeIISCertificate(PrxCertificateLib.CertificateInfo _cert, string _port, string _svcaccount)
        { cert = _cert; port = _port; svcaccount = _svcaccount; }

        public override string TypeDescription { get { return "IIS Certificate"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string ToString()
        {
            string res = String.Format("Select certificate {0} on IIS port {1}", cert.Description, port);
            return res;
        }

        public override void ExecuteChange()
        {
            // A null or empty account skips both key grants, and the binding is still changed.
            if (!String.IsNullOrEmpty(svcaccount))
            {
                try
                {
                    // grant access on the key itself and the parent directory
                    // gws binding needs access to key, proxyadmin needs parent for key management
                    PrxLog.WriteInfo("ChangeRequest_ChangeIISCertificate: Grant PvtKey Access({0}, {1})", cert.Thumbprint, svcaccount);
                    // Both grants share one try block, so if the IIS grant throws, the user grant
                    // is skipped. The exception is logged and swallowed, so the binding below
                    // still runs.
                    PrxCertificateLib.CertificateUtils cu = new PrxCertificateLib.CertificateUtils();
                    cu.SetPrivateKeyAccessRightReadForTheIIS(cert.Thumbprint);
                    cu.SetPrivateKeyAccessRightReadForTheUser(cert.Thumbprint, svcaccount);
                }
                catch (System.Exception ex)
                {
                    PrxLog.WriteInfo("ChangeRequest_ChangeIISCertificate: ERROR granting access rights");
                    PrxLog.WriteException(ex);
                }
            }

            PrxLog.WriteInfo("ChangeRequest_ChangeIISCertificate: AlterWebSiteBinding({0}, {1}, {2})", GlobalState._proposedConfiguration.actualWebSite, port, cert);
            // This call is outside any try block, so a binding failure propagates to the caller.
            GlobalState.changemanager.AlterWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port, cert);
        }

    }

    /// <summary>
    /// Selects a certificate for the gateway server. It returns ReloadGWSCertificate so that the
    /// caller knows the gateway must pick up the new certificate after the change.
    /// </summary>
    class ChangeRequest_ChangeGWSCertificate : ChangeRequest
    {
        private PrxCertificateLib.CertificateInfo cert;

        public ChangeRequest_ChangeGWSCertificate(PrxCertificateLib.CertificateInfo _cert)
        { cert = _cert; }

        public override string TypeDescription { get { return "GWS Certificate"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.ReloadGWSCertificate; }

        public override string ToString()
        {
            string res = String.Format("Select certificate {0} into Gateway Server", cert.Description);
            return res;
        }

        public override void ExecuteChange()
        {
            PrxCertificateLib.CertificateUtils cu = new PrxCertificateLib.CertificateUtils();
            // The key grant runs only when a gateway service account is set and the certificate
            // has a thumbprint. The selection update below runs in every case.
            if (GlobalState._proposedConfiguration.gwsServiceAccount != null && !String.IsNullOrEmpty(cert.Thumbprint))
            {
                PrxLog.WriteInfo("ChangeRequest_ChangeGWSCertificate: SetPrivateKeyAccessRightReadForTheUser({0}, {1})", cert.Thumbprint, GlobalState._proposedConfiguration.gwsServiceAccount);
                cu.SetPrivateKeyAccessRightReadForTheUser(cert.Thumbprint, GlobalState._proposedConfiguration.gwsServiceAccount);
            }
            PrxLog.WriteInfo("ChangeRequest_ChangeGWSCertificate: UpdateGwsCertficiateSelection({0})", cert);
            GlobalState.changemanager.UpdateGwsCertficiateSelection(cert);
        }

    }


    /// <summary>
    /// Writes one named value under a key in HKEY_LOCAL_MACHINE. The hive is fixed, and the view
    /// chooses between the 32-bit and 64-bit registry. The finalize requirement is supplied by the
    /// caller and defaults to None.
    /// </summary>
    class ChangeRequest_WriteRegistryValue : ChangeRequest
    {
        private Microsoft.Win32.RegistryView view;
        private string key;
        private string name;
        private object value;
        private RegistryHive hive = RegistryHive.LocalMachine;
        private RegistryValueKind type;
        private ChangeRequestFinalizeRequirements reqts;

        /// <summary>
        /// This string overload always stores the value as RegistryValueKind.String.
        /// </summary>
        public ChangeRequest_WriteRegistryValue(Microsoft.Win32.RegistryView _view, string _key, string _name, string _value, ChangeRequestFinalizeRequirements _reqts = ChangeRequestFinalizeRequirements.None)
        { view = _view; key = _key; name = _name; value = _value; type = RegistryValueKind.String; reqts = _reqts; }

        /// <summary>
        /// With this overload, the value's runtime type has to suit the chosen kind. SetValue
        /// throws ArgumentException otherwise, and the DWORD path below expects the value's text to
        /// be an integer.
        /// </summary>
        public ChangeRequest_WriteRegistryValue(Microsoft.Win32.RegistryView _view, string _key, string _name, object _value, RegistryValueKind _type, ChangeRequestFinalizeRequirements _reqts = ChangeRequestFinalizeRequirements.None)
        { view = _view; key = _key; name = _name; value = _value; type = _type; reqts = _reqts; }

        public override string TypeDescription { get { return "Registry"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return reqts; }

        /// <summary>
        /// Gives a readable form of the value for logs and display. Binary values must be a byte[],
        /// or the cast throws InvalidCastException; they are turned into text by CommonHelper.
        /// Every other kind uses ToString, so a null value throws NullReferenceException.
        /// </summary>
        public string PrettyValueString
        {
            get
            {
                if (type == RegistryValueKind.Binary)
                    return CommonHelper.ByteArrayToThumbPrintString((byte[])value);
                else
                    return value.ToString();
            }
        }

        public override string ToString()
        {
            string res = string.Format("Registry name/value pair [{0}]=[{1}] in '{2}'", name, PrettyValueString, key);
            return res;
        }

        public override void ExecuteChange()
        {
            // The log shows an HKLM\ prefix for both registry views.
            PrxLog.WriteInfo("ChangeRequest_WriteRegistryValue: SetValue({0}, {1}, {2}, {3})", @"HKLM\" + key,name,PrettyValueString, type);
            RegistryKey rgRoot = RegistryKey.OpenBaseKey(hive, view);
            // CreateSubKey opens the key if it exists and otherwise creates the whole path. It
            // returns the key with write access, so a missing key is not an error.
            RegistryKey rgProxy = rgRoot.CreateSubKey(key, true);
            // A DWORD value is parsed again from its text as Int64 and written as its low 32 bits,
            // so values from -2147483648 to 4294967295 are stored as given. Text that is not a
            // number throws FormatException before anything is written.
            if(type==RegistryValueKind.DWord)
            {
                // workaround broken feature of Microsoft RegistryKey.SetValue for DWORD containing values over INT32_MAX (what a royal pain)
                // https://github.com/dotnet/runtime/pull/63803
                rgProxy.SetValue(name, unchecked((int)long.Parse(PrettyValueString)), type);
            }
            else
            {
                // Kinds other than DWORD pass the stored object through unchanged.
                rgProxy.SetValue(name, value, type);
            }
            // The subkey is closed before the base key it was opened from.
            rgProxy.Close(); rgRoot.Close();
        }

    }

    /// <summary>
    /// Deletes one named value under a key in HKEY_LOCAL_MACHINE in the given registry view.
    /// </summary>
    class ChangeRequest_DeleteRegistryValue : ChangeRequest
    {
        private Microsoft.Win32.RegistryView view;
        private string key;
        private string name;
        private RegistryHive hive = RegistryHive.LocalMachine;
        private ChangeRequestFinalizeRequirements reqts;

        public ChangeRequest_DeleteRegistryValue(Microsoft.Win32.RegistryView _view, string _key, string _name, ChangeRequestFinalizeRequirements _reqts = ChangeRequestFinalizeRequirements.None)
        { view = _view; key = _key; name = _name; reqts = _reqts; }

        public override string TypeDescription { get { return "Registry"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return reqts; }

        public override string ToString()
        {
            string res = string.Format("Registry name [{0}] will be deleted in '{1}'", name, key);
            return res;
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_DeleteRegistryValue: DeleteValue({0}, {1})", @"HKLM\" + key,name);
            RegistryKey rgRoot = RegistryKey.OpenBaseKey(hive, view);
            // The key is opened with only the SetValue right, which is the right DeleteValue
            // needs. If the key does not exist, OpenSubKey returns null and the change does
            // nothing.
            RegistryKey rgProxy = rgRoot.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);
            if (rgProxy != null)
            {
                try
                {
                    // A value that does not exist makes DeleteValue throw. That exception, like
                    // any other here, is logged and not rethrown, so the caller sees success.
                    rgProxy.DeleteValue(name);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteError("ChangeRequest_DeleteRegistryValue: unable to DeleteValue({0}, {1})", @"HKLM\" + key,name);
                    PrxLog.WriteException(ex);
                }
            }
        }
    }


    /// <summary>
    /// Reserves a URL in HTTP.SYS for a service account through HttpSysAPIUtils.AddURL.
    /// </summary>
    class ChangeRequest_AddHttpSysReservation : ChangeRequest
    {
        private string url;
        private string svcAcctName;

        public ChangeRequest_AddHttpSysReservation(string _url, string _svcAcctName)
        { url = _url; svcAcctName = _svcAcctName; }

        public override string TypeDescription { get { return "HTTP.SYS Reservation"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string ToString()
        {
            // The placeholders are swapped, so {1} prints the account and {0} prints the URL.
            string res = string.Format("HTTP.SYS Reservation for {1} at [{0}] will be made", url, svcAcctName);
            return res;
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_AddHttpSysReservation: AddURL({0}, {1})", url, svcAcctName);
            HttpSysAPIUtils utils = new HttpSysAPIUtils();
            try
            {
                // A nonzero status becomes a plain Exception carrying the status. That exception
                // is not caught below and reaches the caller.
                uint status = utils.AddURL(url, svcAcctName, true, false, true);
                if (status != 0)
                    throw new Exception(String.Format("ChangeRequest_AddHttpSysReservation for {2} at [{1}] failed, error = {0}",
                        status, url, svcAcctName));
            }
            catch (IdentityNotMappedException ex)
            {
                PrxLog.WriteError("ChangeRequest_AddHttpSysReservation::ExecuteChange error:");
                PrxLog.WriteException(ex);
                // Only an account that cannot be mapped to a Windows identity is turned into a
                // ChangeRequestWarning. Other exceptions pass through unchanged.
                throw new ChangeRequestWarning(String.Format("Warning: {0} not found - this is unexpected in production.\r\n", svcAcctName));
            }
        }

    }


    /// <summary>
    /// Removes an HTTP.SYS URL reservation. Any nonzero status from RemoveURL is thrown as an
    /// Exception that includes the URL and the status.
    /// </summary>
    class ChangeRequest_RemoveHttpSysReservation : ChangeRequest
    {
        private string url;

        public ChangeRequest_RemoveHttpSysReservation(string _url)
        { url = _url; }

        public override string TypeDescription { get { return "HTTP.SYS Reservation"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string ToString()
        {
            string res = string.Format("HTTP.SYS Reservation for [{0}] will be removed", url);
            return res;
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_RemoveHttpSysReservation: RemoveURL({0})", url);
            HttpSysAPIUtils utils = new HttpSysAPIUtils();
            if (utils == null)
                throw new Exception(String.Format("ChangeRequest_RemoveHttpSysReservation for [{0}]  failed, unable to create HttpSysAPIUtils",
                    url));
            uint status = utils.RemoveURL(url);
            if (status != 0)
                throw new Exception(String.Format("ChangeRequest_RemoveHttpSysReservation for [{0}]  failed, error = {1}",
                    url, status));
        }

    }


    /// <summary>
    /// Replaces the stored license keys with the given list through changemanager. It returns
    /// ReloadGWSLicenses so that the gateway reloads them afterwards.
    /// </summary>
    class ChangeRequest_SetLicenseKeys : ChangeRequest
    {
        private List<string> keys;

        public ChangeRequest_SetLicenseKeys(List<string> _keys)
        { keys = _keys; }

        public override string TypeDescription { get { return "Update License Keys"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.ReloadGWSLicenses; }

        public override string ToString()
        {
            string res = string.Format("Update license keys to the specified list");
            return res;
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_SetLicenseKeys");

            try
            {
                GlobalState.changemanager.WriteLicenseKeys(keys);
            }
            catch (Exception ex)
            {
                // Only the message of the original exception is kept in the new one.
                throw new Exception("Could not save license keys to database: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Creates a directory and gives an account Modify rights on it. The rights are inherited by
    /// the files and subdirectories inside it.
    /// </summary>
    class ChangeRequest_CreateDirectoryAndGrantAccess : ChangeRequest
    {
        private string _label, _path, _accountName;

        public ChangeRequest_CreateDirectoryAndGrantAccess(string label, string path, string accountName)
        { _label = label; _path = path; _accountName = accountName; }

        public override string TypeDescription { get { return "Directory"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string ToString()
        {
            return string.Format("Create {0} '{1}' and grant read/write access to '{2}'", _label, _path, _accountName);
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_CreateDirectoryAndGrantAccess: creating '{0}' and granting Modify access to '{1}'", _path, _accountName);

            try
            {
                // CreateDirectory also creates any missing parent directories. It does nothing if
                // the path already exists, so running this on an existing directory only adds the
                // access rule.
                DirectoryInfo di = Directory.CreateDirectory(_path);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("ChangeRequest_CreateDirectoryAndGrantAccess: error creating directory:");
                PrxLog.WriteException(ex);
                throw new Exception(string.Format("Failed to create directory '{0}': {1}", _path, ex.Message));
            }

            // This second stage has its own error message. If granting fails, the directory
            // created above stays in place.
            try
            {
                DirectoryInfo info = new DirectoryInfo(_path);
                DirectorySecurity secureFile = info.GetAccessControl();
                // With ObjectInherit and ContainerInherit and PropagationFlags.None, the rule
                // applies to the directory itself and to every file and subdirectory below it.
                FileSystemAccessRule rule = new FileSystemAccessRule(_accountName, FileSystemRights.Modify,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, 
                    PropagationFlags.None, AccessControlType.Allow);
                // AddAccessRule merges the new rule into the existing list, and existing entries
                // are kept. The new list takes effect only when SetAccessControl writes it back.
                secureFile.AddAccessRule(rule);
                info.SetAccessControl(secureFile);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("ChangeRequest_CreateDirectoryAndGrantAccess: error granting access:");
                PrxLog.WriteException(ex);
                throw new Exception(string.Format("Failed to grant access on '{0}' to '{1}': {2}", _path, _accountName, ex.Message));
            }
        }
    }


    /// <summary>
    /// Grants an account Modify rights on an existing directory, using the same inherited rule as
    /// the create-and-grant request. A missing directory makes GetAccessControl throw, and that
    /// error is wrapped like any other.
    /// </summary>
    class ChangeRequest_GrantDirectoryAccess : ChangeRequest
    {
        private string _label, _path, _accountName;

        public ChangeRequest_GrantDirectoryAccess(string label, string path, string accountName)
        { _label = label; _path = path; _accountName = accountName; }

        public override string TypeDescription { get { return "Directory Access"; } }
        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string ToString()
        {
            return string.Format("Grant read/write access on {0} '{1}' to '{2}'", _label, _path, _accountName);
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_GrantDirectoryAccess: granting Modify access on '{0}' to '{1}'", _path, _accountName);
            try
            {
                DirectoryInfo info = new DirectoryInfo(_path);
                DirectorySecurity secureFile = info.GetAccessControl();
                FileSystemAccessRule rule = new FileSystemAccessRule(_accountName, FileSystemRights.Modify,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None, AccessControlType.Allow);
                secureFile.AddAccessRule(rule);
                info.SetAccessControl(secureFile);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("ChangeRequest_GrantDirectoryAccess: error:");
                PrxLog.WriteException(ex);
                throw new Exception(string.Format("Failed to grant access on '{0}' to '{1}': {2}", _path, _accountName, ex.Message));
            }
        }
    }

    /// <summary>
    /// Stores database connection credentials, either for admin access (the default) or for service
    /// access.
    /// </summary>
    class ChangeRequest_WriteSQLConnectionInfo : ChangeRequest
    {
        private ProxyDbHelper.PrxDbConnectionInfo newInfo;
        private bool bAdmin;
        public ChangeRequest_WriteSQLConnectionInfo(ProxyDbHelper.PrxDbConnectionInfo _newInfo, bool _bAdmin=true)
        { newInfo = _newInfo; bAdmin = _bAdmin; }

        public override string TypeDescription { get { return "Database Access"; } }

        /// <summary>
        /// Admin credentials need no finalize step. Service credentials report RestartAllServices
        /// instead.
        /// </summary>
        public override ChangeRequestFinalizeRequirements GetRequirements() 
        { 
            if (bAdmin)
                return ChangeRequestFinalizeRequirements.None;
            else
                return ChangeRequestFinalizeRequirements.RestartAllServices;
        }

        public override string ToString()
        {
            string description = string.Format("Server={0}, Database={1}", newInfo.DbInstanceName, newInfo.DbName);
            // An authentication type not listed here adds nothing, so the text shows only the
            // server and the database.
            switch(newInfo.SqlAuthentication)
            {
                case ProxyDbHelper.SqlAuthenticationType.WindowsIntegrated:
                    description += string.Format(", Windows Authentication");
                    break;
                case ProxyDbHelper.SqlAuthenticationType.SqlAccountExplicitCredentials:
                    description += string.Format(", SQL Account user={0}", newInfo.Username);
                    break;
                case ProxyDbHelper.SqlAuthenticationType.WindowsExplicitCredentials:
                    description += string.Format(", Windows user={0}", newInfo.Username);
                    break;
                case ProxyDbHelper.SqlAuthenticationType.AzureADExplicitCredentials:
                    description += string.Format(", AzureAD user={0}", newInfo.Username);
                    break;
            }
            if (bAdmin)
                return string.Format("Set Admin Access ({0})", description);
            else
                return string.Format("Set Service Access ({0})", description);
        }

        public override void ExecuteChange()
        {
            PrxLog.WriteInfo("ChangeRequest_WriteSQLConnectionInfo");

            try
            {
                // After admin credentials are written, changemanager rebuilds its database helper.
                // Service credentials take no further step here.
                newInfo.WriteCredentials(bAdmin);
                if (bAdmin)
                {
                    GlobalState.changemanager.InitializeDatabaseHelper();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not set database access: " + ex.Message);
            }
        }
    }
}
