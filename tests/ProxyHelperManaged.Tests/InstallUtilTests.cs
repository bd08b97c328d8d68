using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;
using ProxyDbHelper;
using ProxyHelperManaged;
using Xunit;

public class InstallUtilTests : MachineTest
{
    [Fact]
    public void BundleContextRoundTripsAsLowercaseHex()
    {
        InstallUtil util = new InstallUtil();
        var properties = new Dictionary<string, string> { { "PROXY_SQLSERVER_SERVER", @".\SQLEXPRESS" }, { "ONDEMANDACCESSMODE", "1" } };

        string context = util.EncodeBundleContext(properties);

        Assert.Matches("^([0-9a-f]{2})+$", context);
        Assert.Equal(properties, util.DecodeBundleContext(context));
        Assert.Equal("secret", util.Decrypt(util.Encrypt("secret")));
    }

    [Fact]
    public void ContextThatDoesNotDecryptGivesNoProperties()
    {
        InstallUtil util = new InstallUtil();

        Assert.Empty(util.DecodeBundleContext("00ff00ff"));
        Assert.Equal(string.Empty, util.Decrypt(null));
    }

    [Fact]
    public void ServerProductConfigurationKeepsSqlParametersWithEncryptedPasswords()
    {
        string key = ProductKey(CommonHelper.PROXYV10_PIM_REG_PATH);
        var config = new ServerProductConfiguration(key, false)
        {
            ProgramDir = @"C:\Program Files\Proxy",
            SqlAdminParameters = new SqlConnectionParameters(@".\SQLEXPRESS", "RemoteControlGatewayDb") { authType = SqlAuthenticationType.SqlAccountExplicitCredentials, authUsername = "sa", authPassword = "admin-pw" },
        };
        Registry.LocalMachine.OpenSubKey(key, true).SetValue(CommonHelper.REG_NAM_SQLADMINAUTHTYPE, "1");

        SqlConnectionParameters read = new ServerProductConfiguration(key, true).ReadAllSqlParameters(true);

        Assert.Equal(@".\SQLEXPRESS", read.SqlServerAndInstance);
        Assert.Equal("RemoteControlGatewayDb", read.SqlDatabaseName);
        Assert.Equal(SqlAuthenticationType.SqlAccountExplicitCredentials, read.authType);
        Assert.Equal("sa", read.authUsername);
        Assert.Equal("admin-pw", read.authPassword);
        Assert.NotEqual("admin-pw", Registry.LocalMachine.OpenSubKey(key).GetValue(CommonHelper.REG_NAM_SQLADMINPASSWORD));
    }

    [Fact]
    public void SavedServiceLoginIsReadBackByTheInstallerAndTheDatabaseLibrary()
    {
        string key = ProductKey(CommonHelper.PROXYV11_SERVERDATABASE_PATH);
        new ServerProductConfiguration(key, false).SqlServiceParameters =
            new SqlConnectionParameters(@".\SQLEXPRESS", "RemoteControlGatewayDb") { authType = SqlAuthenticationType.AzureADExplicitCredentials, authUsername = "svc@example.com", authPassword = "svc-pw" };

        SqlConnectionParameters read = new ServerProductConfiguration(key, true).ReadAllSqlParameters(false);
        PrxDbConnectionInfo service = new PrxDbConnectionInfo(false);

        Assert.Equal(SqlAuthenticationType.AzureADExplicitCredentials, read.authType);
        Assert.Equal("svc@example.com", read.authUsername);
        Assert.Equal(SqlAuthenticationType.AzureADExplicitCredentials, service.SqlAuthentication);
        Assert.Equal("svc-pw", service.Password);
    }

    [Fact]
    public void ReadOnlyConfigurationNeedsProgramDirOrServerDatabase()
    {
        Registry.LocalMachine.CreateSubKey(ProductKey(CommonHelper.PROXYV10_WC_REG_PATH)).SetValue(CommonHelper.REG_NAM_SQLINSTANCE, ".");
        Registry.LocalMachine.CreateSubKey(ProductKey(CommonHelper.PROXYV11_SERVERDATABASE_PATH)).SetValue(CommonHelper.REG_NAM_SQLINSTANCE, ".");

        Assert.Throws<Exception>(() => new ServerProductConfiguration(ProductKey(CommonHelper.PROXYV10_WC_REG_PATH), true));
        Assert.Equal(".", new ServerProductConfiguration(ProductKey(CommonHelper.PROXYV11_SERVERDATABASE_PATH), true).SqlInstance);
    }

    [Fact]
    public void WorkstationIdIsCreatedOnceAndKept()
    {
        ProxyWorkstationId id = new ProxyWorkstationId();
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\Proxy.Host", false);

        Assert.Equal(Guid.Empty, id.GetWorkstationId(false));
        Guid created = id.GetWorkstationId(true);

        Assert.NotEqual(Guid.Empty, created);
        Assert.Equal(created, id.GetWorkstationId(false));
        Assert.Equal(created.ToString("B"), Registry.LocalMachine.OpenSubKey(@"Software\Classes\Proxy.Host\HostID").GetValue("GUID"));
    }

    [Fact]
    public void CommaListsDropEntriesThatAreNoNumbers()
    {
        Assert.Equal(new List<long> { 50, 25 }, "50,,x,25".CommaDelimitedToLongList());
        Assert.Equal("443,8443", new List<long> { 443, 8443 }.ToCommaDelimitedString());
    }

    [Fact]
    public void StockIconFallsBackToTheFrameworkIcons()
    {
        using (SystemIcon icon = new SystemIcon(SystemIcon.SIID_ERROR, SystemIcon.SHGSI_ICON))
        {
            Assert.NotNull(icon.Icon);
            Assert.Equal(SystemIcons.Error.Size, icon.Icon.Size);
        }
    }
}
