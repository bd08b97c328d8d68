using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using ProxyHelperManaged;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;
using Record = WixToolset.Dtf.WindowsInstaller.Record;

/// <summary>
/// The custom actions as Windows Installer runs them: immediate ones on the installer's session,
/// deferred ones on a session whose CustomActionData StoreCustomActionData prepared.
/// </summary>
public class CustomActionTests : MachineTest
{
    private static Session Store(string product)
    {
        Session session = NewSession("CURRENTPRODUCT", product, "PROXY_IIS_WEBSITE_NAME", "Proxy Web Console", "PROXY_IIS_WEBSITE_APPPOOL", "WCPool",
            "WCACCOUNTNAME", @"EXAMPLE\webconsole", "WCACCOUNTPASSWORD", "wc-pw", "PIMACCOUNTNAME", @"EXAMPLE\identity", "PIMACCOUNTPASSWORD", "pim-pw",
            "CERTIFICATE_THUMBPRINT", "0aff");
        Assert.Equal(ActionResult.Success, IdentityManagerHelper.StoreCustomActionData(session));
        return session;
    }

    private static Session Deferred(Session immediate, string action)
    {
        return NewSession("CustomActionData", immediate[action]);
    }

    [Fact]
    public void StoreCustomActionDataGivesPasswordsOnlyToTheActionsThatNeedThem()
    {
        Registry.LocalMachine.CreateSubKey(ProductKey(CommonHelper.PROXYV11_SERVERDATABASE_PATH) + @"\Bindings").SetValue("https://+:8443/", "8443");

        Session session = Store(CommonHelper.PRODUCT_WEBCONSOLE);
        CustomActionData withPassword = new CustomActionData(session["CreateOrUpdateAppPool"]);
        CustomActionData withoutPassword = new CustomActionData(session["UpdateWebSiteToHttps"]);

        Assert.Equal("$wc-pw", withPassword["WCACCOUNTPASSWORD"]);
        Assert.DoesNotContain("WCACCOUNTPASSWORD", withoutPassword.Keys);
        Assert.Equal("Proxy Web Console", withoutPassword["PROXY_IIS_WEBSITE_NAME"]);
        Assert.Equal("8443", withoutPassword["PROXY_IIS_WEBSITE_PORTS"]);
        Assert.Equal("", session["GrantPIMUserDatabaseAccess"]);
    }

    [Fact]
    public void UpdateWebSiteToHttpsBindsTheStoredPorts()
    {
        AddWebSite("Proxy Web Console");
        Session immediate = Store(CommonHelper.PRODUCT_WEBCONSOLE);
        immediate["UpdateWebSiteToHttps"] = immediate["UpdateWebSiteToHttps"].Replace("PROXY_IIS_WEBSITE_PORTS=;", "PROXY_IIS_WEBSITE_PORTS=443,8443;");

        Assert.Equal(ActionResult.Success, IdentityManagerHelper.UpdateWebSiteToHttps(Deferred(immediate, "UpdateWebSiteToHttps")));

        using (ServerManager iis = new ServerManager())
        {
            Assert.Equal(new[] { 443, 8443 }, iis.Sites["Proxy Web Console"].Bindings.Where(b => b.Protocol == "https").Select(b => b.EndPoint.Port));
        }
    }

    [Fact]
    public void AppPoolActionsCreateAssignAndRemoveThePool()
    {
        AddWebSite("Proxy Web Console", "/pim");
        new CommonHelper(new MsiSession(new Session())).SaveSecureSiteParams(ProductKey(CommonHelper.PROXYV10_WC_REG_PATH), "Proxy Web Console", "443", "WCPool");
        Registry.LocalMachine.OpenSubKey(ProductKey(CommonHelper.PROXYV10_WC_REG_PATH), true).SetValue(CommonHelper.REG_NAM_PROGRAMDIR, "/opt/proxy");
        Session immediate = Store(CommonHelper.PRODUCT_WEBCONSOLE);

        Assert.Equal(ActionResult.Success, IdentityManagerHelper.CreateOrUpdateAppPool(Deferred(immediate, "CreateOrUpdateAppPool")));
        Assert.Equal(ActionResult.Success, IdentityManagerHelper.ConfigureWebApplicationAppPool(Deferred(immediate, "ConfigureWebApplicationAppPool")));
        using (ServerManager iis = new ServerManager())
        {
            Assert.Equal(@"EXAMPLE\webconsole", iis.ApplicationPools["WCPool"].ProcessModel.UserName);
            Assert.Equal("WCPool", iis.Sites["Proxy Web Console"].Applications["/pim"].ApplicationPoolName);
        }

        Assert.Equal(ActionResult.Success, IdentityManagerHelper.RemoveAppPool(Deferred(immediate, "RemoveAppPool")));
        using (ServerManager iis = new ServerManager())
        {
            Assert.Null(iis.ApplicationPools["WCPool"]);
        }
    }

    [Fact]
    public void DatabaseActionsFailAtTheConnectionAndSayWhy()
    {
        RegisterFarmDatabase();
        Session immediate = Store(CommonHelper.PRODUCT_AUTHMGR);
        Session set = Deferred(immediate, "SetDbPIMApplicationPoolUserAccount");
        Session grant = Deferred(immediate, "GrantPIMUserDatabaseAccess");

        Assert.Equal(ActionResult.Failure, IdentityManagerHelper.GetDbPIMApplicationPoolUserAccount(immediate));
        Assert.Equal(ActionResult.Failure, IdentityManagerHelper.SetDbPIMApplicationPoolUserAccount(set));
        Assert.Equal(ActionResult.Failure, IdentityManagerHelper.GrantPIMUserDatabaseAccess(grant));

        Assert.StartsWith("Error while attempting to read the Gateway database: ", immediate.Messages.Single());
        Assert.StartsWith("Error while attempting to write to the Gateway database: ", set.Messages.Single());
        Assert.Contains(grant.LogLines, l => l.Contains(@"Granting EXAMPLE\identity (EXAMPLE\identity) access to 127.0.0.1 RemoteControlGatewayDb"));
    }

    [Fact]
    public void CheckCompatibleDatabaseAlwaysSucceedsAndReportsInAProperty()
    {
        Session unregistered = NewSession("CURRENTPRODUCT", CommonHelper.PRODUCT_PIM);
        Assert.Equal(ActionResult.Success, IdentityManagerHelper.CheckCompatibleDatabase(unregistered));
        Assert.Equal("No database connection information is registered.", unregistered["CHECK_COMPAT_DB_ERROR"]);

        RegisterFarmDatabase();
        Session registered = NewSession("CURRENTPRODUCT", CommonHelper.PRODUCT_PIM);
        Assert.Equal(ActionResult.Success, IdentityManagerHelper.CheckCompatibleDatabase(registered));
        Assert.StartsWith("Unable to access the database.", registered["CHECK_COMPAT_DB_ERROR"]);
    }

    [Fact]
    public void UpdateFQDNEntryCarriesOnWhenTheDatabaseFails()
    {
        RegisterFarmDatabase();
        Session immediate = Store(CommonHelper.PRODUCT_WEBCONSOLE);
        Session deferred = Deferred(immediate, "UpdateFQDNEntry");

        Assert.Equal(ActionResult.Success, IdentityManagerHelper.UpdateFQDNEntry(deferred));
        Assert.Contains(deferred.Messages, m => m.StartsWith("Error while attempting to write settings to the Gateway database"));
    }

    [Fact]
    public void DumpIISWebSiteTableLogsEveryField()
    {
        Session session = new Session();
        session.Database.Tables["IIsWebSite"] = new List<Record> { new Record("WebSite", "Proxy Web Console", "443") };

        Assert.Equal(ActionResult.Success, IdentityManagerHelper.DumpIISWebSiteTable(session));
        Assert.Contains("1: WebSite2: Proxy Web Console3: 443", session.LogLines);
    }
}
