using System;
using System.IO;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using ProxyDbHelper;
using ProxyHelperManaged;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts with an empty product registry (Mono's file registry, moved to a temporary
/// folder) and an empty IIS configuration.
/// </summary>
public abstract class MachineTest
{
    protected static readonly string Root = Path.Combine(Path.GetTempPath(), "ProxyHelperManaged.Tests");

    static MachineTest()
    {
        // What the last run left is cleared first.
        if (Directory.Exists(Root))
        {
            Directory.Delete(Root, true);
        }
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        ServerManager.ConfigurationFile = Path.Combine(Root, "applicationHost.xml");
    }

    protected MachineTest()
    {
        RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(@"Software\Proxy Networks, Inc.", false);
        File.Delete(ServerManager.ConfigurationFile);
    }

    protected static string ProductKey(string product)
    {
        return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + product;
    }

    /// <summary>
    /// Registers the farm database as a SQL Server on this machine, reached with Windows
    /// authentication; here the attempt to connect fails at once.
    /// </summary>
    protected static PrxDbConnectionInfo RegisterFarmDatabase()
    {
        PrxDbConnectionInfo info = new PrxDbConnectionInfo("127.0.0.1", "RemoteControlGatewayDb", SqlAuthenticationType.WindowsIntegrated, "", "");
        info.WriteCredentials(true);
        info.WriteCredentials(false);
        return info;
    }

    protected static void AddWebSite(string name, params string[] applications)
    {
        using (ServerManager iis = new ServerManager())
        {
            Site site = iis.Sites.Add(name, "/srv/" + name, 80);
            foreach (string path in applications)
            {
                Application application = new Application { Path = path, ApplicationPoolName = "DefaultAppPool" };
                application.VirtualDirectories.Add(new VirtualDirectory { Path = "/", PhysicalPath = "/srv" + path });
                site.Applications.Add(application);
            }
            iis.CommitChanges();
        }
    }

    protected static Session NewSession(params string[] properties)
    {
        Session session = new Session();
        for (int i = 0; i < properties.Length; i += 2)
        {
            session[properties[i]] = properties[i + 1];
        }
        return session;
    }
}
