using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;
using ProxyDbHelper;
using ServerConfigCheck;
using Xunit;

public class ConfigurationStateTests : MachineTest
{
    [Fact]
    public void EvaluationReadsRegistryIisAndServicesAndExplainsTheDatabase()
    {
        InstallServer("443", "8443");
        using (ServerManager iis = new ServerManager())
        {
            iis.ApplicationPools.Remove(iis.ApplicationPools[Pool]);
            iis.CommitChanges();
        }

        ConfigurationState current = ConfigurationState.Evaluate(GlobalState.changemanager);

        Assert.True(current.bIsGWSInstalled && current.bIsWCInstalled && current.bIsPIMInstalled && current.bIsWebAppsInstalled);
        Assert.Equal(Site, current.actualWebSite);
        Assert.Equal(new[] { "443", "8443" }, current.webBindings.Select(b => b.port));
        Assert.Equal(@"EXAMPLE\gateway", current.gwsServiceAccount);
        Assert.Equal("443", current.gwsSSLPort);
        Assert.Equal("127.0.0.1", current.SQLDatabaseInstance);
        Assert.Equal(GlobalState.machineServerName, current.fqdn);
        Assert.NotNull(current.databaseError);
        Assert.Null(current.components);
        Assert.False(current.applicationPoolWCIsRunning);
        Assert.Contains("The farm database could not be read", current.explainConfigDetails);
        Assert.Contains("IIS port 8443 has no SSL certificate", current.explainConfigDetails);
        Assert.Contains("application pool 'ProxyWebConsolePool' cannot be started", current.explainConfigDetails);
    }

    private static ConfigurationState Server()
    {
        return new ConfigurationState
        {
            bIsGWSInstalled = true, bIsWCInstalled = true, bIsPIMInstalled = true, bIsWebAppsInstalled = true,
            fqdn = "gw.example.com", gwsServiceAccount = @"EXAMPLE\gateway", pimServiceAccount = @"EXAMPLE\identity",
            webAppsServiceAccount = @"EXAMPLE\terminal", wcServiceAccount = @"IIS AppPool\" + Pool,
            webBindings = new List<IISBindings> { new IISBindings("https", "443", null), new IISBindings("https", "8443", null) },
            gwsInternalProtocol = "SSL|4443", gwsInternalSpecifier = "old-gateway.example.com", gwsSSLPort = "4443",
        };
    }

    [Fact]
    public void ASiteWithANamedPipeBindingIsRead()
    {
        InstallServer("443");
        using (ServerManager iis = new ServerManager())
        {
            iis.Sites[Site].Bindings.Add("*", "net.pipe");
            iis.CommitChanges();
        }

        ConfigurationState current = ConfigurationState.Evaluate(GlobalState.changemanager);

        Assert.Equal(new[] { "443" }, current.webBindings.Select(b => b.port));
    }

    [Fact]
    public void ChangesKeepThisServersRowsInTheFarmDatabase()
    {
        InstallServer("443");
        Guid id = GlobalState.machineGuid;
        ConfigurationState current = Server();
        current.components = new List<PrxComponent>
        {
            new PrxComponent { ComponentType = 0, WorkstationId = Guid.NewGuid(), ServerName = "other.example.com", Version = "10.5" },
            new PrxComponent { ComponentType = 1, WorkstationId = id, ServerName = "old.example.com", RunAs = @"IIS AppPool\" + Pool },
            new PrxComponent { ComponentType = 2, WorkstationId = id, ServerName = "gw.example.com", RunAs = @"EXAMPLE\old" },
            new PrxComponent { ComponentType = 3, WorkstationId = id, ServerName = "gw.example.com", RunAs = @"EXAMPLE\terminal" },
        };

        ConfigurationState proposed = current.Propose();
        Assert.True(proposed.ComputeChanges(current));

        string[] expected =
        {
            "Gateway Server will be added to PrxComponent table",
            "Gateway Server is running on gw.example.com (ID=" + id.ToString().ToUpper() + ")",
            "Update virtual ServerID on gw.example.com (ID=",
            @"Ensure EXAMPLE\gateway has access to 127.0.0.1 RemoteControlGatewayDb",
            "Web Console machine name will be set to 'gw.example.com'",
            @"Authentication Manager service account name will be set to 'EXAMPLE\identity'",
            @"Ensure EXAMPLE\identity has access to 127.0.0.1 RemoteControlGatewayDb",
        };
        Assert.Equal(expected.Length, proposed.changeRequestList.Count);
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.StartsWith(expected[i], proposed.changeRequestList[i].ToString());
        }
    }

    [Fact]
    public void ChangesFollowThePortsCertificateAndAnUnreachableGateway()
    {
        ConfigurationState current = Server();
        current.gwsConnectivityResult = GwsConnectivityResult.Unreachable;
        ConfigurationState proposed = current.Propose();
        proposed.webBindings.RemoveAt(1);
        proposed.webBindings.Add(new IISBindings("https", "9443", null));
        proposed.newCertificateSelection = new PrxCertificateLib.CertificateInfo { Thumbprint = "0AFF", CommonName = "gw.example.com" };

        Assert.True(proposed.ComputeChanges(current));

        Assert.Equal(new[]
        {
            "Remove binding on IIS port 8443",
            @"Registry name [https://+:8443/] will be deleted in 'Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database\Bindings'",
            "HTTP.SYS Reservation for [https://+:8443/] will be removed",
            "Select certificate " + proposed.newCertificateSelection.Description + " on IIS port 443",
            "Add binding on IIS port 9443",
            @"Registry name/value pair [https://+:9443/]=[9443] in 'Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database\Bindings'",
            @"HTTP.SYS Reservation for EXAMPLE\terminal at [https://+:9443/] will be made",
            @"Registry name/value pair [SecureSitePort]=[443,9443] in 'Software\Proxy Networks, Inc.\Proxy v10\Proxy Web'",
            "Select certificate " + proposed.newCertificateSelection.Description + " into Gateway Server",
            "Gateway setting 'GatewaySpecifierInternal' will be set to 'gw.example.com'",
        }, proposed.changeRequestList.Select(c => c.ToString()));
    }
}
