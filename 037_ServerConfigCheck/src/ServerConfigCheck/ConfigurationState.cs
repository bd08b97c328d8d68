using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Proxy.OnDemandMgr.Helper;
using ProxyDbHelper;
using ProxyHelperManaged;
using ProxyServerConfigUtil;
using PrxCertificateLib;
using static Proxy.Log.LogManager;

namespace ServerConfigCheck
{
    /// <summary>
    /// One configuration of this server: the current one, as Evaluate reads it from the registry,
    /// IIS, the services and the farm database, or the proposed one that the pages edit.
    /// ComputeChanges turns the difference between the two into change requests. Components are
    /// numbered as in PrxComponent: 0 Gateway Server, 1 Web Console, 2 Authentication Manager,
    /// 3 Web Applications.
    /// </summary>
    class ConfigurationState
    {
        public bool bIsGWSInstalled, bIsWCInstalled, bIsPIMInstalled, bIsWebAppsInstalled;

        public string SQLDatabaseInstance, SQLDatabaseDatabase;
        /// <summary>
        /// Why the farm database could not be read; null when it was.
        /// </summary>
        public Exception databaseError;
        /// <summary>
        /// The farm's PrxComponent rows; null when the database could not be read.
        /// </summary>
        public List<PrxComponent> components;

        public string fqdn;
        public string actualWebSite;
        /// <summary>
        /// The web site's https bindings; null when the Web Console is not installed here.
        /// </summary>
        public List<IISBindings> webBindings;
        public string applicationPoolWC;
        public bool applicationPoolWCIsRunning;

        public string gwsSSLPort;
        public CertificateInfo gwsCertInfo;
        public CertificateInfo newCertificateSelection;
        public string gwsServiceAccount, wcServiceAccount, pimServiceAccount, webAppsServiceAccount;
        public string gwsInternalProtocol, gwsInternalSpecifier, gwsExternalProtocol, gwsExternalSpecifier;
        public GwsConnectivityResult gwsConnectivityResult;
        public int gwsConnectivityHResult;
        public string gwsRecordingDirectory, gwsAuditOutputFileName;
        public bool gwsAuditLogToTextFile;
        public string localNetworkAddresses, localNetworkAddressExceptions, trustedDeviceList;

        public string urlPIM, urlWCinternal, urlWCexternal;
        public string pimDiscoveryUrl;
        public HttpStatusCode pimDiscovery;
        public string pimDiscoveryErrorExtra;

        public List<string> licenseKeys;
        /// <summary>
        /// The problems found, one paragraph each; null when there are none.
        /// </summary>
        public string explainConfigDetails;
        public List<ChangeRequest> changeRequestList;

        private bool[] Installed { get { return new[] { bIsGWSInstalled, bIsWCInstalled, bIsPIMInstalled, bIsWebAppsInstalled }; } }
        private string[] ServiceAccounts { get { return new[] { gwsServiceAccount, wcServiceAccount, pimServiceAccount, webAppsServiceAccount }; } }

        private static string ProductKey(string product)
        {
            return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + product;
        }

        private static readonly string BindingsKey = ProductKey(CommonHelper.PROXYV11_SERVERDATABASE_PATH) + @"\Bindings";

        /// <summary>
        /// Reads this server's configuration. The database steps come last, so that a database
        /// that cannot be reached leaves the rest evaluated.
        /// </summary>
        public static ConfigurationState Evaluate(ServerCheckManager manager)
        {
            ConfigurationState c = new ConfigurationState();
            List<string> problems = new List<string>();
            string site = null, port = null;

            c.bIsGWSInstalled = manager.DiscoverInstalledSoftware(CommonHelper.PROXYV10_GWS_REG_PATH, ref site, ref c.gwsSSLPort);
            c.bIsWCInstalled = manager.DiscoverInstalledSoftware(CommonHelper.PROXYV10_WC_REG_PATH, ref c.actualWebSite, ref port);
            c.bIsPIMInstalled = manager.DiscoverInstalledSoftware(CommonHelper.PROXYV11_AUTHMGR_REG_PATH, ref site, ref port);
            c.bIsWebAppsInstalled = manager.DiscoverInstalledSoftware(CommonHelper.PROXYV11_WEBAPPS_REG_PATH, ref site, ref port);
            c.gwsServiceAccount = manager.GetServiceAccountName("ProxyGatewayService");
            c.pimServiceAccount = manager.GetServiceAccountName("ProxyAuthenticationService");
            c.webAppsServiceAccount = manager.GetServiceAccountName("ProxyTerminalClientService");

            if (c.bIsWCInstalled)
            {
                c.webBindings = new List<IISBindings>();
                try
                {
                    WebSiteModel model = manager.LoadIISConfiguration(c.actualWebSite);
                    if (model == null)
                    {
                        problems.Add(string.Format("The Web Console's IIS web site '{0}' does not exist.", c.actualWebSite));
                    }
                    else
                    {
                        foreach (WebSiteBindingModel b in model.SiteBindings.Where(b => b.Protocol == "https"))
                        {
                            c.webBindings.Add(new IISBindings(b.Protocol, b.Port.ToString(), b.certInfo));
                            if (b.certInfo == null)
                            {
                                problems.Add(string.Format("IIS port {0} has no SSL certificate of this machine.", b.Port));
                            }
                        }
                        c.applicationPoolWC = model.SiteApplicationRoot?.ApplicationPoolName;
                    }
                }
                catch (Exception e)
                {
                    problems.Add("IIS could not be read: " + e.Message);
                }
                if (c.applicationPoolWC != null)
                {
                    c.wcServiceAccount = manager.LoadIISApplicationPoolIdentity(c.applicationPoolWC);
                    c.applicationPoolWCIsRunning = new ProxyOnDemandMgrHelperClass().EnsureApplicationPoolStarted(c.applicationPoolWC);
                    if (!c.applicationPoolWCIsRunning)
                    {
                        problems.Add(string.Format("The Web Console's application pool '{0}' cannot be started.", c.applicationPoolWC));
                    }
                }
            }

            try
            {
                PrxDbConnectionInfo info = new PrxDbConnectionInfo(true);
                c.SQLDatabaseInstance = info.DbInstanceName;
                c.SQLDatabaseDatabase = info.DbName;
                manager.InitializeDatabaseHelper();
                c.components = manager.LoadComponentsFromDatabase();
                PIMSettingsModel pim = manager.LoadPIMSettingsFromDatabase();
                c.urlPIM = pim.IdentityManagerRoot;
                c.urlWCinternal = pim.WebConsoleRootInternal;
                c.urlWCexternal = pim.WebConsoleRootExternal;
                GatewaySettingsModel gws = manager.LoadGatewaySettings();
                c.gwsInternalProtocol = gws.GatewayProtocolInternal;
                c.gwsInternalSpecifier = gws.GatewaySpecifierInternal;
                c.gwsExternalProtocol = gws.GatewayProtocolExternal;
                c.gwsExternalSpecifier = gws.GatewaySpecifierExternal;
                c.trustedDeviceList = gws.TrustedDeviceList;
                c.localNetworkAddresses = gws.LocalNetworkAddresses;
                c.localNetworkAddressExceptions = gws.LocalNetworkAddressExceptions;
                c.gwsRecordingDirectory = gws.RecordingDirectory;
                c.gwsAuditOutputFileName = gws.AuditOutputFileName;
                c.gwsAuditLogToTextFile = gws.AuditLogToTextFile;
                c.licenseKeys = manager.LoadLicenseKeys();
                if (c.bIsGWSInstalled)
                {
                    c.gwsSSLPort = manager.LoadGatewayPort("SSL").ToString();
                }
            }
            catch (Exception e)
            {
                PrxLog.WriteException(e);
                c.databaseError = e;
                problems.Add("The farm database could not be read: " + e.Message);
            }

            // The server is known by the name its URLs use, else by the machine's name.
            c.fqdn = HostOf(c.urlPIM) ?? HostOf(c.urlWCinternal) ?? GlobalState.machineServerName;

            if (c.components != null)
            {
                string[] names = { "Gateway Server", "Web Console", "Authentication Manager", "Web Applications" };
                for (int t = 0; t < 4; t++)
                {
                    PrxComponent row = c.components.FirstOrDefault(r => r.ComponentType == t && r.WorkstationId == GlobalState.machineGuid);
                    if (c.Installed[t] && row == null)
                    {
                        problems.Add(string.Format("The {0} of this server is missing from the farm database.", names[t]));
                    }
                    else if (c.Installed[t] && !Same(row.ServerName, c.fqdn))
                    {
                        problems.Add(string.Format("The farm database names the {0} of this server '{1}' instead of '{2}'.", names[t], row.ServerName, c.fqdn));
                    }
                }
                if (c.bIsGWSInstalled)
                {
                    c.gwsCertInfo = manager.LoadGatewayCertificate(c.fqdn);
                    if (c.gwsCertInfo == null || c.gwsCertInfo.CommonName == null)
                    {
                        problems.Add("The Gateway Server's SSL certificate is not in this machine's certificate store.");
                    }
                    c.ProbeGateway(problems);
                }
                if (!string.IsNullOrEmpty(c.urlPIM))
                {
                    c.DiscoverAuthenticationManager(problems);
                }
            }

            c.explainConfigDetails = problems.Count == 0 ? null : string.Join("\r\n\r\n", problems);
            return c;
        }

        /// <summary>
        /// Connects to the internal specifier on the internal protocol's port ("SSL|4443"; SSL
        /// and WSS without one use the Gateway's SSL port). A protocol without a known TCP port
        /// is not checked.
        /// </summary>
        private void ProbeGateway(List<string> problems)
        {
            string[] parts = (gwsInternalProtocol ?? "").Split('|');
            string protocol = parts[0].ToUpperInvariant();
            string port = parts.Length > 1 ? parts[1] : (protocol == "SSL" || protocol == "WSS" || protocol == "HTTPSYS") ? gwsSSLPort : null;
            if (string.IsNullOrEmpty(gwsInternalSpecifier) || protocol == "IP" || protocol.StartsWith("UDP") || !ushort.TryParse(port, out ushort p) || p == 0)
            {
                return;
            }
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(gwsInternalSpecifier, p).Wait(5000))
                    {
                        throw new TimeoutException("The connection timed out.");
                    }
                }
                gwsConnectivityResult = GwsConnectivityResult.Reachable;
            }
            catch (Exception e)
            {
                gwsConnectivityHResult = ((e as AggregateException)?.InnerException ?? e).HResult;
                if (IsThisMachine(gwsInternalSpecifier))
                {
                    gwsConnectivityResult = GwsConnectivityResult.NotRunning;
                    problems.Add(string.Format("The Gateway Server does not answer at '{0}' port {1}; its service may be stopped.", gwsInternalSpecifier, p));
                }
                else
                {
                    gwsConnectivityResult = GwsConnectivityResult.Unreachable;
                    problems.Add(string.Format("The Gateway Server cannot be reached at '{0}' port {1}; its internal specifier will be set to '{2}'.", gwsInternalSpecifier, p, fqdn));
                }
            }
        }

        private bool IsThisMachine(string name)
        {
            try
            {
                IPAddress[] local = Dns.GetHostAddresses(Dns.GetHostName());
                return Same(name, fqdn) || Same(name, GlobalState.machineServerName) ||
                    Dns.GetHostAddresses(name).Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the Authentication Manager for its OpenID Connect discovery document.
        /// </summary>
        private void DiscoverAuthenticationManager(List<string> problems)
        {
            pimDiscoveryUrl = urlPIM.TrimEnd('/') + "/.well-known/openid-configuration";
            try
            {
                HttpWebRequest request = WebRequest.CreateHttp(pimDiscoveryUrl);
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    pimDiscovery = response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                pimDiscovery = response.StatusCode;
            }
            catch (Exception e)
            {
                pimDiscoveryErrorExtra = e.Message;
            }
            if (pimDiscovery != HttpStatusCode.OK)
            {
                problems.Add(string.Format("The Authentication Manager does not answer at {0}: {1}", pimDiscoveryUrl, pimDiscoveryErrorExtra ?? pimDiscovery.ToString()));
            }
        }

        private static string HostOf(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.Host : null;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The version the farm database records for the component: this server's row, else
        /// another server's.
        /// </summary>
        public string GetComponentVersion(int componentType)
        {
            return components?.Where(r => r.ComponentType == componentType).OrderBy(r => r.WorkstationId == GlobalState.machineGuid ? 0 : 1).FirstOrDefault()?.Version ?? "unknown";
        }

        /// <summary>
        /// The configuration the pages start from: a copy of this one, with an unreachable
        /// Gateway Server's internal specifier set to this server's name.
        /// </summary>
        public ConfigurationState Propose()
        {
            ConfigurationState proposed = (ConfigurationState)MemberwiseClone();
            proposed.webBindings = webBindings?.Select(b => b.ShallowCopy()).ToList();
            proposed.licenseKeys = licenseKeys == null ? null : new List<string>(licenseKeys);
            proposed.changeRequestList = null;
            if (gwsConnectivityResult == GwsConnectivityResult.Unreachable)
            {
                proposed.gwsInternalSpecifier = fqdn;
            }
            return proposed;
        }

        /// <summary>
        /// Fills changeRequestList with what makes the current configuration this one; false
        /// when nothing would change.
        /// </summary>
        public bool ComputeChanges(ConfigurationState current)
        {
            List<ChangeRequest> list = new List<ChangeRequest>();
            Guid id = GlobalState.machineGuid;

            // This server's rows in PrxComponent carry its name and the services' accounts, which
            // need their SQL logins.
            if (current.components != null)
            {
                for (int t = 0; t < 4; t++)
                {
                    if (!Installed[t])
                    {
                        continue;
                    }
                    string account = ServiceAccounts[t];
                    PrxComponent row = current.components.FirstOrDefault(r => r.ComponentType == t && r.WorkstationId == id);
                    if (row == null)
                    {
                        string version = current.GetComponentVersion(t);
                        list.Add(new ChangeRequest_InsertPrxComponent(t.ToString(), id, fqdn, account, version == "unknown" ? null : version, Environment.UserName));
                        if (t == 0)
                        {
                            list.Add(new ChangeRequest_UpdatePrxGatewayTable(id, fqdn));
                            list.Add(new ChangeRequest_UpdateServerID(fqdn));
                        }
                    }
                    else if (!Same(row.ServerName, fqdn))
                    {
                        list.Add(new ChangeRequest_UpdatePrxComponentMachineName(t.ToString(), id, fqdn));
                    }
                    if (account != null && (row == null || !Same(row.RunAs, account)))
                    {
                        if (row != null)
                        {
                            list.Add(new ChangeRequest_UpdatePrxComponentServiceAccount(t.ToString(), id, account));
                        }
                        list.Add(new ChangeRequest_EnsureSQLLoginWindowsAccount(account, new PrxDbConnectionInfo(false)));
                    }
                }
            }

            AddIfChanged(list, urlPIM, current.urlPIM, v => new ChangeRequest_UpdatePIMSetting("IdentityManagerRoot", v));
            AddIfChanged(list, urlWCinternal, current.urlWCinternal, v => new ChangeRequest_UpdatePIMSetting("WebConsoleRootInternal", v));
            AddIfChanged(list, urlWCexternal, current.urlWCexternal, v => new ChangeRequest_UpdatePIMSetting("WebConsoleRootExternal", v));

            if (bIsWCInstalled)
            {
                ComputeWebSiteChanges(current, list);
            }

            if (bIsGWSInstalled)
            {
                if (!Same(gwsSSLPort, current.gwsSSLPort))
                {
                    list.Add(new ChangeRequest_ChangeGWSBinding(gwsSSLPort));
                    list.Add(new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, ProductKey(CommonHelper.PROXYV10_GWS_REG_PATH), CommonHelper.REG_NAM_SSLPORT, gwsSSLPort));
                }
                if (newCertificateSelection != null && !Same(newCertificateSelection.Thumbprint, current.gwsCertInfo?.Thumbprint))
                {
                    list.Add(new ChangeRequest_ChangeGWSCertificate(newCertificateSelection));
                }
                AddIfChanged(list, gwsInternalProtocol, current.gwsInternalProtocol, v => new ChangeRequest_UpdateGatewaySetting("GatewayProtocolInternal", v));
                AddIfChanged(list, gwsInternalSpecifier, current.gwsInternalSpecifier, v => new ChangeRequest_UpdateGatewaySetting("GatewaySpecifierInternal", v));
                AddIfChanged(list, gwsExternalProtocol, current.gwsExternalProtocol, v => new ChangeRequest_UpdateGatewaySetting("GatewayProtocolExternal", v));
                AddIfChanged(list, gwsExternalSpecifier, current.gwsExternalSpecifier, v => new ChangeRequest_UpdateGatewaySetting("GatewaySpecifierExternal", v));
                AddIfChanged(list, localNetworkAddresses, current.localNetworkAddresses, v => new ChangeRequest_UpdateNetworkSetting("LocalNetworkAddresses", v));
                AddIfChanged(list, localNetworkAddressExceptions, current.localNetworkAddressExceptions, v => new ChangeRequest_UpdateNetworkSetting("LocalNetworkAddressExceptions", v));
                AddIfChanged(list, trustedDeviceList, current.trustedDeviceList, v => new ChangeRequest_UpdateNetworkSetting("TrustedDeviceList", v));
                AddDirectoryIfChanged(list, "recording directory", "recordingDirectory", gwsRecordingDirectory, current.gwsRecordingDirectory);
                AddDirectoryIfChanged(list, "audit output directory", "auditOutputFileName", gwsAuditOutputFileName, current.gwsAuditOutputFileName);
                if (gwsAuditLogToTextFile != current.gwsAuditLogToTextFile)
                {
                    list.Add(new ChangeRequest_UpdateGatewaySetting("auditLogToTextFile", gwsAuditLogToTextFile ? "1" : "0"));
                }
            }

            changeRequestList = list;
            return list.Count > 0;
        }

        /// <summary>
        /// IIS bindings of the ports removed and added, with the ports' entries under the server
        /// database's Bindings key and, for the Web Applications, their HTTP.SYS reservations;
        /// a new certificate goes to the ports that stay.
        /// </summary>
        private void ComputeWebSiteChanges(ConfigurationState current, List<ChangeRequest> list)
        {
            List<string> before = current.webBindings.Select(b => b.port).ToList();
            foreach (string port in before.Where(p => !webBindings.Any(b => b.port == p)))
            {
                list.Add(new ChangeRequest_ChangeIISBinding("Remove", port));
                list.Add(new ChangeRequest_DeleteRegistryValue(RegistryView.Registry64, BindingsKey, ReservationUrl(port)));
                if (bIsWebAppsInstalled)
                {
                    list.Add(new ChangeRequest_RemoveHttpSysReservation(ReservationUrl(port)));
                }
            }
            foreach (IISBindings binding in webBindings)
            {
                if (!before.Contains(binding.port))
                {
                    list.Add(new ChangeRequest_ChangeIISBinding("Add", binding.port, newCertificateSelection ?? binding.cert));
                    list.Add(new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, BindingsKey, ReservationUrl(binding.port), binding.port));
                    if (bIsWebAppsInstalled && webAppsServiceAccount != null)
                    {
                        list.Add(new ChangeRequest_AddHttpSysReservation(ReservationUrl(binding.port), webAppsServiceAccount));
                    }
                }
                else if (newCertificateSelection != null && !Same(newCertificateSelection.Thumbprint, binding.cert?.Thumbprint))
                {
                    list.Add(new ChangeRequest_ChangeIISCertificate(newCertificateSelection, binding.port, wcServiceAccount));
                }
            }
            string ports = string.Join(",", webBindings.Select(b => b.port));
            if (ports != string.Join(",", before))
            {
                list.Add(new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, ProductKey(CommonHelper.PROXYV10_WC_REG_PATH), CommonHelper.REG_NAM_SECURESITE_PORT, ports));
            }
        }

        private static string ReservationUrl(string port)
        {
            return string.Format("https://+:{0}/", port);
        }

        private static void AddIfChanged(List<ChangeRequest> list, string proposed, string current, Func<string, ChangeRequest> change)
        {
            if (proposed != null && !Same(proposed, current))
            {
                list.Add(change(proposed));
            }
        }

        /// <summary>
        /// A new directory is created, or an existing one opened, for the Gateway's account.
        /// </summary>
        private void AddDirectoryIfChanged(List<ChangeRequest> list, string label, string setting, string proposed, string current)
        {
            if (proposed == null || Same(proposed, current))
            {
                return;
            }
            list.Add(new ChangeRequest_UpdateGatewaySetting(setting, proposed));
            if (proposed != "" && gwsServiceAccount != null)
            {
                list.Add(Directory.Exists(proposed) ? (ChangeRequest)new ChangeRequest_GrantDirectoryAccess(label, proposed, gwsServiceAccount)
                    : new ChangeRequest_CreateDirectoryAndGrantAccess(label, proposed, gwsServiceAccount));
            }
        }
    }
}
