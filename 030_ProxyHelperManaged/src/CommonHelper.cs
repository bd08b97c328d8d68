/*
 * Installer-side helper that uses an IMsi session to pick or create a machine certificate, bind
 * IIS sites to HTTPS and app pools, and read or seed settings in the farm database. Collaborators
 * are obtained per call (CertificateUtils, IISCfg.CreateInstance(msi), FarmDbInfo over the given
 * connection info), so the only state the methods read between calls is the session wrapper.
 * Results reach the installer through session properties such as PROXY_FARM_DB_VALID,
 * GenericErrorMessage and CHECK_COMPAT_DB_ERROR, or through exceptions. Some methods rethrow to
 * abort, some offer OK/Cancel, and many show a dialog and carry on.
 */
using CERTENROLLLib;
using Microsoft.Web.Administration;
using static Proxy.Log.LogManager;
using PrxCertificateLib;
using ProxyDbHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;

namespace ProxyHelperManaged
{
    public class CommonHelper
    {
        /// <summary>
        /// Product names compared against the CURRENTPRODUCT property and the CurrentProduct
        /// parameters to choose schema versions, database keys and app pool options. They are
        /// static fields rather than constants, so an assignment anywhere changes those comparisons
        /// for the whole process.
        /// </summary>
        public static string PRODUCT_HOST = "Host";
        public static string PRODUCT_MASTER = "Master";
        public static string PRODUCT_GATEWAY = "Gateway";
        public static string PRODUCT_SDK = "SDK";
        public static string PRODUCT_SDKRUNTIME = "SDKRuntime";
        public static string PRODUCT_WEBCONSOLE = "Web Console";
        public static string PRODUCT_PIM = "PIM";
        public static string PRODUCT_AUTHMGR = "AuthMgr";
        public static string PRODUCT_ADMINTOOLS = "Admin Tools";
        public static string PRODUCT_DEPLOYMENTTOOL = "Deployment Tool";
        public static string PRODUCT_WEBAPPLICATIONS = "WebApplications";

        //
        // Registry keys used
        //
        public static string REG_NAM_SQLINSTANCE = "SQLInstance";
        public static string REG_NAM_SQLDATABASE = "SQLDatabase";
        public static string REG_NAM_SQLADMINAUTHTYPE = "SQLAdminAuthenticationType";
        public static string REG_NAM_SQLADMINUSERNAME = "SQLAdminUsername";
        public static string REG_NAM_SQLADMINPASSWORD = "SQLAdminPassword";
        public static string REG_NAM_SQLSERVICEAUTHTYPE = "SQLServiceAuthenticationType";
        public static string REG_NAM_SQLSERVICEUSERNAME = "SQLServiceUsername";
        public static string REG_NAM_SQLSERVICEPASSWORD = "SQLServicePassword";
        public static string REG_NAM_PROGRAMDIR = "ProgramDir";
        public static string REG_NAM_SSLPORT = "SSLPort";
        public static string REG_NAM_SECURESITE_NAME = "SecureSiteName";
        public static string REG_NAM_SECURESITE_PORT = "SecureSitePort";
        public static string REG_NAM_SECURESITE_APPPOOL = "SecureSiteAppPool";

        //
        // registry keys of old v10 settings
        //
        public static string REGKEY_SOFTWARE_PROXYV10_HKLM = @"Software\Proxy Networks, Inc.\Proxy v10";
        public static string REGKEY_SOFTWARE_PROXYCOMMON_HKLM = @"Software\Proxy Networks, Inc.\Proxy";
        public static string PROXYV10_WC_REG_PATH = "Proxy Web";
        public static string PROXYV10_PIM_REG_PATH = "Proxy Identity Manager";
        public static string PROXYV10_GWS_REG_PATH = "Proxy Gateway";
        public static string PROXYV11_SERVERDATABASE_PATH = "Proxy Server Database";
        public static string PROXYV10_BUNDLE_REG_PATH = "Proxy Bundle";
        public static string PROXYV11_AUTHMGR_REG_PATH = "Proxy Authentication Manager";
        public static string PROXYV11_WEBAPPS_REG_PATH = "Proxy Web Applications";

        /// <summary>
        /// Button results returned by ShowErrorDialog, with the values the Win32 MessageBox uses
        /// for OK (1) and Cancel (2). UpdateWebSiteToHttps and the uninstall validation compare
        /// dialog answers against these.
        /// </summary>
        private const uint IDOK = 1;
        private const uint IDCANCEL = 2;

        //
        // installer wrappers
        //
        private IMsi msi;
        private InstallUtil util;

        /// <summary>
        /// Keeps the session wrapper that the instance methods use for logging, dialogs and
        /// properties. A null argument is not checked here, so it would surface as a
        /// NullReferenceException at the first log call.
        /// </summary>
        public CommonHelper(IMsi Msi)
        {
            util = new InstallUtil();
            msi = Msi;
        }

        /// <summary>
        /// Settles on a certificate thumbprint for SelfSignedFQDN in stages. It takes the given
        /// hash, or else the longest-lived exact-FQDN match in the store. It drops that choice if
        /// the store no longer holds it, and in that case creates a self-signed certificate. Any
        /// failure shows an OK-only dialog and is rethrown so the caller aborts.
        /// </summary>
        public void CreateOrRegisterCommonCertificate(string SelfSignedFQDN, string SelfSignedFriendlyName, string CertificateHashString = "", bool AddToTrustedRoots = false)
        {
            try
            {
                string thumbprint = "";
                CertificateUtils cu = new CertificateUtils();
                
                // If certificate hash is provided in command line (for cluster installation), we should not try to search for other hashes
                // We just need to check that the certificate exists on local machine
                if (CertificateHashString != "")
                {
                    msi.Log("Using command line certificate hash {0}", CertificateHashString);
                    thumbprint = CertificateHashString;
                }
                else
                {
                    // Only certificates flagged MatchingFQDN count. If the search finds only
                    // partial matches, or nothing, the thumbprint stays empty and a new
                    // certificate is generated below.
                    List<CertificateInfo> matches = cu.FindMatchingCertificates(SelfSignedFQDN);
                    if ((matches != null) && (matches.Count > 0))
                    {
                        List<CertificateInfo> exactMatches = matches.FindAll(cert => cert.MatchingFQDN);
                        if (exactMatches.Count > 0)
                        {
                            // Sorts descending by expiration date (b compared with a), so element
                            // 0 stays valid longest. For example, matches expiring in two and in
                            // five years put the five-year certificate first.
                            exactMatches.Sort((a, b) => b.ExpirationDate.CompareTo(a.ExpirationDate));

                            foreach (var f in exactMatches)
                            {
                                msi.Log("exact match: {0} {1} {2}", f.CommonName, f.FriendlyName, f.ExpirationDate);
                            }

                            thumbprint = exactMatches[0].Thumbprint;
                            msi.Log("Found best exact matching certificate: {0}", thumbprint);
                        }
                    }
                }

                // Sanity check certificates, ensure thumbprint of certificate client needs to carry a valid certificate
                // we've seen cases where it's not there so, just regenerate
                if (((thumbprint != "") && (cu.GetCertificateInfo(thumbprint)==null)))
                {
                    msi.Log("The certificate with thumbprint {0} does not exist in the local machine certificate store. A new one will be generated.", thumbprint);
                    thumbprint = "";
                }

                if (thumbprint == "")
                {
                    //
                    // build the cert
                    //
                    msi.Log("Generating certificate for {0}", SelfSignedFQDN);
                    // The subject is CN= followed by the FQDN after HelperUtils.EscapeRDNValue,
                    // encoded with the string-format X500 flag. The FQDN also goes in as the
                    // single entry of the name list.
                    string subjectCommonName = String.Format("CN={0}", HelperUtils.EscapeRDNValue(SelfSignedFQDN));
                    var objectDn = new CX500DistinguishedName();
                    objectDn.Encode(subjectCommonName, X500NameFlags.XCN_CERT_X500_NAME_STR);
                    thumbprint = cu.CreateSelfSignedCertificate(objectDn, new List<string>() { SelfSignedFQDN }, SelfSignedFriendlyName, AddToTrustedRoots);
                }
            }
            catch (Exception e)
            {
                // Newlines in the exception text become spaces so the message keeps the layout the
                // format string sets. The dialog offers only OK, and the exception is rethrown
                // whatever the answer.
                msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Certificate processing error:\r\n\r\n{0}\r\nThe installation will abort.", e.Message.Replace('\n', ' '));
                throw e;
            }
        }

        /// <summary>
        /// Binds the named site to HTTPS on each port in the comma-separated Ports string, using
        /// the certificate given as a hex thumbprint. On failure it logs and asks OK/Cancel. OK
        /// returns normally, letting installation continue without the binding; Cancel rethrows.
        /// </summary>
        public void UpdateWebSiteToHttps(string WebSiteName, string Ports, string certHash)
        {
            try
            {
                IISCfg iis = IISCfg.CreateInstance(msi);

                // Stop any other web sites which may be using the same ports
                // Ignore errors on stopping other Web sites
                try
                {
                    // Each stop has its own try block, so a failure stopping the first fixed site
                    // name does not skip the second. Neither failure reaches the outer catch.
                    iis.StopWebSite("PROXY Pro Gateway Web Site");
                }
                catch (Exception)
                {
                }

                try
                {
                    iis.StopWebSite("PC-Duo Gateway Web Site");
                }
                catch (Exception)
                {
                }

                // An empty or null certHash leaves thumbprint null, and that null is what
                // ConfigureWebSiteAsSSL receives. The log then shows an empty string, because
                // ByteArrayToThumbPrintString maps null to "".
                byte[] thumbprint = null;
                if (!String.IsNullOrEmpty(certHash))
                {
                    thumbprint = ThumbprintStringToByteArray(certHash);
                    // Logging the round-tripped bytes shows the normalised lowercase form, for
                    // example "AB01" is logged as "ab01".
                    msi.Log("Provided cert thumbprint='{0}'", ByteArrayToThumbPrintString(thumbprint));
                }

                List<long> ports = new List<long>();
                // Blank entries are skipped, and long.Parse tolerates surrounding spaces. "443,
                // ,8443," therefore gives [443, 8443]. A non-numeric entry throws FormatException
                // into the OK/Cancel catch, and a null Ports string throws there as well.
                foreach (string port in Ports.Split(','))
                {
                    if (!String.IsNullOrWhiteSpace(port))
                    {
                        ports.Add(long.Parse(port));
                    }
                }

                msi.Log("UpdateWebSiteToHttps: site='{0}', Ports={1}, certHash={2}", WebSiteName, Ports, ByteArrayToThumbPrintString(thumbprint));

                iis.ConfigureWebSiteAsSSL(WebSiteName, thumbprint, ports);
            }
            catch (Exception e)
            {
                msi.Log(e);
                if (msi.ShowErrorDialog(MessageBoxFlags.MB_OKCANCEL,
                    "Error while configuring the {0} website. Click OK to continue, or CANCEL to abort the installation",
                    WebSiteName) == IDOK)
                    return;

                throw e;
            }
        }

        /// <summary>
        /// Gives the service account read access to the private key of the certificate named by
        /// certthumb, after confirming the store holds it. An empty thumbprint is only logged. A
        /// missing certificate or any other failure is reported, shown in an OK dialog and logged,
        /// but never rethrown, so installation carries on.
        /// </summary>
        public void SetGatewaySSLCertificatePermissions(string GatewayServiceUserAccount, string certthumb)
        {
            try
            {
                //
                // we need to grant R/O access to the user for the SSL cert
                //
                CertificateUtils cu = new CertificateUtils();

                if (!string.IsNullOrEmpty(certthumb))
                {
                    msi.Log("SetGatewaySSLCertificatePermissions: Getting certificate info for cert={0}", certthumb);
                    if (cu.GetCertificateInfo(certthumb) != null)
                        cu.SetPrivateKeyAccessRightReadForTheUser(certthumb, GatewayServiceUserAccount);
                    else
                        throw new Exception(string.Format("The certificate with thumbprint '{0}' does not exist in the local machine certificate store. The SSL protocol will not be setup correctly.", certthumb));
                }
                else
                {
                    msi.Log("SetGatewaySSLCertificatePermissions: No Certificate thumbprint specified");
                }
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Error while attempting to set permissions on the Gateway SSL certificate: {0}", ex.Message);
                msi.Log(ex);
            }
        }



        /// <summary>
        /// Stores the certificate chosen by hex thumbprint in the farm database: raw bytes,
        /// encoding type as an int, common name, thumbprint bytes and validity window. Null
        /// connection info makes it do nothing. An empty hash or a certificate missing from the
        /// store is only logged, and exceptions are reported and shown but swallowed.
        /// </summary>
        public void SetGatewaySSLCertificate(PrxDbConnectionInfo DbConnectionInfo, string certHash)
        {
            if (DbConnectionInfo != null)
            {
                try
                {
                    CertificateUtils cu = new CertificateUtils();

                    byte[] thumbprint = null;
                    if (!String.IsNullOrEmpty(certHash))
                    {
                        thumbprint = ThumbprintStringToByteArray(certHash);
                        msi.Log("Provided cert thumbprint='{0}'", ByteArrayToThumbPrintString(thumbprint));
                    }

                    if (thumbprint != null)
                    {
                        //
                        // we need to save the selected cert to the Gateway database
                        //
                        string thumbprintString = ByteArrayToThumbPrintString(thumbprint);
                        CertificateInfo sslCert = cu.GetCertificateInfo(thumbprintString);

                        if (sslCert != null)
                        {
                            msi.Log("SetGatewaySSLCertificate: Setting Thumbprint={0} CommonName={1}", thumbprintString, sslCert.CommonName);
                            FarmDbInfo Db = new FarmDbInfo(DbConnectionInfo);

                            // The database receives the byte form of the thumbprint, while the
                            // store lookup above used the string form; both come from the same
                            // certHash.
                            Db.SetGatewayCertificate(sslCert.RawData, (int)sslCert.EncodingType, sslCert.CommonName, thumbprint, sslCert.NotBefore, sslCert.ExpirationDate);
                        }
                        else
                        {
                            msi.Log("SetGatewaySSLCertificate: ERROR: The certificate with thumbprint {0} does not exist in the local machine certificate store. The SSL protocol will not be setup correctly.", ByteArrayToThumbPrintString(thumbprint));
                        }
                    }
                    else
                    {
                        msi.Log("SetGatewaySSLCertificate: No certificate hash provided");
                    }
                }
                catch (Exception ex)
                {
                    msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                    msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Error while attempting to set the Gateway SSL certificate: {0}", ex.Message);
                    msi.Log(ex);
                }
            }
        }

        /// <summary>
        /// Updates the SSL protocol entry in the farm database: the port first when it is non-zero,
        /// then the enabled flag. Port 0 keeps the stored port, so (0, false, info) only disables
        /// SSL. If the port write throws, the enable step is skipped. Errors are reported and shown
        /// but not rethrown.
        /// </summary>
        public void ConfigureGatewaySSLProtocol(long Port, bool Enable, PrxDbConnectionInfo DbConnectionInfo)
        {
            FarmDbInfo Db = null;
            try
            {
                // Configure the new SSL port and change the status of enabling SSL connection.
                msi.Log("ConfigureGatewaySSLProtocol: {0}", Port);
                Db = new FarmDbInfo(DbConnectionInfo);

                // set the port, if it is provided
                if (Port != 0)
                {
                    msi.Log("ConfigureGatewaySSLProtocol: configuring port");
                    Db.SetGatewayProtocolPort("SSL", Port);
                }

                // enable protocol
                msi.Log("ConfigureGatewaySSLProtocol: configuring protocol");
                Db.EnableGatewayProtocol("SSL", Enable);
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Error while attempting to configure the SSL protocol: {0}", ex.Message);
                msi.Log(ex);
            }
        }

        /// <summary>
        /// Renders each byte as two lowercase hex digits with no separators, for example {0xAB,
        /// 0x01} gives "ab01". Null and an empty array both give "", which lets callers log a
        /// missing thumbprint without a check.
        /// </summary>
        public static string ByteArrayToThumbPrintString(byte[] Value)
        {
            if (Value == null)
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (byte b in Value)
                sb.AppendFormat("{0:x2}", b);

            return sb.ToString();
        }

        /// <summary>
        /// Reads two hex characters per byte, in either case, so "AB01" gives {0xAB, 0x01}. With an
        /// odd length, the final Substring(i, 2) runs past the end and throws
        /// ArgumentOutOfRangeException. A pair containing a separator such as ':' throws
        /// FormatException, and a null string throws at Length.
        /// </summary>
        public static byte[] ThumbprintStringToByteArray(string Thumbprint)
        {
            byte[] bytes = new byte[Thumbprint.Length / 2];
            for (int i = 0; i < Thumbprint.Length; i += 2)
                bytes[i / 2] = byte.Parse(Thumbprint.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
            return bytes;
        }

        /// <summary>
        /// Reports validity through PROXY_FARM_DB_VALID. The property gets the schema version
        /// string when the database answers and no other instance of ComponentType is registered;
        /// otherwise it is empty, with GenericErrorMessage saying why. If reading the version
        /// throws, a dialog is shown, GenericErrorMessage gets the message and HResult, and the
        /// method returns without setting PROXY_FARM_DB_VALID at all.
        /// </summary>
        public void ValidateFarmDatabase(PrxDbConnectionInfo DbConnectionInfo, string ComponentType)
        {
            // Prepare
            string version = "";
            FarmDbInfo Db = null;

            // Retrieve the database version
            try
            {
                Db = new FarmDbInfo(DbConnectionInfo);
                version = Db.GetConfigItem("SchemaVersion");
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Error while attempting to validate the Gateway database: {0}", ex.Message);
                msi.Log("Failed to retrieve farm database version: {0}", ex.Message);
                msi.SetProperty("GenericErrorMessage", String.Format("Database validation error: {0} ({1})", ex.Message, ex.HResult));
                return;
            }

            // Post process
            try
            {
                // An empty SchemaVersion marks the database invalid; that empty string is what
                // PROXY_FARM_DB_VALID receives below.
                if (version == "")
                {
                    // Unable to retrieve farm database version...
                    msi.SetProperty("GenericErrorMessage", msi.GetProperty("PROXY_EMSG_INVALID_DATABASE", false));
                }
                else
                {
                    // Check for another instance of the component type on this database...
                    if (IsComponentInstanceAlreadyInstalled(Db, ComponentType))
                    {
                        // Stop installation...
                        msi.SetProperty("GenericErrorMessage", msi.GetProperty("PROXY_EMSG_FOUND_ANOTHER_INSTANCE", true));
                        // Clearing version makes the final write mark the database invalid, even
                        // though it answered with a schema version.
                        version = "";
                    }
                }
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.SetProperty("GenericErrorMessage", msi.GetProperty("PROXY_EMSG_INVALID_DATABASE", false) + " (encountered error : " + ex.Message + ")");
                // Any exception from the instance check, including the one
                // IsComponentInstanceAlreadyInstalled rethrows, also ends with an empty
                // PROXY_FARM_DB_VALID and the invalid-database text plus the exception message.
                version = "";
            }

            msi.Log("Farm database version: {0}", version);
            msi.SetProperty("PROXY_FARM_DB_VALID", version);
        }

        /// <summary>
        /// Uninstall counterpart that lets the user decide. A failed or empty version read shows an
        /// OK/Cancel dialog: OK continues and leaves the product entry in the database, while
        /// Cancel throws OperationCanceledException. PROXY_FARM_DB_VALID is set only when a
        /// non-empty version was read.
        /// </summary>
        public void ValidateFarmDatabaseOnUninstall(PrxDbConnectionInfo DbConnectionInfo)
        {
            // Prepare
            string version = "";

            try
            {
                FarmDbInfo Db = new FarmDbInfo(DbConnectionInfo);
                version = Db.GetConfigItem("SchemaVersion");
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.Log(ex);
                if (msi.ShowErrorDialog(MessageBoxFlags.MB_OKCANCEL, "Error while attempting to validate the Gateway database: {0}\r\n" +
                                                           "\r\n" +
                                                           "This can happen if the current user does not have proper rights to the database.\r\n" +
                                                           "\r\n" +
                                                           "Click OK to continue removing the software, leaving the product entry in the Gateway database.\r\n" +
                                                           "\r\n" +
                                                           "Click Cancel to abort.", ex.Message) == IDCANCEL)
                {
                    throw new OperationCanceledException();
                }

                // Returning here after OK skips the property write, so PROXY_FARM_DB_VALID keeps
                // whatever value the session already held.
                return;
            }

            // Holds the message to show; it stays empty only when a non-empty version was read and
            // the property lookup did not throw.
            string sStop = "";
            // Post process
            try
            {
                if (version == "")
                {
                    // Unable to retrieve farm database version...
                    sStop = msi.GetProperty("PROXY_EMSG_INVALID_DATABASE", false);
                }
            }
            catch (Exception ex)
            {
                msi.Log(ex);
                sStop = msi.GetProperty("PROXY_EMSG_INVALID_DATABASE", false);
            }

            if (sStop != "")
            {
                msi.ReportDiagnostic("{0}", sStop);
                msi.Log(sStop);
                if (msi.ShowErrorDialog(MessageBoxFlags.MB_OKCANCEL, "{0}\r\n" +
                                                           "\r\n" +
                                                           "Click OK to continue removing the software. This will leave the product entry in the database.\r\n" +
                                                           "\r\n" +
                                                           "Click Cancel to abort.", sStop) == IDCANCEL)
                {
                    throw new OperationCanceledException();
                }
            }
            else
            {
                msi.Log("Farm database version: {0}", version);
                msi.SetProperty("PROXY_FARM_DB_VALID", version);
            }
        }

        /// <summary>
        /// Picks the expected schema version and component type from the CURRENTPRODUCT property,
        /// then compares them with the database's compatible version for that type. A mismatch,
        /// login failure or access error is stored in CHECK_COMPAT_DB_ERROR instead of being
        /// thrown. A match leaves that property untouched.
        /// </summary>
        public void CheckCompatibleDatabase(PrxDbConnectionInfo DbConnectionInfo)
        {
            string ThisComponent = msi.GetProperty("CURRENTPRODUCT", false);
            int thisSchemaVersion = 0;
            ComponentType ComponentTypeToCheck = ComponentType.Gateway;

            if (ThisComponent == PRODUCT_GATEWAY)
            {
                thisSchemaVersion = 1005170; // hardcoded expected schema version
                ComponentTypeToCheck = ComponentType.Gateway;
            }
            else if (ThisComponent == PRODUCT_WEBCONSOLE)
            {
                thisSchemaVersion = 1005170; // hardcoded expected schema version
                ComponentTypeToCheck = ComponentType.WebBase;
            }
            else if (ThisComponent == PRODUCT_PIM || ThisComponent == PRODUCT_AUTHMGR)
            {
                thisSchemaVersion = 1004971; // hardcoded expected schema version
                ComponentTypeToCheck = ComponentType.Pim;
            }
            else // MASTER, HOST, SDK
            {
                // Any product other than the four named above, including an empty CURRENTPRODUCT,
                // falls here and is checked as HostControl.
                thisSchemaVersion = 1004971; // hardcoded expected schema version
                ComponentTypeToCheck = ComponentType.HostControl;
            }

            if (thisSchemaVersion != 0)
            {
                try
                {
                    string errorMessage = "";
                    FarmDbInfo Db = new FarmDbInfo(DbConnectionInfo);
                    int compatibleSchemaVersion = Db.GetComponentCompatibleVersion(ComponentTypeToCheck);
                    if (compatibleSchemaVersion != thisSchemaVersion)
                    {
                        // The direction of the mismatch picks the advice. With a Gateway expecting
                        // 1005170, a database reporting 1005200 asks for a newer installer, while
                        // one reporting 1004971 says the database must be upgraded.
                        if (compatibleSchemaVersion > thisSchemaVersion)
                        {
                            errorMessage = string.Format("Please install with a newer version of {0}. This version expects database schema version '{1}'. The current database compatibility schema version is '{2}'", ThisComponent, thisSchemaVersion, compatibleSchemaVersion);
                        }
                        else
                        {
                            errorMessage = string.Format("The database must be upgraded before this software is installed. This version expects database schema version '{1}'. The current database compatibility schema version is '{2}'", ThisComponent, thisSchemaVersion, compatibleSchemaVersion);
                        }
                        // The mismatch is raised as an exception so the general catch below stores
                        // it in CHECK_COMPAT_DB_ERROR, prefixed with "Unable to access the
                        // database.  Reason = ".
                        if (errorMessage != null)
                            throw new Exception(errorMessage);
                    }
                }
                catch (ProxySqlLoginFailed e)
                {
                    // This clause must precede the general one, because C# rejects a catch clause
                    // placed after one that already covers its type.
                    msi.SetProperty("CHECK_COMPAT_DB_ERROR", string.Format("The logged in user does not have access to the database. This usually means a different user account performed the original installation. Try running the installation elevated (e.g. 'Run as administrator') or using a different user account which has access to the database. Error details:\r\n\r\n{0}", e.Message));
                }
                catch (System.Exception e)
                {
                    PrxLog.WriteError("CheckCompatibleDatabase: Unable to access the database");
                    PrxLog.WriteException(e);
                    msi.SetProperty("CHECK_COMPAT_DB_ERROR", "Unable to access the database.  Reason = " + e.Message);
                }
            }
        }

        /// <summary>
        /// Looks up the site id by name, repoints the site's physical path, then moves the root
        /// application "/" to NewPool. There is no exception handling here, so IIS errors go to the
        /// caller.
        /// </summary>
        public void ConfigureWebSitePathAndRootAppPool(string WebSiteName, string NewPath, string NewPool)
        {
            IISCfg iis = IISCfg.CreateInstance(msi);

            var websiteId = iis.FindWebSiteId(WebSiteName);

            // first change the path of the website
            iis.SetWebSitePath(websiteId, NewPath);

            // Change the root application pool
            iis.ConfigureWebApplicationAppPool(WebSiteName, "/", NewPool);
        }

        /// <summary>
        /// Resolves the name to an id first because IISCfg deletes by id. Errors from either call
        /// propagate to the caller.
        /// </summary>
        public void DeleteWebSite(string WebSiteName)
        {
            IISCfg iis = IISCfg.CreateInstance(msi);

            var websiteId = iis.FindWebSiteId(WebSiteName);

            iis.DeleteWebSite(websiteId);
        }

        public void RemoveWebSitePortBinding(string WebSiteName, string WebSiteProtocol, int WebSitePort)
        {
            IISCfg iis = IISCfg.CreateInstance(msi);
            iis.RemoveWebSitePortBinding(WebSiteName, WebSiteProtocol, WebSitePort);
        }

        /// <summary>
        /// Seeds the address settings for the current product in the farm database with defaults
        /// built from the FQDN and first port. A key is written only when its stored value is
        /// empty, so earlier values survive. Products other than the four handled get no keys and
        /// write nothing. Errors are reported and shown but not rethrown.
        /// </summary>
        public void UpdateFQDNEntry(string CurrentProduct, string PreferredFQDN, PrxDbConnectionInfo DbConnectionInfo, List<long> WebSitePorts)
        {
            try
            {
                msi.Log("UpdateFQDNEntry");
                string fqdn = PreferredFQDN;
                // Only an empty PreferredFQDN falls back to the machine FQDN, because the
                // comparison is with "" and a null value does not match it.
                if (fqdn == "")
                {
                    fqdn = HelperUtils.GetMachineFQDN();
                }
                msi.Log("UpdateFQDNEntry: fqdn={0}", fqdn);
                long p = 443;
                if (WebSitePorts != null && WebSitePorts.Count > 0)
                {
                    p = WebSitePorts[0];
                }

                FarmDbInfo Db = null;
                string keyInternal = "";
                string keyExternal = "";
                string defaultValue = "";
                Db = new FarmDbInfo(DbConnectionInfo);
                if (CurrentProduct == PRODUCT_GATEWAY)
                {
                    keyInternal = "GatewaySpecifierInternal";
                    keyExternal = "GatewaySpecifierExternal";
                    // Gateway values are a bare host name, without a scheme or port.
                    defaultValue = fqdn;
                }
                else if (CurrentProduct == PRODUCT_WEBCONSOLE)
                {
                    keyInternal = "WebConsoleRootInternal";
                    keyExternal = "WebConsoleRootExternal";
                    if (p != 443)
                    {
                        defaultValue = string.Format("https://{0}:{1}/", fqdn, p);
                    }
                    else
                    {
                        defaultValue = string.Format("https://{0}/", fqdn);
                    }
                }
                else if (CurrentProduct == PRODUCT_PIM)
                {
                    // PIM and the authentication manager share the IdentityManagerRoot key and
                    // have no external key. They differ only in the /pim/ or /auth/ suffix.
                    keyInternal = "IdentityManagerRoot";
                    keyExternal = "";
                    if (p != 443)
                    {
                        defaultValue = string.Format("https://{0}:{1}/pim/", fqdn, p);
                    }
                    else
                    {
                        defaultValue = string.Format("https://{0}/pim/", fqdn);
                    }
                }
                else if (CurrentProduct == PRODUCT_AUTHMGR)
                {
                    keyInternal = "IdentityManagerRoot";
                    keyExternal = "";
                    if (p != 443)
                    {
                        defaultValue = string.Format("https://{0}:{1}/auth/", fqdn, p);
                    }
                    else
                    {
                        defaultValue = string.Format("https://{0}/auth/", fqdn);
                    }
                }

                if (CurrentProduct == PRODUCT_PIM || CurrentProduct == PRODUCT_WEBCONSOLE || CurrentProduct == PRODUCT_AUTHMGR)
                {
                    string currentValue = Db.GetPIMSetting(keyInternal);
                    msi.Log("UpdateFQDNEntry: Current internal value='{0}' (type={1})", currentValue, currentValue.GetType().ToString());
                    if ((CurrentProduct == PRODUCT_AUTHMGR) && (currentValue.ToLower().EndsWith("/pim/")))
                    {
                        defaultValue = currentValue.Substring(0, currentValue.Length - 5) + "/auth/";
                        msi.Log("UpdateFQDNEntry: on v10->v11 upgrade, changed {0} => {1}", currentValue, defaultValue);
                        currentValue = ""; // turns on value being set below
                    }
                    if (currentValue == "")
                    {
                        msi.Log("UpdateFQDNEntry: Setting internal {0}={1}", keyInternal, defaultValue);
                        Db.SetPIMSetting(keyInternal, defaultValue);
                    }

                    // In this branch only the Web Console has an external key; PIM and the
                    // authentication manager skip this step.
                    if (keyExternal != "")
                    {
                        currentValue = Db.GetPIMSetting(keyExternal);
                        msi.Log("UpdateFQDNEntry: Current ext value='{0}' (type={1})", currentValue, currentValue.GetType().ToString());
                        if (currentValue == "")
                        {
                            msi.Log("UpdateFQDNEntry: Setting {0}={1}", keyExternal, defaultValue);
                            Db.SetPIMSetting(keyExternal, defaultValue);
                        }
                    }
                }
                else if (CurrentProduct == PRODUCT_GATEWAY)
                {
                    // Gateway values use separate Get/SetGatewaySetting calls. The internal and
                    // external keys both receive the same bare FQDN when empty.
                    string currentValue = Db.GetGatewaySetting(keyInternal);
                    msi.Log("UpdateFQDNEntry: Current int value='{0}' (type={1})", currentValue, currentValue.GetType().ToString());
                    if (currentValue == "")
                    {
                        msi.Log("UpdateFQDNEntry: Setting int {0}={1}", keyInternal, defaultValue);
                        Db.SetGatewaySetting(keyInternal, defaultValue);
                    }

                    currentValue = Db.GetGatewaySetting(keyExternal);
                    msi.Log("UpdateFQDNEntry: Current ext value='{0}' (type={1})", currentValue, currentValue.GetType().ToString());
                    if (currentValue == "")
                    {
                        msi.Log("UpdateFQDNEntry: Setting {0}={1}", keyExternal, defaultValue);
                        Db.SetGatewaySetting(keyExternal, defaultValue);
                    }
                }
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Error while attempting to write settings to the Gateway database: {0}", ex.Message);
                msi.Log("Failed to write gateway settings: {0}", ex.Message);
                msi.Log(ex);
            }
        }

        /// <summary>
        /// Passes the mode and optional custom URL straight to the farm database. Errors are
        /// reported, shown and logged, but not rethrown.
        /// </summary>
        public void SetOnDemandApplicationAccess(PrxDbConnectionInfo DbConnectionInfo, OnDemandApplicationAccessType OnDemandAccess, string CustomURL = "")
        {
            try
            {

                msi.Log("SetOnDemandApplicationAccess: mode={0} customURL='{1}'", OnDemandAccess, CustomURL);
                FarmDbInfo Db = new FarmDbInfo(DbConnectionInfo);
                Db.SetOnDemandAccessMode(OnDemandAccess, CustomURL);
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Exception", "{0}", ex.ToString());
                msi.ShowErrorDialog(MessageBoxFlags.MB_OK, "Error while attempting to write settings to the Gateway database: {0}", ex.Message);
                msi.Log("Failed to write gateway settings: {0}", ex.Message);
                msi.Log(ex);
            }
        }

        /// <summary>
        /// The outputs start as an empty name and an empty port list, so a configuration under
        /// SubKey that cannot be read still leaves usable values; such failures are only logged. If
        /// reading the name succeeds but reading the ports throws, the name is kept and the port
        /// list stays empty.
        /// </summary>
        public void LoadSecureSiteParams(string SubKey, out string WebSiteName, out List<long> WebSitePorts)
        {
            msi.Log("LoadSecureSiteParams SubKey={0}", SubKey);
            WebSiteName = "";
            WebSitePorts = new List<long>();
            try
            {
                var config = new ServerProductConfiguration(SubKey, true);
                WebSiteName = config.SecureSiteName;
                WebSitePorts = config.SecureSitePortList;
                msi.Log("LoadSecureSiteParams WebSiteName={0}", WebSiteName);
            }
            catch (Exception x)
            {
                msi.Log("Failed to load configuration: From={1}, Error={0}", x.Message, SubKey);
            }
        }

        /// <summary>
        /// Writes by assigning the three configuration properties in turn, with the ports passed as
        /// the raw string rather than the list returned on load. A failure is only logged, and any
        /// assignments before it have already run.
        /// </summary>
        public void SaveSecureSiteParams(string SubKey, string WebSiteName, string WebSitePorts, string AppPool)
        {
            try
            {
                var config = new ServerProductConfiguration(SubKey, false);
                config.SecureSiteName = WebSiteName;
                config.SecureSitePort = WebSitePorts;
                config.SecureSiteAppPool = AppPool;
            }
            catch (Exception x)
            {
                msi.Log("Failed to save configuration: To={1}, Error={0}", x.Message, SubKey);
            }
        }

        /// <summary>
        /// Registers this machine's component in the farm database. The entry is keyed by the
        /// workstation GUID and records the current Windows user as installer, local time as
        /// install date, the run-as account (null becomes ""), the machine FQDN and the version.
        /// Unlike most methods here, failures are logged and rethrown. ComponentType must be
        /// numeric text: "3" parses to 3, while other text throws FormatException, which is logged
        /// and rethrown.
        /// </summary>
        public void SetDbComponentEntry(PrxDbConnectionInfo DbConnectionInfo, string Version, string ComponentType, string account)
        {
            // Declared before the first try so the second block can use it. The first block either
            // assigns it or rethrows, which satisfies C# definite assignment.
            Guid myWorkstationGuid;
            try
            {
                msi.Log("SetDbComponentEntry(Version={0}, ComponentType={1}, Account={2}) - Getting workstation id", Version, ComponentType, account);
                ProxyWorkstationId wsId = new ProxyWorkstationId();
                myWorkstationGuid = wsId.GetWorkstationId(true);
                msi.Log("Workstation Guid: {0}", myWorkstationGuid.ToString());
            }
            catch (Exception e2)
            {
                msi.Log("SetDbComponentEntry(Version={0}, ComponentType={1}, Account={2}) exception reading workstationID = {3}", Version, ComponentType, account, e2);
                throw e2;
            }

            PrxComponent PrxComponentInfo = null;
            try
            {
                // Add / update component entry in the ServerProductComponent table
                FarmDbInfo Db = new FarmDbInfo(DbConnectionInfo);

                PrxComponentInfo = new PrxComponent();
                PrxComponentInfo.ComponentType = Int32.Parse(ComponentType);
                PrxComponentInfo.InstalledBy = WindowsIdentity.GetCurrent().Name;
                PrxComponentInfo.InstalledDate = DateTime.Now;
                PrxComponentInfo.RunAs = (account == null) ? "" : account;
                PrxComponentInfo.ServerName = HelperUtils.GetMachineFQDN();
                PrxComponentInfo.Version = Version;
                PrxComponentInfo.WorkstationId = myWorkstationGuid;
                Db.SetComponentTable(PrxComponentInfo);
            }
            catch (Exception e2)
            {
                msi.Log("SetDbComponentEntry(Version={0}, ComponentType={1}, Account={2}) exception in db.SetComponentTable = {3}", Version, ComponentType, account, e2);
                throw e2;
            }
        }

        /// <summary>
        /// Deletes the entry for this workstation GUID and numeric component type. Null connection
        /// info does nothing, and any failure is only logged, so removal continues even when the
        /// database cannot be reached.
        /// </summary>
        public void RemoveDbComponentEntry(PrxDbConnectionInfo DbConnectionInfo, string ComponentType)
        {
            if (DbConnectionInfo != null)
            {
                try
                {
                    msi.Log("Getting workstation id");
                    ProxyWorkstationId wsId = new ProxyWorkstationId();
                    Guid myWorkstationGuid = wsId.GetWorkstationId(true);
                    msi.Log("Workstation Guid: {0}", myWorkstationGuid.ToString());

                    msi.Log("Removing component from db: machine={0} component={1}", myWorkstationGuid.ToString(), ComponentType);
                    FarmDbInfo Db = new FarmDbInfo(DbConnectionInfo);
                    Db.DeleteComponent(myWorkstationGuid, Int32.Parse(ComponentType));
                }
                catch (Exception e2)
                {
                    msi.Log("SetDbComponentEntry(ComponentType={0}) exception in db.DeleteComponent = {1}", ComponentType, e2);
                }
            }
        }

        /// <summary>
        /// Passes true as the last IISCfg argument only when CurrentProduct is PIM; every other
        /// product gets false there.
        /// </summary>
        public void CreateOrUpdateAppPool(string CurrentProduct, string AppPoolName, string Username, string Password)
        {
            IISCfg iis = IISCfg.CreateInstance(msi);

            iis.CreateOrUpdateAppPool(AppPoolName, false, Username, Password, CurrentProduct == PRODUCT_PIM);
        }

        public void ConfigureWebApplicationAppPool(string WebSiteName, string WebApplicationName, string AppPoolName)
        {
            IISCfg iis = IISCfg.CreateInstance(msi);

            iis.ConfigureWebApplicationAppPool(WebSiteName, WebApplicationName, AppPoolName);
        }

        public void RemoveAppPool(string AppPoolName)
        {
            IISCfg iis = IISCfg.CreateInstance(msi);

            iis.RemoveAppPool(AppPoolName);
        }

        /// <summary>
        /// Delegates to Util and wraps any failure in a plain Exception that names the identity and
        /// includes the original message. The original exception type and inner exception are only
        /// logged and are not attached to the new exception.
        /// </summary>
        public string UserIdentity2SamAccountName(string userIdentity, string userPassword)
        {
            var ret = "";
            try
            {
                ret = Util.UserIdentity2SamAccountName(userIdentity, userPassword);
            }
            catch (Exception e)
            {
                msi.Log("Exception: {0} {1}", e.Message, e.GetType());
                if (e.InnerException != null)
                    msi.Log("Inner exception: {0} {1}", e.InnerException.Message, e.InnerException.GetType());

                throw new Exception(String.Format("Failed to convert User Principal Name {0} to SamAccountName (pre Windows 2000 format) e.g. 'domain\\user'. Error details:\r\n\r\n{1}", userIdentity, e.Message));
            }
            return ret;
        }

        /// <summary>
        /// Requests URL with a WebClient and writes the whole response body to the log. The
        /// 60-second ReadTimeout is set after OpenRead returns, so it limits reading the body, not
        /// opening the connection. Network errors from OpenRead propagate to the caller.
        /// </summary>
        private void PingWebSite(string URL)
        {
            WebClient client = new WebClient();

            msi.Log("PingWebSite - opening {0}", URL);
            Stream stream = client.OpenRead(URL);
            if (stream != null)
            {
                stream.ReadTimeout = 60000;
                StreamReader reader = new StreamReader(stream);
                if (reader != null)
                {
                    string rx = reader.ReadToEnd();
                    msi.Log("PingWebSite - read: {0}", rx);
                }
                else
                {
                    msi.Log("PingWebSite - failed to get reader");
                }
            }
            else
            {
                msi.Log("PingWebSite - failed to open");
            }

            msi.Log("PingWebSite done");
        }

        /// <summary>
        /// For SERVERPRODUCT-type components, read the ServerProductComponent table from the Database to confirm if an unintended
        /// component instance is already installed on the same database on which the installation is running.
        /// For example, installing Web over an existing Master...
        /// </summary>
        /// <param name="Db"></param>
        /// <param name="ComponentType"></param>
        /// <returns></returns>
        private bool IsComponentInstanceAlreadyInstalled(FarmDbInfo Db, string ComponentType)
        {
            List<PrxComponent> Comps = null;
            PrxComponent ComponentFound = null;

            try
            {
                msi.Log("Getting workstation id");

                string sWorkstationID = msi.GetProperty("PROXY_WORKSTATION_ID", false);
                // Without PROXY_WORKSTATION_ID the table is never read, so Comps stays null and
                // the method returns false. Otherwise every "w=" is removed before parsing, and a
                // value that is still not a GUID throws FormatException, which the catch logs and
                // rethrows.
                if (sWorkstationID != "")
                {
                    // "PROXY_WORKSTATION_ID" is set when this component is installed again over an existing one, not as an Upgrade...
                    Guid myWorkstationGuid = new Guid(sWorkstationID.Replace("w=", ""));
                    msi.ReportDiagnostic("Workstation ID", "Workstation Guid: {0}", myWorkstationGuid.ToString());

                    msi.Log("Gathering component information");
                    int CodeType = Int32.Parse(ComponentType);

                    Comps = Db.GetComponentTable(CodeType);

                    // Scans every entry of this component type and remembers the one whose
                    // workstation matches this machine; a later match replaces an earlier one.
                    foreach (PrxComponent Farm in Comps)
                    {
                        msi.ReportDiagnostic("Workstation ID", "Found component: {0} {1} {2}", Farm.WorkstationId.ToString(), Farm.ServerName, Farm.Version);

                        if (Farm.WorkstationId == myWorkstationGuid)
                        {
                            msi.ReportDiagnostic("Workstation ID", "Found THIS component");
                            ComponentFound = Farm;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msi.ReportDiagnostic("Workstation ID", "Failed to read the component table: {0}", ex.Message);
                msi.Log("Failed to read the component table: {0}", ex.Message);
                // Rethrown so that ValidateFarmDatabase's catch records the error and leaves
                // PROXY_FARM_DB_VALID empty.
                throw ex;
            }

            if (Comps != null)
            {
                // The result is true when another instance is present: either entries exist but
                // none belongs to this machine, or this machine's entry sits beside others. With
                // this machine C, entries [A, B] give true, [C] gives false, [C, B] gives true,
                // and an empty table gives false.
                if ((ComponentFound == null && Comps.Count > 0) || (ComponentFound != null && Comps.Count != 1))
                    return true;
            }

            return false;
        }
    }
}
