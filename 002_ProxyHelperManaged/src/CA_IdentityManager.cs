/*
 * Windows Installer custom actions for the server products, together with the helpers they share.
 * StoreCustomActionData reads installer properties, fills in the web site name, app pool and ports
 * from existing registry settings for upgrades, and packs the values into two serialized strings:
 * one without passwords and one with "$"-prefixed passwords. It assigns each string to properties
 * named after the deferred actions that will read it. The later actions read those values back
 * through CustomActionData, strip the "$" prefix, and call CommonHelper, FarmDbInfo or
 * SharedProductHelper. MsiSession wraps the installer session for the shared helpers, and every
 * action builds one first so that LogManager output reaches the installer log.
 */
using Microsoft.Win32;
using ProxyDbHelper;
using ProxyServerWixHelper;
using Proxy.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WixToolset.Dtf.WindowsInstaller;

// **WARNING** - if creating helper functions, the .NET Framework 3.5 class LibraryController does not see derived
// classes without attribute tagging, and so the entire CA will fail with a seemingly unrelated error message.
// This means you should always create utility functions using "internal static" or break them out into another class.

namespace ProxyHelperManaged
{
    /// <summary>
    /// Stateless helpers used by the custom actions below. Each method reads the registry or the
    /// database configuration afresh on every call and caches nothing.
    /// </summary>
    internal static class InternalHelperFunctions
    {
        /// <summary>
        /// Builds the HKLM subkey path for a product by appending that product's path constant to
        /// the common root key. The match uses ==, so it is exact and case-sensitive. An unknown
        /// product is logged through msi and yields null.
        /// </summary>
        public static string MapCurrentProductToRegistrySubkey(MsiSession msi, string productType)
        {
            if (productType == CommonHelper.PRODUCT_GATEWAY)
            {
                return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_GWS_REG_PATH;
            }
            else if (productType == CommonHelper.PRODUCT_WEBCONSOLE)
            {
                return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_WC_REG_PATH;
            }
            else if (productType == CommonHelper.PRODUCT_PIM)
            {
                return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_PIM_REG_PATH;
            }
            else if (productType == CommonHelper.PRODUCT_AUTHMGR)
            {
                // The auth manager and web applications entries use the v11 path constants but sit
                // under the same v10 root key as the other products.
                return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_AUTHMGR_REG_PATH;
            }
            else if (productType == CommonHelper.PRODUCT_WEBAPPLICATIONS)
            {
                return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_WEBAPPS_REG_PATH;
            }
            // A null result is not checked here; ConfigureWebApplicationAppPool passes it straight
            // to LoadSecureSiteParams.
            msi.Log("Error in MapCurrentProductToRegistrySubkey({0}) - not known server product", productType);
            return null;
        }

        /// <summary>
        /// Routes LogManager.PrxLog output into the installer log through an MsiSessionLogger. The
        /// MsiSession constructor calls this, so LogManager.PrxLog should only be used after an
        /// MsiSession has been built for the session.
        /// </summary>
        static public void SetupProxyLogging(Session SessionObj)
        {
            LogManager.InitializeFromIPrxLog(new MsiSessionLogger(SessionObj));
        }

        /// <summary>
        /// Looks up the connection info in two steps: first the v11 settings, then, only if that
        /// throws, the SQL parameters from the PIM registry key. Both failures are logged and
        /// swallowed, so callers get null instead of an exception when nothing is registered.
        /// </summary>
        public static PrxDbConnectionInfo CollectDbConnectionInfo(Session SessionObj)
        {
            PrxDbConnectionInfo dbInfo = null;

            try
            {
                // First, try v11 style database information
                dbInfo = new PrxDbConnectionInfo(true);
            }
            catch( Exception e )
            {
                LogManager.PrxLog.WriteWarning("Failed to find v11 style database info, will try v10.5 style...");
                LogManager.PrxLog.WriteException(e);
            }

            // If there wasn't a v11.0 style database configured, then let's read from PIM
            // (since in v10/10.5, we assumed PIM/GWS/WC were all the same database)
            if (dbInfo == null)
            {
                try
                {
                    // Reads every SQL parameter from the PIM product key. A null or empty user
                    // name or password is turned into string.Empty before the connection info is
                    // built.
                    var sqlParameters = new ServerProductConfiguration(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_PIM_REG_PATH, true).ReadAllSqlParameters(true);
                    dbInfo = new PrxDbConnectionInfo(
                        sqlParameters.SqlServerAndInstance,
                        sqlParameters.SqlDatabaseName,
                        sqlParameters.authType,
                        String.IsNullOrEmpty(sqlParameters.authUsername) ? string.Empty : sqlParameters.authUsername,
                        String.IsNullOrEmpty(sqlParameters.authPassword) ? string.Empty : sqlParameters.authPassword
                    );

                }
                catch (Exception e)
                {
                    // This second failure is logged as an error rather than rethrown, so dbInfo
                    // stays null and the caller decides what to do.
                    LogManager.PrxLog.WriteError("Failed to find v10.5 style database info...");
                    LogManager.PrxLog.WriteException(e);
                }
            }

            return dbInfo;
        }

        /// <summary>
        /// Tries only the v11 settings built with false, and has no registry fallback. It returns
        /// null when that constructor throws.
        /// </summary>
        public static PrxDbConnectionInfo CollectDbConnectionInfoForService(Session SessionObj)
        {
            PrxDbConnectionInfo dbInfo = null;

            try
            {
                // First, try v11 style database information - but only for Windows Authentication (not SQL user)
                dbInfo = new PrxDbConnectionInfo(false);
            }
            catch( Exception e )
            {
                LogManager.PrxLog.WriteWarning("CollectDbConnectionInfoForService: Failed to find v11 style database info");
                LogManager.PrxLog.WriteException(e);
            }

            return dbInfo;
        }
    }

    /// <summary>
    /// Adapts the installer Session to the IMsi interface so that the shared helper classes can
    /// read and set properties, log, and show dialogs through one object. It keeps the session it
    /// was built with for its whole life.
    /// </summary>
    public class MsiSession : IMsi
    {
        Session session = null;

        public MsiSession(Session SessionObj)
        {
            session = SessionObj;
            InternalHelperFunctions.SetupProxyLogging(SessionObj);
        }

        /// <summary>
        /// Returns an empty string if reading the property throws. The value is logged before
        /// formatting; when the name contains the case-sensitive text "PASSWORD" and the value is
        /// non-empty, the value is masked, while an empty password is logged as empty. With Format
        /// set, the result also goes through session.Format, which resolves bracketed references
        /// such as [TempFolder].
        /// </summary>
        public string GetProperty(string PropertyName, bool Format = false)
        {
            string strOutput = "";
            try
            {
                strOutput = session[PropertyName];
            }
            catch (Exception e)
            {
                session.Log("GetProperty exception: {0}", e.Message);
            }
            if (PropertyName.Contains("PASSWORD") == true && strOutput.Length > 0)
            {
                session.Log("{0}=**passwordvaluehidden**", PropertyName);
            }
            else
            {
                session.Log("{0}={1}", PropertyName, strOutput);
            }
            if (Format)
            {
                strOutput = session.Format(strOutput);
            }
            return strOutput;
        }

        /// <summary>
        /// Returns false instead of throwing when the assignment fails. The exception message goes
        /// to the installer log.
        /// </summary>
        public bool SetProperty(string PropertyName, string PropertyValue)
        {
            bool bSetOk = false;
            try
            {
                session[PropertyName] = PropertyValue;
                bSetOk = true;
            }
            catch (Exception e)
            {
                session.Log("SetProperty exception: {0}", e.Message);
            }
            return bSetOk;
        }

        /// <summary>
        /// Prefixes the format string with the name of the nearest method outside this class. For
        /// example, a call from GetDbPIMApplicationPoolUserAccount is logged as
        /// "GetDbPIMApplicationPoolUserAccount: ...".
        /// </summary>
        public void Log(String Format, params object[] Arguments)
        {
            // Intercept this function call
            Format = FindCallingMethod() + ": " + Format;
            session.Log(Format, Arguments);
        }

        public void Log(Exception exc)
        {
            // With a single string argument, this call binds to the private Log(string) rather
            // than the params overload. The text is therefore written as-is without a second
            // prefix, and braces inside an exception message are not treated as format
            // placeholders.
            Log(String.Format("{0}: Function '{1}' generated: {2}\nCall stack:\n{3}", FindCallingMethod(), exc.Message, exc.GetType().FullName, exc.StackTrace));

            // Log any/all inner exceptions
            var iexc = exc.InnerException;
            // Walks the InnerException chain to its end and writes one entry per level, each with
            // its own message, type name and stack trace.
            while (iexc != null)
            {
                Log(String.Format("-- Function '{0}' generated: {1}\nCall stack:\n{2}", iexc.Message, iexc.GetType().FullName, iexc.StackTrace));
                iexc = iexc.InnerException;
            }
        }

        /// <summary>
        /// Logs the message, then shows it as a user message box through session.Message and
        /// returns the button result as a uint. The caller's flags are always combined with error
        /// icon, first default button and OK button.
        /// </summary>
        public uint ShowErrorDialog(MessageBoxFlags MBFlags, String Format, params object[] Arguments)
        {
            Log(Format, Arguments);

            // Create a record to reference the message.
            Record record = new Record(2);
            record.SetString(0, "[1]");
            record.SetString(1, String.Format(Format, Arguments));

            // Format message box flags
            MessageBoxFlags mbFlags = MBFlags;
            mbFlags |= MessageBoxFlags.IsError;
            mbFlags |= MessageBoxFlags.DefaultButton1;
            mbFlags |= MessageBoxFlags.OkButton;

            // Windows Installer reads the message box style from the low bits of the message type,
            // so the flag values are OR'd into InstallMessage.User.
            return (uint)session.Message(InstallMessage.User | (InstallMessage)mbFlags, record);
        }

        public string FormatString(string LineToWrite)
        {
            return session.Format(LineToWrite);
        }

        /// <summary>
        /// Writes a line with no prefix or formatting and reports a logging failure as false
        /// instead of throwing. Log(Exception) ignores the result.
        /// </summary>
        private bool Log(string LineToWrite)
        {
            try
            {
                session.Log(LineToWrite);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Searches the current stack from the innermost frame and returns the name of the first
        /// method whose declaring type is not this class. Frame 0 is this method itself, so for a
        /// call chain SetDbPIMApplicationPoolUserAccount → Log → FindCallingMethod the result is
        /// "SetDbPIMApplicationPoolUserAccount". "*****" is returned if every frame belongs to this
        /// class.
        /// </summary>
        private string FindCallingMethod()
        {
            var stackFrames = new StackTrace().GetFrames();
            foreach (var stackFrame in stackFrames)
            {
                if (stackFrame.GetMethod().DeclaringType != GetType())
                {
                    return stackFrame.GetMethod().Name;
                }
            }
            return "*****";
        }

        /// <summary>
        /// Reads a DWORD tuning value from the fixed HKLM key. A missing key (a null regKey), a
        /// missing value, or any other read error all end in the catch block, and a value of
        /// another kind also returns DefaultValue.
        /// </summary>
        public uint GetInstallDiagnosticValue(string Name, uint DefaultValue)
        {
            try
            {
                var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Proxy Networks, Inc.\\Proxy v10");

                if (regKey.GetValueKind(Name) == RegistryValueKind.DWord)
                {
                    // A boxed DWORD comes back as an int, so it must be unboxed to int before it
                    // is converted. A stored 0xFFFFFFFF reads as -1 and becomes 4294967295.
                    return (uint)(int)regKey.GetValue(Name, DefaultValue);
                }
                else
                {
                    return DefaultValue;
                }
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }

        /// <summary>
        /// Writes the caption and message to the installer log only when
        /// Install_DisplayMessageBoxes is non-zero; with the default of 0 nothing is written. No
        /// dialog is shown on either path.
        /// </summary>
        public void ReportDiagnostic(string Caption, string MessageFmt, params object[] Arguments)
        {
            if (GetInstallDiagnosticValue("Install_DisplayMessageBoxes", 0) != 0)
            {
                session.Log("Caption = {0}", Caption);
                session.Log(MessageFmt, Arguments);
            }
        }

    }

    /// <summary>
    /// Custom action entry points. StoreCustomActionData, GetDbPIMApplicationPoolUserAccount,
    /// CheckCompatibleDatabase and DumpIISWebSiteTable work on live session properties or the
    /// session database. The other actions read only the serialized CustomActionData that
    /// StoreCustomActionData prepared for them.
    /// </summary>
    public class IdentityManagerHelper
    {

        /// <summary>
        /// Adds support for upgrading newer versions of Proxy which need to automatically retrieve existing
        /// attributes and upgrade them where appropriate.
        /// </summary>
        /// <param name="SessionObj">current session</param>
        private static void RetrieveServerConfigurationForUpgrade(Session SessionObj, MsiSession msi)
        {
            // Runs only when the app pool or the site name is empty. Each of the two is then
            // overwritten whenever the WebConsole registry holds a non-empty value. For example,
            // with APPPOOL already set and NAME empty, both are replaced if the registry has both.
            if (String.IsNullOrEmpty(SessionObj["PROXY_IIS_WEBSITE_APPPOOL"]) || 
                String.IsNullOrEmpty(SessionObj["PROXY_IIS_WEBSITE_NAME"]))
            {
                try
                {
                    // Always reads the WebConsole key, whichever product is current.
                    ServerProductConfiguration spc = new ServerProductConfiguration(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_WC_REG_PATH, true);
                    if (!String.IsNullOrEmpty(spc.SecureSiteName))
                    {
                        SessionObj["PROXY_IIS_WEBSITE_NAME"] = spc.SecureSiteName;
                    }
                    if (!String.IsNullOrEmpty(spc.SecureSiteAppPool))
                    {
                        SessionObj["PROXY_IIS_WEBSITE_APPPOOL"] = spc.SecureSiteAppPool;
                    }
                }
                catch (Exception upgradeException)
                {
                    // A failure here is only logged; the two properties keep whatever values they
                    // already had.
                    msi.Log("Failed to load WebConsole AppPool/SiteName - error={0}", upgradeException.Message);
                }
            }

            if( String.IsNullOrEmpty(SessionObj["PROXY_IIS_WEBSITE_PORTS"]) )
            {
                List<string> portList = GatewayServerHelper.ReadPROXYPortList(msi);
                // The ports are joined with commas, so ["443","8443"] becomes "443,8443", the form
                // UpdateFQDNEntry splits again later. An empty list gives an empty string.
                SessionObj["PROXY_IIS_WEBSITE_PORTS"] = String.Join(",", portList);
            }
        }

        [CustomAction]
        public static ActionResult StoreCustomActionData(Session SessionObj)
        {
            // Building msi also initializes LogManager, which
            // RetrieveServerConfigurationForUpgrade and the helpers rely on.
            MsiSession msi = new MsiSession(SessionObj);
            ActionResult retVal = ActionResult.Success;
            SessionObj.Log("StoreCustomActionData");
            // CURRENTPRODUCT may be null; each flag below checks for null before comparing.
            string currentProduct = SessionObj["CURRENTPRODUCT"];

            // Each flag is true when CURRENTPRODUCT equals that product constant, ignoring case.
            // Unlike these flags, MapCurrentProductToRegistrySubkey and CreateOrUpdateAppPool
            // compare with case-sensitive ==.
            bool gwsProductIsInstalled = (currentProduct != null && String.Compare(currentProduct, CommonHelper.PRODUCT_GATEWAY, StringComparison.OrdinalIgnoreCase) == 0);
            bool wcProductIsInstalled = (currentProduct != null && String.Compare(currentProduct, CommonHelper.PRODUCT_WEBCONSOLE, StringComparison.OrdinalIgnoreCase) == 0);
            bool pimProductIsInstalled = (currentProduct != null && String.Compare(currentProduct, CommonHelper.PRODUCT_PIM, StringComparison.OrdinalIgnoreCase) == 0);
            bool strongAuthIsInstalled = (currentProduct != null && String.Compare(currentProduct, CommonHelper.PRODUCT_AUTHMGR, StringComparison.OrdinalIgnoreCase) == 0);
            bool webApplicationsIsInstalled = (currentProduct != null && String.Compare(currentProduct, CommonHelper.PRODUCT_WEBAPPLICATIONS, StringComparison.OrdinalIgnoreCase) == 0);

            // Retrieve existing values for upgrade, if needed
            if(gwsProductIsInstalled || wcProductIsInstalled || pimProductIsInstalled || strongAuthIsInstalled || webApplicationsIsInstalled)
            {
                // Runs before anything is stored, so the upgrade values it fills in are included
                // in the strings built below.
                RetrieveServerConfigurationForUpgrade(SessionObj, msi);
            }

            // CustomActionData serializes its key/value pairs through ToString. Deferred actions
            // read them back through Session.CustomActionData.
            CustomActionData Storage = new CustomActionData();
            Storage.Add("CURRENTPRODUCT", currentProduct);

            SessionObj.Log("StoreCustomActionData - storing data for CURRENTPRODUCT={0}", currentProduct);

            // These keys are stored for every product; the product-specific keys follow in the
            // blocks below.
            Storage.Add("ComputerName", SessionObj["ComputerName"]);
            Storage.Add("ProductName", SessionObj["ProductName"]);
            Storage.Add("ProductNameRoot", SessionObj["ProductNameRoot"]);
            Storage.Add("ProductVersion", SessionObj["ProductVersion"]);
            Storage.Add("UPGRADEVERSION", SessionObj["UPGRADEVERSION"]);
            Storage.Add("TempFolder", SessionObj["TempFolder"]);
            Storage.Add("PREFERRED_FQDN", SessionObj["PREFERRED_FQDN"]);
            Storage.Add("PROXY_IIS_WEBSITE_PORTS", SessionObj["PROXY_IIS_WEBSITE_PORTS"]);
            Storage.Add("CERTIFICATE_THUMBPRINT", SessionObj["CERTIFICATE_THUMBPRINT"]);
            Storage.Add("CERTIFICATE_ADD_TO_TRUSTED", SessionObj["CERTIFICATE_ADD_TO_TRUSTED"]);

            if (gwsProductIsInstalled)
            {
                string gwssslport = "";
                // A failed read leaves the empty string, so GWSSSLPORT and GWSSSLDISABLE are
                // always added for the gateway, even when the property could not be read.
                try { gwssslport = SessionObj["GWSSSLPORT"]; }
                catch (Exception) { }

                string gwssslDisable = "";
                try { gwssslDisable = SessionObj["GWSSSLDISABLE"]; }
                catch (Exception) { }

                Storage.Add("GWSACCOUNTNAME", SessionObj["GWSACCOUNTNAME"]);
                Storage.Add("GWSSSLPORT", gwssslport);
                Storage.Add("GWSSSLDISABLE", gwssslDisable);

            }
            if (wcProductIsInstalled)
            {
                Storage.Add("WCACCOUNTNAME", SessionObj["WCACCOUNTNAME"]);
                Storage.Add("PROXY_IIS_WEBSITE_NAME", SessionObj["PROXY_IIS_WEBSITE_NAME"]);
                Storage.Add("PROXY_IIS_WEBSITE_APPPOOL", SessionObj["PROXY_IIS_WEBSITE_APPPOOL"]);

                Storage.Add("ONDEMANDACCESSMODE", SessionObj["ONDEMANDACCESSMODE"]);
                Storage.Add("ONDEMANDCUSTOMURL", SessionObj["ONDEMANDCUSTOMURL"]);

                Storage.Add("REQUIRED_OS_FEATURES", SessionObj["REQUIRED_OS_FEATURES"]);
                Storage.Add("ISIISInstall", SessionObj["ISIISInstall"]);

                // Storage also receives WebRootPath, formatted here from "[$Web_Root]" so the
                // deferred action gets an already resolved directory path.
                Storage.Add("CalculatedProductName", SessionObj["CalculatedProductName"]);

                // Storage of these properties needed by CA_WebConsole
                Storage.Add("WebRootPath", SessionObj.Format("[$Web_Root]"));
            }
            // PIMACCOUNTNAME is added to the password-free storage only for the auth manager and
            // web applications products.
            if (strongAuthIsInstalled || webApplicationsIsInstalled)
            {
                Storage.Add("PIMACCOUNTNAME", SessionObj["PIMACCOUNTNAME"]);
            }

            // Safe to log in full because no password has been added to Storage at this point;
            // passwords go only into PasswordStorage.
            SessionObj.Log("StoreCustomActionData: storage={0}", Storage.ToString());

            // Each property set below carries the name of a deferred action, and Windows Installer
            // hands that property's value to the action as its CustomActionData.
            String No_PasswordConversionNeeded = Storage.ToString();

            // These custom actions do not require the special credential encryption that occurs in other custom actions
            SessionObj["CreateOrRegisterCommonCertificate"] = No_PasswordConversionNeeded;
            SessionObj["ConfigureWebApplicationAppPool"] = No_PasswordConversionNeeded;
            SessionObj["RemoveAppPool"] = No_PasswordConversionNeeded;
            SessionObj["RemoveWiXWebSitePortBinding"] = No_PasswordConversionNeeded;
            SessionObj["DeleteWebSiteOnUninstallWhenEmbedded"] = No_PasswordConversionNeeded;
            SessionObj["FixWebSiteIfWCAlreadyInstalled"] = No_PasswordConversionNeeded;
            SessionObj["SetDbComponentEntry_Install"] = No_PasswordConversionNeeded;
            SessionObj["SetDbComponentEntry_Rollback"] = No_PasswordConversionNeeded;
            SessionObj["SetDbComponentEntry_Uninstall"] = No_PasswordConversionNeeded;
            SessionObj["CreateHttpSysReservationsForGWS"] = No_PasswordConversionNeeded;
            SessionObj["RemoveHttpSysReservationsForGWS"] = No_PasswordConversionNeeded;

            if (gwsProductIsInstalled)
            {
                // These certificate and SSL actions receive data only when the gateway product is
                // being installed.
                SessionObj["SetGatewaySSLCertificate"] = No_PasswordConversionNeeded;
                SessionObj["CreateOrRegisterCommonCertificate"] = No_PasswordConversionNeeded;
                SessionObj["ConfigureGatewaySSLProtocol"] = No_PasswordConversionNeeded;
                SessionObj["SetGatewaySSLCertificatePermissions"] = No_PasswordConversionNeeded;
            }

            if (wcProductIsInstalled)
            {
                // The web site, app pool and OS feature actions receive data only for the
                // WebConsole product.
                SessionObj["EnableOSFeatures"] = No_PasswordConversionNeeded;
                SessionObj["GetDbWCApplicationPoolUserAccount"] = No_PasswordConversionNeeded;
                SessionObj["SaveWCWebSiteParameters"] = No_PasswordConversionNeeded;
                SessionObj["SetDbWCApplicationPoolUserAccount"] = No_PasswordConversionNeeded;
                SessionObj["SetOnDemandApplicationAccess"] = No_PasswordConversionNeeded;
                SessionObj["StartAppPool"] = No_PasswordConversionNeeded;
                SessionObj["StartWebSite"] = No_PasswordConversionNeeded;
                SessionObj["StopAppPool"] = No_PasswordConversionNeeded;
                SessionObj["UpdateAppPoolName"] = No_PasswordConversionNeeded;
                SessionObj["UpdateWebSiteName"] = No_PasswordConversionNeeded;
                SessionObj["UpdateWebSiteToHttps"] = No_PasswordConversionNeeded;
            }

            // Both database component actions receive the password-free data whatever the product.
            SessionObj["SetDbComponentEntry"] = No_PasswordConversionNeeded;
            SessionObj["RemoveDbComponentEntry"] = No_PasswordConversionNeeded;

            // Copies every key from Storage into a second collection, so Storage and its
            // serialized string stay free of passwords.
            CustomActionData PasswordStorage = new CustomActionData();
            foreach (var keyValue in Storage.Keys)
            {
                PasswordStorage.Add(keyValue, Storage[keyValue]);
            }

            // Add passwords
            if (pimProductIsInstalled || strongAuthIsInstalled || webApplicationsIsInstalled)
            {
                // Each password gets a "$" prefix, and the reading actions remove exactly one
                // leading character with Substring(1). "abc" is stored as "$abc" and read back as
                // "abc", and an empty password becomes "$" and is read back as "". Any new
                // password key must keep this prefix.
                PasswordStorage.Add("PIMACCOUNTPASSWORD", String.Concat("$", SessionObj["PIMACCOUNTPASSWORD"]));
            }

            if (gwsProductIsInstalled)
            {
                PasswordStorage.Add("GWSACCOUNTPASSWORD", String.Concat("$", SessionObj["GWSACCOUNTPASSWORD"]));
            }

            if(wcProductIsInstalled)
            {
                PasswordStorage.Add("WCACCOUNTPASSWORD", String.Concat("$", SessionObj["WCACCOUNTPASSWORD"]));
            }

            // This serialized string contains passwords and, unlike Storage, is not written to the
            // log here.
            String Needs_PasswordConversionNeeded = PasswordStorage.ToString();
            SessionObj["CreateOrUpdateAppPool"] = Needs_PasswordConversionNeeded;
            SessionObj["SetDbPIMApplicationPoolUserAccount"] = Needs_PasswordConversionNeeded;
            SessionObj["UpdateFQDNEntry"] = Needs_PasswordConversionNeeded;

            // Each product's database grant action receives the data that holds that product's
            // password.
            if (pimProductIsInstalled || strongAuthIsInstalled || webApplicationsIsInstalled)
            {
                SessionObj["GrantPIMUserDatabaseAccess"] = Needs_PasswordConversionNeeded;
            }

            if (wcProductIsInstalled)
            {
                SessionObj["GrantWCUserDatabaseAccess"] = Needs_PasswordConversionNeeded;
            }

            if (gwsProductIsInstalled)
            {
                SessionObj["GrantGWSUserDatabaseAccess"] = Needs_PasswordConversionNeeded;
            }

            return retVal;
        }

        [CustomAction]
        public static ActionResult UpdateWebSiteToHttps(Session SessionObj)
        {
            // Reads the site name, port list and certificate thumbprint from CustomActionData and
            // passes them to CommonHelper. Any exception is logged and turned into Failure.
            MsiSession msi = new MsiSession(SessionObj);
            SessionObj.Log("UpdateWebSiteToHttps");
            String siteName = "", certThumbprint = "";
            string strWebSitePorts;
            try {

                // basic site settings:
                siteName = SessionObj.CustomActionData["PROXY_IIS_WEBSITE_NAME"];
                strWebSitePorts = SessionObj.CustomActionData["PROXY_IIS_WEBSITE_PORTS"];
                certThumbprint = SessionObj.CustomActionData["CERTIFICATE_THUMBPRINT"];

                CommonHelper helper = new CommonHelper(msi);

                SessionObj.Log(string.Format("UpdateWebSiteToHttps: site='{0}', ports={1}, cert={2}", siteName, strWebSitePorts, certThumbprint));
                helper.UpdateWebSiteToHttps(siteName, strWebSitePorts, certThumbprint);
            }
            catch (Exception e)
            {
                SessionObj.Log(e.Message);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        //UpgradePattern:CustomAction
        [CustomAction]
        public static ActionResult GetDbPIMApplicationPoolUserAccount(Session SessionObj)
        {
            // Reads the PIMServiceAccount setting from the farm database. PIMACCOUNTNAME is
            // overwritten only when that setting is not "", so a value already entered stays when
            // the database has none. PROXY_PIM_DB_SERVICE_USERNAME is set on every successful
            // path, even to "".
            MsiSession msi = new MsiSession(SessionObj);
            msi.Log("GetDbPIMApplicationPoolUserAccount");

            String selectedPoolUser = "";

            try
            {
                var sharedFarm = new FarmDbInfo(InternalHelperFunctions.CollectDbConnectionInfo(SessionObj));
                selectedPoolUser = sharedFarm.GetConfigItem("PIMServiceAccount");
                if( selectedPoolUser != "" )
                {
                    msi.SetProperty("PIMACCOUNTNAME", selectedPoolUser);
                }
            }
            catch (Exception e)
            {
                // The error dialog is shown before Failure is returned, and its text is formatted
                // here so ShowErrorDialog receives no arguments.
                msi.ShowErrorDialog(MessageBoxFlags.None, String.Format("Error while attempting to read the Gateway database: {0}", e.Message));
                msi.Log("Failed to retrieve identity manager application pool account: {0}", e.Message);
                return ActionResult.Failure;
            }

            msi.Log("PIM user account: {0}", selectedPoolUser);
            msi.SetProperty("PROXY_PIM_DB_SERVICE_USERNAME", selectedPoolUser);

            return ActionResult.Success;
        }

        /// <summary>
        /// This code grants the service account user access to the SQL database.
        /// </summary>
        /// <param name="SessionObj"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult GrantPIMUserDatabaseAccess(Session SessionObj)
        {
            // Building msi first initializes LogManager, which the PrxLog calls below need.
            MsiSession msi = new MsiSession(SessionObj);
            try
            {
                var userAcctName = SessionObj.CustomActionData["PIMACCOUNTNAME"];
                LogManager.PrxLog.WriteInfo("GrantPIMUserDatabaseAccess Username={0}", userAcctName);
                // Strips the "$" prefix added by StoreCustomActionData. If the key is missing or
                // the value is null, the resulting exception lands in the catch block and the
                // action returns Failure.
                String password = SessionObj.CustomActionData["PIMACCOUNTPASSWORD"].Substring(1);

                // The helper's ActionResult is returned unchanged, so its success or failure
                // becomes this action's result.
                return SharedProductHelper.GrantServiceAccountDatabaseAccess(SessionObj, msi, userAcctName, password);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteError("GrantPIMUserDatabaseAccess FAILED");
                LogManager.PrxLog.WriteException(e);
                return ActionResult.Failure;
            }
        }

        //UpgradePattern:CustomAction
        [CustomAction]
        public static ActionResult SetDbPIMApplicationPoolUserAccount(Session SessionObj)
        {
            // Writes PIMACCOUNTNAME to the farm database as PIMServiceAccount, the same setting
            // GetDbPIMApplicationPoolUserAccount reads back.
            MsiSession msi = new MsiSession(SessionObj);
            msi.Log("SetDbPIMApplicationPoolUserAccount");

            try
            {
                string userAcctName = SessionObj.CustomActionData["PIMACCOUNTNAME"];
                msi.Log("SetDbPIMApplicationPoolUserAccount: {0}", userAcctName);

                var sharedFarm = new FarmDbInfo(InternalHelperFunctions.CollectDbConnectionInfo(SessionObj));
                sharedFarm.SetConfigItem("PIMServiceAccount", userAcctName);
            }
            catch (Exception e)
            {
                msi.ShowErrorDialog(MessageBoxFlags.None, String.Format("Error while attempting to write to the Gateway database: {0}", e.Message));
                msi.Log("Failed to set web console user account: {0}", e.Message);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult CheckCompatibleDatabase(Session SessionObj)
        {
            // Always returns Success. Problems are reported by putting a message in
            // CHECK_COMPAT_DB_ERROR, for both the no-connection case and any exception, so later
            // installer logic can test that property. On the path without errors this action does
            // not set the property.
            var msi = new MsiSession(SessionObj);
            CommonHelper helper = new CommonHelper(msi);

            try
            {
                var i = InternalHelperFunctions.CollectDbConnectionInfo(SessionObj);
                if(i != null)
                {
                    helper.CheckCompatibleDatabase(i);
                }
                else
                {
                    SessionObj.Log("CheckCompatibleDatabase: No database connection information is registered");
                    SessionObj["CHECK_COMPAT_DB_ERROR"] = "No database connection information is registered.";
                }
            }
            catch( Exception e)
            {
                SessionObj.Log("CheckCompatibleDatabase exception: {0}", e.Message);
                SessionObj["CHECK_COMPAT_DB_ERROR"] = e.Message;
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DumpIISWebSiteTable(Session SessionObj)
        {
            var msi = new MsiSession(SessionObj);
            
            // Writes every row of the IIsWebSite table to the log. With no try block here, an
            // exception from the view goes straight back to Windows Installer.
            View iISWebSiteView = SessionObj.Database.OpenView("select * from IIsWebSite");
            iISWebSiteView.Execute();

            SessionObj.Log("IIsWebSiteTable");
            Record record;
            while ((record = iISWebSiteView.Fetch()) != null)
            {
                string row = "";
                // Record fields start at 1 because field 0 is the format field. The "n: value"
                // pairs are joined with no separator, so a row reads like "1: Site2: 443".
                for( int i = 1; i <= record.FieldCount; ++i )
                {
                    row += string.Format("{0}: {1}", i, record[i]);
                }
                SessionObj.Log("{0}", row);
            }
            iISWebSiteView.Close();
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult UpdateFQDNEntry(Session SessionObj)
        {
            // Do not localize or modify!
            MsiSession msi = new MsiSession(SessionObj);

            // Parses the comma-separated port list from CustomActionData and passes it, with the
            // product, the preferred FQDN and the database connection info, to
            // CommonHelper.UpdateFQDNEntry.
            SessionObj.Log("Entered UpdateFQDNEntry");

            try
            {
                CommonHelper helper = new CommonHelper(msi);
                var currentProduct = SessionObj.CustomActionData["CURRENTPRODUCT"];
                SessionObj.Log("UpdateFQDNEntry: CurrentProduct={0}", currentProduct);

                string preferredFQDN = SessionObj.CustomActionData["PREFERRED_FQDN"];
                SessionObj.Log("UpdateFQDNEntry: preferredFQDN={0}", preferredFQDN);

                string strWebSitePorts = SessionObj.CustomActionData["PROXY_IIS_WEBSITE_PORTS"];

                if (!String.IsNullOrEmpty(strWebSitePorts))
                {
                    var webSitePorts = new List<long>();

                    SessionObj.Log("UpdateFQDNEntry: strWebSitePorts={0}", strWebSitePorts);
                    // Empty entries are dropped by the split, and long.TryParse accepts
                    // surrounding spaces but skips non-numbers. "443, 8443,abc" gives [443, 8443],
                    // while ",," gives an empty list rather than null.
                    string[] arrPorts = strWebSitePorts.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var strPort in arrPorts)
                    {
                        long port;
                        if (long.TryParse(strPort, out port))
                        {
                            webSitePorts.Add(port);
                        }
                    }

                    helper.UpdateFQDNEntry(currentProduct, preferredFQDN, InternalHelperFunctions.CollectDbConnectionInfo(SessionObj), webSitePorts);
                }
                else
                {
                    // A missing or empty port string is passed on as null, not as an empty list.
                    helper.UpdateFQDNEntry(currentProduct, preferredFQDN, InternalHelperFunctions.CollectDbConnectionInfo(SessionObj), null);
                }
            }
            catch (Exception e)
            {
                SessionObj.Log("UpdateFQDNEntry exception: {0}", e.Message);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult CreateOrUpdateAppPool(Session SessionObj)
        {
            // Only PIM and WebConsole get credentials, and the check uses exact == matches. Any
            // other product, or a product value in different case, reaches CreateOrUpdateAppPool
            // with a null user and password.
            var msi = new MsiSession(SessionObj);

            try
            {
                var currentProduct = SessionObj.CustomActionData["CURRENTPRODUCT"];
                var appPool = SessionObj.CustomActionData["PROXY_IIS_WEBSITE_APPPOOL"];

                string appPoolUser = null;
                string appPoolPass = null;

                // The Web Application appPool Uses PIM credentials.
                if (currentProduct == CommonHelper.PRODUCT_PIM)
                {
                    appPoolUser = SessionObj.CustomActionData["PIMACCOUNTNAME"];
                    // Strips the "$" prefix that StoreCustomActionData added to every stored
                    // password.
                    appPoolPass = SessionObj.CustomActionData["PIMACCOUNTPASSWORD"].Substring(1);
                }
                else if (currentProduct == CommonHelper.PRODUCT_WEBCONSOLE)
                {
                    appPoolUser = SessionObj.CustomActionData["WCACCOUNTNAME"];
                    appPoolPass = SessionObj.CustomActionData["WCACCOUNTPASSWORD"].Substring(1);
                }

                CommonHelper helper = new CommonHelper(msi);

                // Logs the pool name, product and user but never the password.
                SessionObj.Log("Entered CreateOrUpdateAppPool(PoolName='{0}', Product='{1}', PoolUser='{2}'", appPool, currentProduct, appPoolUser);

                helper.CreateOrUpdateAppPool(currentProduct, appPool, appPoolUser, appPoolPass);
            }
            catch (Exception e)
            {
                SessionObj.Log("CreateOrUpdateAppPool exception: {0}", e.Message);
                return ActionResult.Failure;
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveAppPool(Session SessionObj)
        {
            // Reads only the app pool name from the password-free data and removes that pool
            // through CommonHelper. Exceptions become Failure.
            var msi = new MsiSession(SessionObj);

            try
            {
                string appPool = SessionObj.CustomActionData["PROXY_IIS_WEBSITE_APPPOOL"];

                CommonHelper helper = new CommonHelper(msi);

                SessionObj.Log("Entered RemoveAppPool(PoolName='{0}'", appPool);

                helper.RemoveAppPool(appPool);
            }
            catch (Exception e)
            {
                SessionObj.Log("RemoveAppPool exception: {0}", e.Message);
                return ActionResult.Failure;
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ConfigureWebApplicationAppPool(Session SessionObj)
        {
            // Resolves the current product's registry key, loads the secure site name from it (the
            // returned ports are not used here), and assigns the "/pim" application on that site
            // to the app pool. Both failure logs run, the short message first and then the full
            // exception chain through msi.
            var msi = new MsiSession(SessionObj);

            try
            {
                var currentProduct = SessionObj.CustomActionData["CURRENTPRODUCT"];
                var appPool = SessionObj.CustomActionData["PROXY_IIS_WEBSITE_APPPOOL"];

                CommonHelper helper = new CommonHelper(msi);

                String regPathForProduct = InternalHelperFunctions.MapCurrentProductToRegistrySubkey(msi, currentProduct);

                SessionObj.Log("ConfigureWebApplicationAppPool(subkey={0}) for appPool='{1}'", regPathForProduct, appPool);

                // Get the secure web site name
                string webSiteName;
                List<long> webSitePorts;
                helper.LoadSecureSiteParams(regPathForProduct, out webSiteName, out webSitePorts);

                SessionObj.Log("ConfigureWebApplicationAppPool webSiteName='{0}'", webSiteName);

                helper.ConfigureWebApplicationAppPool(webSiteName, "/pim", appPool);
            }
            catch (Exception e)
            {
                SessionObj.Log("ConfigureWebApplicationAppPool exception: {0}", e.Message);
                msi.Log(e);
                return ActionResult.Failure;
            }
            return ActionResult.Success;
        }
    }
}
