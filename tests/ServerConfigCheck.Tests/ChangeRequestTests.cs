using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using Proxy.OnDemandMgr.Helper;
using ProxyDbHelper;
using PrxCertificateLib;
using ServerConfigCheck;
using Xunit;

public class ChangeRequestTests : MachineTest
{
    private static Binding Https(int port)
    {
        using (ServerManager iis = new ServerManager())
        {
            return iis.Sites[Site].Bindings.SingleOrDefault(b => b.Protocol == "https" && b.EndPoint.Port == port);
        }
    }

    [Fact]
    public void RegistryValuesAreWrittenAndDeleted()
    {
        const string key = @"Software\Proxy Networks, Inc.\Proxy v10\Proxy Gateway";
        new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, key, "SSLPort", "4443").ExecuteChange();
        new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, key, "Flags", "-1", RegistryValueKind.DWord).ExecuteChange();
        Assert.Equal("4443", Hklm(key).GetValue("SSLPort"));
        Assert.Equal(-1, Hklm(key).GetValue("Flags"));

        new ChangeRequest_DeleteRegistryValue(RegistryView.Registry64, key, "SSLPort").ExecuteChange();
        new ChangeRequest_DeleteRegistryValue(RegistryView.Registry64, key, "Missing").ExecuteChange();
        new ChangeRequest_DeleteRegistryValue(RegistryView.Registry64, key + @"\Missing", "SSLPort").ExecuteChange();
        Assert.Null(Hklm(key).GetValue("SSLPort"));
    }

    [Fact]
    public void DwordValuesAboveTheSignedMaximumAreWritten()
    {
        const string key = @"Software\Proxy Networks, Inc.\Proxy v10\Proxy Gateway";
        new ChangeRequest_WriteRegistryValue(RegistryView.Registry64, key, "Flags", "4294967295", RegistryValueKind.DWord).ExecuteChange();
        Assert.Equal(-1, Hklm(key).GetValue("Flags"));
    }

    [Fact]
    public void IisBindingsAreAddedRemovedAndGivenTheCertificate()
    {
        InstallServer("443");
        GlobalState._proposedConfiguration = new ConfigurationState { actualWebSite = Site };
        CertificateInfo certificate = new CertificateInfo { Thumbprint = "0aff" };

        new ChangeRequest_ChangeIISBinding("Add", "8443").ExecuteChange();
        new ChangeRequest_ChangeIISCertificate(certificate, "8443", null).ExecuteChange();
        Assert.Equal(new byte[] { 0x0a, 0xff }, Https(8443).CertificateHash);

        new ChangeRequest_ChangeIISBinding("Remove", "443").ExecuteChange();
        Assert.Null(Https(443));
    }

    [Fact]
    public void DirectoryIsCreatedBeforeItsAccessIsGranted()
    {
        string directory = Path.Combine(Root, "audit", Guid.NewGuid().ToString("N"));

        Exception grant = Assert.ThrowsAny<Exception>(() => new ChangeRequest_GrantDirectoryAccess("audit directory", directory, @"EXAMPLE\gateway").ExecuteChange());
        Assert.StartsWith("Failed to grant access on '" + directory + "'", grant.Message);
        Assert.False(Directory.Exists(directory));

        // Creating succeeds; this platform keeps no Windows access rules, so granting fails after.
        Exception create = Record.Exception(() => new ChangeRequest_CreateDirectoryAndGrantAccess("audit directory", directory, @"EXAMPLE\gateway").ExecuteChange());
        Assert.True(Directory.Exists(directory));
        Assert.True(create == null || create.Message.StartsWith("Failed to grant access"));
    }

    [Fact]
    public void FarmDatabaseChangesGoThroughTheConnection()
    {
        InstallServer("443");
        GlobalState._proposedConfiguration = new ConfigurationState();
        GlobalState.changemanager.InitializeDatabaseHelper();
        Guid id = Guid.NewGuid();
        ChangeRequest[] changes =
        {
            new ChangeRequest_ClearPrxComponentTable(),
            new ChangeRequest_InsertPrxComponent("0", id, "gw.example.com", @"EXAMPLE\gateway", "10.5", "admin"),
            new ChangeRequest_UpdatePrxGatewayTable(id, "gw.example.com"),
            new ChangeRequest_UpdateServerID("gw.example.com"),
            new ChangeRequest_UpdatePrxComponentMachineName("1", id, "gw.example.com"),
            new ChangeRequest_UpdatePrxComponentServiceAccount("2", id, @"EXAMPLE\identity"),
            new ChangeRequest_UpdatePrxComponentProperties("3", id, "gw.example.com", @"EXAMPLE\terminal", "10.5", "admin"),
            new ChangeRequest_UpdatePIMSetting("IdentityManagerRoot", "https://gw.example.com/auth/"),
            new ChangeRequest_UpdateGatewaySetting("GatewaySpecifierInternal", "gw.example.com"),
            new ChangeRequest_UpdateNetworkSetting("TrustedDeviceList", "10.0.0.0[255.0.0.0]"),
            new ChangeRequest_ChangeGWSBinding("4443"),
            new ChangeRequest_ChangeGWSCertificate(new CertificateInfo { Thumbprint = "0aff", RawData = new byte[1] }),
            new ChangeRequest_EnsureSQLLoginWindowsAccount(@"EXAMPLE\gateway", new PrxDbConnectionInfo(false)),
            new ChangeRequest_SetLicenseKeys(new List<string> { "KEY-1" }),
        };

        // SQL Server is not here: every change ends at the attempt to connect.
        foreach (ChangeRequest change in changes)
        {
            Exception e = Assert.ThrowsAny<Exception>(() => change.ExecuteChange());
            Assert.True(e.StackTrace.Contains("Microsoft.Data.SqlClient.SqlConnection.Open") || e.Message.StartsWith("Could not save license keys to database"), change.GetType().Name + ": " + e);
        }
        Assert.Throws<Exception>(() => new ChangeRequest_UpdateGatewaySetting("LocalNetworkAddresses", ""));
    }

    [Fact]
    public void HelperStartsAndRecyclesApplicationPools()
    {
        InstallServer("443");
        using (ServerManager iis = new ServerManager())
        {
            iis.ApplicationPools[Pool].State = ObjectState.Stopped;
            iis.CommitChanges();
        }
        ProxyOnDemandMgrHelperClass helper = new ProxyOnDemandMgrHelperClass();

        Assert.False(helper.RecycleApplicationPool(Pool));
        Assert.True(helper.EnsureApplicationPoolStarted(Pool));
        Assert.False(helper.EnsureApplicationPoolStarted("Missing"));
        Assert.True(helper.RecycleApplicationPool(Pool));
    }
}
