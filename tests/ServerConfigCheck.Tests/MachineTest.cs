using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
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
    /// store; Dispose removes both.
    /// </summary>
    protected sealed class TestCertificate : IDisposable
    {
        public readonly CertificateInfo Info;
        private readonly CspParameters container;

        public TestCertificate(string fqdn)
        {
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            X509V3CertificateGenerator certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            certificate.SetIssuerDN(new X509Name("CN=" + fqdn));
            certificate.SetSubjectDN(new X509Name("CN=" + fqdn));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(7));
            certificate.SetPublicKey(keys.Public);
            Org.BouncyCastle.X509.X509Certificate made = certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(made.GetEncoded()));
            store.Close();
            // Mono's machine store finds a certificate's private key in the key container named
            // after the hash of the certificate's signed part (SHA-256 here).
            container = new CspParameters { KeyContainerName = BitConverter.ToString(SHA256.Create().ComputeHash(made.GetTbsCertificate())).Replace("-", ""), Flags = CspProviderFlags.UseMachineKeyStore };
            using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(container) { PersistKeyInCsp = true })
            {
                key.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)keys.Private));
            }
            Info = new CertificateUtils().GetCertificateInfo(new X509Certificate2(made.GetEncoded()).Thumbprint, fqdn);
        }

        public void Dispose()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(store.Certificates.Find(X509FindType.FindByThumbprint, Info.Thumbprint, false)[0]);
            store.Close();
            new RSACryptoServiceProvider(container) { PersistKeyInCsp = false }.Clear();
        }
    }
}
