using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using CERTENROLLLib;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using ProxyDbHelper;
using ProxyHelperManaged;
using PrxCertificateLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a machine without the server products: Mono's file registry (moved to a
/// temporary folder) without the product and service keys, and an empty IIS configuration.
/// </summary>
public abstract class MachineTest
{
    protected static readonly string Root = Path.Combine(Path.GetTempPath(), "ServerConfigCheck.Tests");
    protected const string Site = "Proxy Web Console", Pool = "ProxyWebConsolePool";

    static MachineTest()
    {
        if (Directory.Exists(Root))
        {
            Directory.Delete(Root, true);
        }
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        ServerManager.ConfigurationFile = Path.Combine(Root, "applicationHost.xml");
    }

    protected MachineTest()
    {
        RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        hklm.DeleteSubKeyTree(@"Software\Proxy Networks, Inc.", false);
        hklm.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services", false);
        File.Delete(ServerManager.ConfigurationFile);
    }

    protected static string ProductKey(string product)
    {
        return CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + product;
    }

    protected static RegistryKey Hklm(string key)
    {
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(key);
    }

    /// <summary>
    /// What the installers leave: the products' keys, the services' accounts, the Web Console's
    /// site with its https ports and pool, and the farm database's connection (a SQL Server on
    /// this machine with Windows authentication, which fails at once here).
    /// </summary>
    protected static void InstallServer(params string[] ports)
    {
        foreach (string product in new[] { CommonHelper.PROXYV10_GWS_REG_PATH, CommonHelper.PROXYV10_WC_REG_PATH, CommonHelper.PROXYV11_AUTHMGR_REG_PATH, CommonHelper.PROXYV11_WEBAPPS_REG_PATH })
        {
            new ServerProductConfiguration(ProductKey(product), false) { ProgramDir = "/opt/proxy", SecureSiteName = Site, SecureSitePort = string.Join(",", ports), SecureSiteAppPool = Pool };
        }
        Registry.LocalMachine.CreateSubKey(ProductKey(CommonHelper.PROXYV10_GWS_REG_PATH)).SetValue(CommonHelper.REG_NAM_SSLPORT, "443");
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\ProxyGatewayService").SetValue("ObjectName", @"EXAMPLE\gateway");
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\ProxyTerminalClientService").SetValue("ObjectName", @"EXAMPLE\terminal");
        using (ServerManager iis = new ServerManager())
        {
            Site site = iis.Sites.Add(Site, "/srv/web", 80);
            site.Applications["/"].ApplicationPoolName = Pool;
            foreach (string port in ports)
            {
                site.Bindings.Add("*:" + port + ":", null, "My");
            }
            iis.ApplicationPools.Add(Pool).ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
            iis.CommitChanges();
        }
        new PrxDbConnectionInfo("127.0.0.1", "RemoteControlGatewayDb", SqlAuthenticationType.WindowsIntegrated, "", "").WriteCredentials(true);
        new PrxDbConnectionInfo("127.0.0.1", "RemoteControlGatewayDb", SqlAuthenticationType.WindowsIntegrated, "", "").WriteCredentials(false);
    }

    /// <summary>
    /// A self-signed server certificate for the name, with its private key, in the machine's
    /// store, made as the installer makes it; Dispose removes it from the store.
    /// </summary>
    protected sealed class TestCertificate : IDisposable
    {
        public readonly CertificateInfo Info;

        public TestCertificate(string fqdn)
        {
            CX500DistinguishedName subject = new CX500DistinguishedName();
            subject.Encode("CN=" + fqdn);
            CertificateUtils certificates = new CertificateUtils();
            Info = certificates.GetCertificateInfo(certificates.CreateSelfSignedCertificate(subject, new List<string> { fqdn }, "Proxy test certificate", false), fqdn);
        }

        public void Dispose()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(store.Certificates.Find(X509FindType.FindByThumbprint, Info.Thumbprint, false)[0]);
            store.Close();
        }
    }
}
