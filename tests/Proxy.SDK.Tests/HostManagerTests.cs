using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using ProxySDKv10;
using Xunit;

namespace Proxy.SDK.Tests
{
    public class HostManagerTests
    {
        private const string Format = "yyyy-MM-dd HH:mm";
        private readonly StandIn gateway = new StandIn();

        private HostSetting Read(HostManager hm) => hm.GetHostSettings("en-US", "Proxy", StandIn.HostKey, false, Format, "HH:mm");

        [Fact]
        public void Connect_ThroughTheGateway_ReadsTheHostRightsWithAPromptForTheHostAccount()
        {
            HostManager hm = gateway.ConnectHost();

            Assert.Equal(HostConnectedState.Connected, hm.ConnectedState);
            Assert.Equal("Change", hm.HostRightsList["sectypeHostService"][2]);
            Assert.Equal("Full control", hm.HostRightsList["sectypeHostAdminGeneral"][3]);
            Assert.Equal(StandIn.HostKey, hm.HostKey);
            Assert.Equal("[<Token>]|secret\n[<DisplayPrimaryPrompt>]|", ((ProxyHAClass)hm.ProxyHA).LastCredentials);
            Assert.Contains("enableChangeNotifications hostnotifyReports", ((ProxyHAClass)hm.ProxyHA).Calls);

            hm.DisConnectFromHost();
            Assert.Equal(HostConnectedState.NotConnected, hm.ConnectedState);
        }

        [Fact]
        public void Connect_ToAnUnknownHostFailsWithItsErrorText()
        {
            var hm = new HostManager();
            ProxyEventArgs failed = null;
            hm.ProxyConnectFailedEvent += (s, e) => failed = e;
            hm.ConnectToHost("TCP", gateway.Name, "w={00000000-0000-0000-0000-000000000009}", "admin", "secret");

            Assert.Equal(HostConnectedState.ConnectError, hm.ConnectedState);
            Assert.Equal(ProxyHAClass.E_NO_HOST, hm.HostConnectErrorCode);
            Assert.Equal(failed.Msg, hm.HostConnectError);
            Assert.EndsWith("Error code: 0x80070490", hm.HostConnectError);
        }

        [Fact]
        public void Settings_AreReadAndOnlyTheGroupsEditableSettingsWrittenBack()
        {
            gateway.Host.Settings.beepEvery = 30;
            gateway.Host.Settings.isSettingLocked[LockedSettings.lockBeepEvery] = 1;
            HostManager hm = gateway.ConnectHost();

            HostSetting setting = Read(hm);
            Assert.Equal("FRONTDESK", setting.StationName.Value);
            Assert.Equal(30, setting.BeepInterval.Value);
            Assert.False(setting.HostPermission.BeepEveryEditable);

            setting.StationName.Value = "FRONTDESK-2";
            setting.BeepInterval.Value = 60;
            setting.GrantTime.Value = 45;
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.APPEARANCE);

            Assert.Equal("FRONTDESK-2", gateway.Host.Settings.stationName);
            Assert.Equal(30, gateway.Host.Settings.beepEvery);
            Assert.Equal(0, gateway.Host.Settings.grantTime);
        }

        [Fact]
        public void Settings_AccessTimesAreWrittenBackOnlyWithTheConnectionGroup()
        {
            gateway.Host.Settings.access = ProxySDKv10.HostAccess.accessTime;
            gateway.Host.Settings.accessTimes = new byte[] { 1, 2, 3 };
            HostManager hm = gateway.ConnectHost();
            HostSetting setting = Read(hm);

            setting.AccessTimesBytes = new byte[] { 4, 5, 6 };
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.APPEARANCE);
            Assert.Equal(new byte[] { 1, 2, 3 }, gateway.Host.Settings.accessTimes);
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.CONNECTION);
            Assert.Equal(new byte[] { 4, 5, 6 }, gateway.Host.Settings.accessTimes);
        }

        [Fact]
        public void Settings_InTemplateModeCarryTheTemplateModesPermissions()
        {
            StandIn.Security(gateway.Host.TerminalServicesSettings.settingsSecurity).maxAccess = 0xFFFFF;
            HostManager hm = gateway.ConnectHost();
            Assert.True(Read(hm).HostPermission.ProtocolsEditable);

            HostSetting template = hm.GetHostSettings("en-US", "Proxy", StandIn.HostKey, true, Format, "HH:mm");
            Assert.False(template.HostPermission.ProtocolsEditable);
        }

        [Fact]
        public void Settings_GrantTimeOnlyWithPermissionGranted()
        {
            HostManager hm = gateway.ConnectHost();
            HostSetting setting = Read(hm);

            setting.HostConnectionPermission.Value = Proxy.Common.Enums.HostPermission.permitRequest;
            setting.GrantTime.Value = 45;
            setting.RequestTime.Value = 90;
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.CONNECTION);
            Assert.Equal(new[] { 0, 90 }, new[] { gateway.Host.Settings.grantTime, gateway.Host.Settings.requestTime });

            setting.HostConnectionPermission.Value = Proxy.Common.Enums.HostPermission.permitGrant;
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.CONNECTION);
            Assert.Equal(ProxySDKv10.HostPermission.permitGrant, gateway.Host.Settings.permission);
            Assert.Equal(45, gateway.Host.Settings.grantTime);
        }

        [Fact]
        public void GatewayConfigs_AreListedWithTheirCertificateErrorAndAddedEditedDeleted()
        {
            ProxyHostSettingsClass hs = gateway.Host.Settings;
            IProxyGatewayConfig ssl = hs.addGatewayConfig("SSL", gateway.Name, ProxySDKv10.GatewayConfigControlMode.controlmodeAuto, 0, 0);
            var cert = new ProxyEncodedCertClass { data = Convert.FromBase64String(StandIn.Certificate), name = "gateway.example" };
            ssl.gatewayCertError = new ProxyCertErrorClass { cert = cert, error = unchecked((int)0x800B0109) };
            HostManager hm = gateway.ConnectHost();

            GatewayConfig config = hm.GetGatewayConfigs("en-US", Format, "HH:mm").Single();
            var rows = config.ProxyCertError.CertificateData.Items.ToDictionary(i => i.SettingDescription, i => i.SettingValue);
            Assert.Equal("gateway.example", rows["Common Name"]);
            Assert.Equal("0x800B0109", rows["Certificate Error"]);

            HostSetting setting = Read(hm);
            var configs = (List<GatewayConfig>)setting.GatewayConfigs.Value;
            configs[0].DataState = DataState.eDelete;
            configs.Add(new GatewayConfig { DataState = DataState.eNew, GatewayProtocol = "TCP", GatewayStationSpecifier = "gw2" });
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.GATEWAYS);
            Assert.Equal("gw2", hs.GatewayConfigs.Single().gatewayStationSpecifier);

            GatewayConfig added = hm.GetGatewayConfigs("en-US", Format, "HH:mm").Single();
            added.DataState = DataState.eEdited;
            added.GatewayStationSpecifier = "gw3";
            setting.GatewayConfigs.Value = new GatewayConfigCollection { added };
            hm.SetHostSettings(setting, "en-US", false, HostSettingGroup.GATEWAYS);
            Assert.Equal("gw3", hs.GatewayConfigs.Single().gatewayStationSpecifier);
        }

        [Fact]
        public void GatewayTest_ReportsSuccessAndFailure()
        {
            HostManager hm = gateway.ConnectHost();
            var reports = new List<ProxyTestConnectionEventArgs>();
            hm.ProxyGwyTestConnectiondEvent += (s, e) => reports.Add(e);

            hm.TestGatewayConnection("TCP", gateway.Name);
            hm.TestGatewayConnection("TCP", "nowhere");

            Assert.Equal(new[] { 0, ProxyGWClass.E_NO_GATEWAY }, reports.Select(r => r.Hr));
            Assert.Equal("", reports[0].ErrorDescription);
            Assert.EndsWith("Error code: 0x800706ba", reports[1].ErrorDescription);
        }

        [Fact]
        public void HostLicence_IsRefusedByTheStandIn()
        {
            HostManager hm = gateway.ConnectHost();
            Assert.Equal(ProxyLicenseSummaryClass.E_LICENSE_REFUSED, Assert.Throws<ProxySDKException>(() => hm.AddHostLicense("AAAA-BBBB")).HResult);
            Assert.False(Read(hm).HostLicenses.Value.IsLicenseValid);
        }

        [Fact]
        public void SystemInformation_ReportIsMadeListedReadAndDeleted()
        {
            HostManager hm = gateway.ConnectHost();
            bool complete = false;
            hm.SysInfoCompleteEvent += (s, e) => complete = true;

            hm.BeginSysInfoGeneration();
            ProxySysInfo report = hm.GetHostSysInfoReports(Format, "en-US").Single();
            Assert.True(complete);
            Assert.Contains(StandIn.HostKey, hm.GetSysInfoContent(report.FileName));
            hm.DeleteSysInfoReport(report.FileName);
            Assert.Empty(hm.GetHostSysInfoReports(Format, "en-US"));
        }

        [Fact]
        public void TerminatedConnections_AskForOneReloadUntilTheHostIsConnectedAgain()
        {
            HostManager hm = gateway.ConnectHost();
            Assert.False(hm.CheckReloadHostSettings());

            hm.DisconnectAllMasterConnections();
            Assert.Contains("terminateConnection", ((ProxyHAClass)hm.ProxyHA).Calls);
            Assert.True(hm.CheckReloadHostSettings());
            Assert.False(hm.CheckReloadHostSettings());
        }
    }
}
