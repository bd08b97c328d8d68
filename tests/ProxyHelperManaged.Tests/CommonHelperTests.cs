using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using ProxyDbHelper;
using ProxyHelperManaged;
using PrxCertificateLib;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

public class CommonHelperTests : MachineTest
{
    private readonly Session session = NewSession("CURRENTPRODUCT", "Gateway", "PROXY_EMSG_INVALID_DATABASE", "Not a farm database");
    private readonly CommonHelper helper;

    public CommonHelperTests()
    {
        helper = new CommonHelper(new MsiSession(session));
    }

    [Fact]
    public void CertificateForTheHostIsMadeOnceThenFound()
    {
        string fqdn = "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.com";
        try
        {
            helper.CreateOrRegisterCommonCertificate(fqdn, "Proxy test certificate");
            List<CertificateInfo> made = new CertificateUtils().FindMatchingCertificates(fqdn);
            helper.CreateOrRegisterCommonCertificate(fqdn, "Proxy test certificate");

            Assert.Single(made);
            Assert.True(made[0].MatchingFQDN);
            Assert.True(new CertificateUtils().IsCertificateSelfSigned(made[0].Thumbprint));
            Assert.Single(new CertificateUtils().FindMatchingCertificates(fqdn));
            Assert.Contains(session.LogLines, l => l.Contains("Found best exact matching certificate: " + made[0].Thumbprint));
        }
        finally
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 c in store.Certificates.Cast<X509Certificate2>().Where(c => c.Subject == "CN=" + fqdn).ToList())
            {
                store.Remove(c);
            }
            store.Close();
        }
    }

    [Fact]
    public void WebSiteGetsHttpsBindingsWithTheCertificateAndOldGatewaySitesStop()
    {
        AddWebSite("Proxy Web Console");
        AddWebSite("PROXY Pro Gateway Web Site");

        helper.UpdateWebSiteToHttps("Proxy Web Console", "443,8443,", "0aFF");

        using (ServerManager iis = new ServerManager())
        {
            Site site = iis.Sites["Proxy Web Console"];
            Assert.Equal(new[] { "http *:80:", "https *:443:", "https *:8443:" }, site.Bindings.Select(b => b.Protocol + " " + b.BindingInformation));
            Assert.Equal(new byte[] { 0x0a, 0xff }, site.Bindings[1].CertificateHash);
            Assert.Equal(ObjectState.Stopped, iis.Sites["PROXY Pro Gateway Web Site"].State);
        }
    }

    [Fact]
    public void WebSiteErrorAsksToContinueOrAbort()
    {
        session.MessageAnswer = MessageResult.OK;
        helper.UpdateWebSiteToHttps("No Such Site", "443", "");

        session.MessageAnswer = MessageResult.Cancel;
        Assert.Throws<Exception>(() => helper.UpdateWebSiteToHttps("No Such Site", "443", ""));
        Assert.Contains(session.Messages, m => m.StartsWith("Error while configuring the No Such Site website"));
    }

    [Fact]
    public void AppPoolsAreCreatedAssignedAndRemoved()
    {
        AddWebSite("Proxy Web Console", "/pim");

        helper.CreateOrUpdateAppPool(CommonHelper.PRODUCT_PIM, "PIMPool", @"EXAMPLE\identity", "pw");
        helper.ConfigureWebApplicationAppPool("Proxy Web Console", "/pim", "PIMPool");
        helper.ConfigureWebSitePathAndRootAppPool("Proxy Web Console", "/srv/new", "PIMPool");
        using (ServerManager iis = new ServerManager())
        {
            ApplicationPool pool = iis.ApplicationPools["PIMPool"];
            Assert.Equal(ProcessModelIdentityType.SpecificUser, pool.ProcessModel.IdentityType);
            Assert.Equal(@"EXAMPLE\identity", pool.ProcessModel.UserName);
            Assert.True(pool.ProcessModel.LoadUserProfile);
            Assert.All(iis.Sites["Proxy Web Console"].Applications, a => Assert.Equal("PIMPool", a.ApplicationPoolName));
            Assert.Equal("/srv/new", iis.Sites["Proxy Web Console"].Applications["/"].VirtualDirectories["/"].PhysicalPath);
        }

        helper.RemoveWebSitePortBinding("Proxy Web Console", "http", 80);
        helper.RemoveAppPool("PIMPool");
        helper.DeleteWebSite("Proxy Web Console");
        using (ServerManager iis = new ServerManager())
        {
            Assert.Null(iis.ApplicationPools["PIMPool"]);
            Assert.Empty(iis.Sites);
        }
    }

    [Fact]
    public void IISVersionSelectsTheFeaturesToCheck()
    {
        RegistryKey inetStp = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp");
        inetStp.CreateSubKey("Components").SetValue(IISCfg7.COMPONENT_STATICCONTENT, 1);

        inetStp.SetValue("MajorVersion", 7);
        Assert.False(IISCfg.CreateInstance(new MsiSession(session)).VerifyRequiredComponents(out List<string> missing7));
        inetStp.SetValue("MajorVersion", 10);
        IISCfg.CreateInstance(new MsiSession(session)).VerifyRequiredComponents(out List<string> missing10);

        Assert.Equal(new[] { "HTTP Redirection" }, missing7);
        Assert.Equal(6, missing10.Count);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\InetStp");
    }

    [Fact]
    public void SecureSiteParametersAreSavedAndLoaded()
    {
        string key = ProductKey(CommonHelper.PROXYV10_WC_REG_PATH);
        helper.SaveSecureSiteParams(key, "Proxy Web Console", "443,8443", "WCPool");
        Registry.LocalMachine.OpenSubKey(key, true).SetValue(CommonHelper.REG_NAM_PROGRAMDIR, "/opt/proxy");

        helper.LoadSecureSiteParams(key, out string name, out List<long> ports);
        helper.LoadSecureSiteParams(ProductKey("Missing"), out string noName, out List<long> noPorts);

        Assert.Equal("Proxy Web Console", name);
        Assert.Equal(new List<long> { 443, 8443 }, ports);
        Assert.Equal("", noName);
        Assert.Empty(noPorts);
    }

    [Fact]
    public void FarmDatabaseThatCannotBeReachedIsReportedInTheProperties()
    {
        PrxDbConnectionInfo info = RegisterFarmDatabase();
        session["PROXY_FARM_DB_VALID"] = "unchanged";

        helper.ValidateFarmDatabase(info, "0");
        helper.CheckCompatibleDatabase(info);

        Assert.StartsWith("Database validation error: ", session["GenericErrorMessage"]);
        Assert.Equal("unchanged", session["PROXY_FARM_DB_VALID"]);
        Assert.StartsWith("Unable to access the database.  Reason = ", session["CHECK_COMPAT_DB_ERROR"]);

        session.MessageAnswer = MessageResult.Cancel;
        Assert.Throws<OperationCanceledException>(() => helper.ValidateFarmDatabaseOnUninstall(info));
        session.MessageAnswer = MessageResult.OK;
        helper.ValidateFarmDatabaseOnUninstall(info);
    }

    [Fact]
    public void FarmDatabaseWritesReportTheFailedConnection()
    {
        PrxDbConnectionInfo info = RegisterFarmDatabase();

        helper.UpdateFQDNEntry(CommonHelper.PRODUCT_WEBCONSOLE, "", info, new List<long> { 8443 });
        helper.SetOnDemandApplicationAccess(info, OnDemandApplicationAccessType.Local);
        helper.RemoveDbComponentEntry(info, "1");
        Assert.ThrowsAny<Exception>(() => helper.SetDbComponentEntry(info, "11.0", "1", @"EXAMPLE\webconsole"));

        Assert.Equal(2, session.Messages.Count(m => m.StartsWith("Error while attempting to write settings to the Gateway database")));
        Assert.Contains(session.LogLines, l => l.Contains("UpdateFQDNEntry: fqdn=" + HelperUtils.GetMachineFQDN()));
        Assert.NotEqual(Guid.Empty, new ProxyWorkstationId().GetWorkstationId(false));
    }

    [Fact]
    public void DistinguishedNameValuesAreQuotedOnlyWhenNeeded()
    {
        Assert.Equal("host.example.com", HelperUtils.EscapeRDNValue("host.example.com"));
        Assert.Equal("\"a,b \"\"c\"\"\"", HelperUtils.EscapeRDNValue("a,b \"c\""));
        Assert.Equal("CN=\" x\"", new X500DistinguishedName("CN=" + HelperUtils.EscapeRDNValue(" x")).Name);
        Assert.Equal("0aff", CommonHelper.ByteArrayToThumbPrintString(CommonHelper.ThumbprintStringToByteArray("0AFF")));
    }
}
