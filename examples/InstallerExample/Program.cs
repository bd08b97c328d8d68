// Plays the installer's part for the server products' helpers: the bundle's encoded context that
// ProxyBundleSettings.exe reads, and Windows Installer running the custom actions of
// ProxyHelperManaged through the stand-in session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Web.Administration;
using ProxyDbHelper;
using ProxyHelperManaged;
using WixToolset.Dtf.WindowsInstaller;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "bundlecontext")
        {
            // KEY=VALUE arguments become the bundle context, as the bundle encodes it.
            Console.WriteLine(new InstallUtil().EncodeBundleContext(args.Skip(1).ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1))));
            return 0;
        }
        if (args.Length > 0 && args[0] == "customactions")
        {
            RunCustomActions(args.Length > 1 ? args[1] : CommonHelper.PRODUCT_WEBCONSOLE);
            return 0;
        }
        Console.WriteLine("Usage: InstallerExample bundlecontext KEY=VALUE...  |  InstallerExample customactions [\"Web Console\"|AuthMgr|PIM|Gateway]");
        return 1;
    }

    static void RunCustomActions(string product)
    {
        const string site = "Proxy Web Console", pool = "ProxyWebConsolePool";

        // What the package's tables install before the actions run: the web site with its /pim
        // application, the product's registry key and, when the bundle has not written it, the
        // farm database's connection (a SQL Server on this machine).
        using (ServerManager iis = new ServerManager())
        {
            if (iis.Sites[site] == null)
            {
                Application pim = new Application { Path = "/pim", ApplicationPoolName = "DefaultAppPool", EnabledProtocols = "http" };
                pim.VirtualDirectories.Add(new VirtualDirectory { Path = "/", PhysicalPath = @"C:\Program Files\Proxy\PIM" });
                iis.Sites.Add(site, @"C:\Program Files\Proxy\Web", 80).Applications.Add(pim);
                iis.CommitChanges();
            }
        }
        foreach (string path in new[] { CommonHelper.PROXYV10_WC_REG_PATH, CommonHelper.PROXYV11_AUTHMGR_REG_PATH, CommonHelper.PROXYV10_PIM_REG_PATH })
        {
            new ServerProductConfiguration(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + path, false)
            {
                ProgramDir = @"C:\Program Files\Proxy",
                SecureSiteName = site,
                SecureSitePort = "443,8443",
                SecureSiteAppPool = pool,
            };
        }
        try
        {
            new PrxDbConnectionInfo(true);
        }
        catch (Exception)
        {
            new PrxDbConnectionInfo("127.0.0.1", "RemoteControlGatewayDb", SqlAuthenticationType.WindowsIntegrated, "", "").WriteCredentials(true);
        }

        Session immediate = new Session();
        immediate.Database.Tables["IIsWebSite"] = new List<Record> { new Record("ProxyWebSite", site, "443") };
        immediate["CURRENTPRODUCT"] = product;
        immediate["ProductName"] = "Proxy Server " + product;
        immediate["PREFERRED_FQDN"] = HelperUtils.GetMachineFQDN();
        immediate["PROXY_IIS_WEBSITE_PORTS"] = "443,8443";
        immediate["PROXY_IIS_WEBSITE_NAME"] = site;
        immediate["PROXY_IIS_WEBSITE_APPPOOL"] = pool;
        immediate["WCACCOUNTNAME"] = @"EXAMPLE\webconsole";
        immediate["PIMACCOUNTNAME"] = @"EXAMPLE\identity";
        immediate["GWSACCOUNTNAME"] = @"EXAMPLE\gateway";

        // Immediate actions see the session's properties; each deferred action sees only the
        // CustomActionData that StoreCustomActionData left in the property named after it.
        Run("StoreCustomActionData", immediate);
        foreach (string action in new[] { "GetDbPIMApplicationPoolUserAccount", "CheckCompatibleDatabase", "DumpIISWebSiteTable" })
        {
            Run(action, immediate);
        }
        foreach (string action in new[] { "CreateOrUpdateAppPool", "ConfigureWebApplicationAppPool", "UpdateWebSiteToHttps", "SetDbPIMApplicationPoolUserAccount",
            "GrantPIMUserDatabaseAccess", "UpdateFQDNEntry", "RemoveAppPool" })
        {
            Session deferred = new Session();
            deferred["CustomActionData"] = immediate[action];
            Run(action, deferred);
        }
        Console.WriteLine("CHECK_COMPAT_DB_ERROR = {0}", immediate["CHECK_COMPAT_DB_ERROR"]);
        Console.WriteLine("IIS configuration: {0}", ServerManager.ConfigurationFile);
    }

    static void Run(string action, Session session)
    {
        int first = session.LogLines.Count;
        ActionResult result = (ActionResult)typeof(IdentityManagerHelper).GetMethod(action).Invoke(null, new object[] { session });
        Console.WriteLine("== {0}: {1}", action, result);
        foreach (string line in session.LogLines.Skip(first))
        {
            Console.WriteLine("   " + line.Replace("\n", "\n   "));
        }
    }
}
