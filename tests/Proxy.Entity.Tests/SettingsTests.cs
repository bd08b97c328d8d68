using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace Proxy.Entity.Tests
{
    public class SettingsTests
    {
        private static ProxySetting Gateway()
        {
            var rules = new HostGroupingRuleCollection
            {
                new HostGroupingRule { Content = "HR|x", GroupName = "Staff", RuleType = HostGroupingRuleType.DomainTag, DataState = DataState.None },
                new HostGroupingRule { Content = "10.0.0.0(8)", GroupName = "Lab", RuleType = HostGroupingRuleType.Subnet, DataState = DataState.Deleted },
            };
            return new ProxySetting("en-US", "Brand")
            {
                GatewayVersion = new StringSettingItem("gatewayVersion", SettingGroup.computedSettings, "10.1"),
                ViewWebConsoleSettingPermission = true,
                EditWebConsoleSettingPermission = false,
                WebConsoleDefaultTableSize = new IntSettingItem("webConsoleDefaultTableSize", SettingGroup.webConsole, 25),
                WebConsoleDisplayCustomStyle = new BoolSettingItem("webConsoleDisplayCustomStyle", SettingGroup.webConsole, true, "en-US"),
                WebConsoleHideInactiveTab = new BoolSettingItem("webConsoleHideInactiveTab", SettingGroup.webConsole, false, "en-US"),
                WebConsoleGatewayMessage = new StringSettingItem("webConsoleGatewayMessage", SettingGroup.webConsole, "Hello"),
                WebConsoleShowQuickConnect = new BoolSettingItem("webConsoleShowQuickConnect", SettingGroup.webConsole, true, "en-US"),
                ViewGroupingPermission = true,
                EditGroupingPermission = true,
                HostGroupingRules = new HostGroupingRuleItem { Value = rules, GlobalHostGroupingPolicy = (int)HostGroupingPolicy.hostgrouppolicyRuleGroupsOnly },
                ViewHodSettingPermission = true,
                EditHodSettingPermission = true,
                HodJsonDeliveryMode = new HODFileDeliveryModeSettingItem { Value = (int)HODFileDeliveryMode.Inline },
                HodContextMode = new HodContextModeSettingItem { Value = (int)HodContextMode.OnDemand },
                HodStationName = new StringSettingItem("hodStationName", SettingGroup.hod, "HOD-%U"),
                HodPermissionToConnect = new HostPermissionSettingItem { Value = (int)HostPermission.PermitRequest, BrowserLocale = "en-US" },
                HodPermissionToConnectTimeout = new IntSettingItem("hodPermissionToConnectTimeout", SettingGroup.hod, 120),
                HodLockWorkstationOnDefault = new BoolSettingItem("hodLockWorkstationOnDefault", SettingGroup.hod, true, "en-US"),
                HodExtensionTag = new HodExtensionTagSettingItem { Value = "Dept=IT" },
                HodHostServicesEnabled = new HostServicesEnabledSettingItem { Value = (int)(HostServicesEnabled.servicesEnabledChat | HostServicesEnabled.servicesEnabledFileTransfer) },
                HodCurrentUserModeProfile = new ProfileSettingItem { Value = ProfileSettingItem.Parse("{\"profileKey\":\"2\",\"description\":\"Balanced\"}") },
                HodAdditionalGateways = new StringSettingItem("hodAdditionalGateways", SettingGroup.hod, "[{\"protocol\":\"TCP\",\"stationspecifier\":\"gw1\"},{\"protocol\":\"SSL\",\"stationspecifier\":\"gw2\"}]"),
                ViewNetworkPermission = true,
                EditNetworkPermission = true,
                LocalNetworkAddresses = new StringSettingItem("localNetworkAddresses", SettingGroup.advanced, "10.0.0.0/8, 192.168.0.0/16"),
                LocalNetworkAddressExceptions = new StringSettingItem("localNetworkAddressExceptions", SettingGroup.advanced, ""),
                TrustedDeviceList = new StringSettingItem("trustedDeviceList", SettingGroup.advanced, "10.0.0.1"),
                ViewAccessInternalPermission = true,
                GatewaySpecifierInternal = new StringSettingItem("gatewaySpecifierInternal", SettingGroup.reverse, "gw.local:2303"),
                GatewayProtocolInternal = new StringSettingItem("gatewayProtocolInternal", SettingGroup.reverse, "TCP"),
            };
        }

        [Fact]
        public void GatewayDisplaySettings_ShowThePermittedGroupsWithTheirEditRights()
        {
            var groups = Gateway().DisplaySettings;

            Assert.Equal(new[] { SettingGroup.WebConsole, SettingGroup.Grouping, SettingGroup.HostOnDemand, SettingGroup.Information }, groups.Keys.ToArray());
            Assert.All(groups[SettingGroup.WebConsole], r => Assert.False(r.EditPermission));
            Assert.Contains(groups[SettingGroup.WebConsole], r => r.SettingValue == "Hello");
            Assert.All(groups[SettingGroup.HostOnDemand], r => Assert.True(r.EditPermission));
            string[] hod = groups[SettingGroup.HostOnDemand].Select(r => r.SettingValue).ToArray();
            Assert.Equal(new[] { "Inline", "On demand", "HOD-%U", "Permission requested", "2 minutes", "Yes", "Dept=IT", "File Transfer, Chat", "Balanced", "gw1 on TCP, gw2 on SSL" }, hod);
            Assert.Equal(new[] { "Use grouping to assign permissions on hosts", "HR, Staff" }, groups[SettingGroup.Grouping].Select(r => r.SettingValue));
            Assert.Equal("10.1", groups[SettingGroup.Information].Single().SettingValue);
            Assert.Null(groups[SettingGroup.Information].Single().EditPermission);
        }

        [Fact]
        public void GatewayNetworkSettings_ListAddressesAndAccess()
        {
            ProxySetting setting = Gateway();
            var groups = setting.DisplayNetworkSettings;

            Assert.Equal(new[] { SettingGroup.Network, SettingGroup.InternalAccess }, groups.Keys.ToArray());
            Assert.Equal("Gateway specifier on the internal network", groups[SettingGroup.InternalAccess][0].Description);
            Assert.Equal(new[] { "10.0.0.0/8", "192.168.0.0/16" }, setting.LocalNetworkAddrressList.Values);
            Assert.Empty(setting.LocalNetworkAddrressExceptionsList);
        }

        [Fact]
        public void GatewayCertificateDescription_NeedsPermissionAndNameAndExpiry()
        {
            ProxySetting setting = Gateway();
            setting.HasCertificate = true;
            setting.CertificateData = new GatewayStats
            {
                Items = new GatewayStatsItemCollection
                {
                    new GatewayStatsItem { SettingDescription = "Common Name", SettingValue = "gw.example.com" },
                    new GatewayStatsItem { SettingDescription = "Valid to", SettingValue = "2030-01-01" },
                }
            };
            Assert.Equal("< unknown >", setting.GetCertificateDescription);
            setting.ViewEncryptionPermission = true;
            Assert.Equal("Certificate common name: gw.example.com (expires 2030-01-01)", setting.GetCertificateDescription);
            setting.CertificateData.Items.RemoveAt(1);
            Assert.Equal("< no certificate selected >", setting.GetCertificateDescription);
        }

        [Fact]
        public void GatewayGeneralSettings_ShowTheDatabaseFromTheRegistry()
        {
            ProtectionAndDatabaseTests.WriteDatabaseKey();
            ProxySetting setting = Gateway();
            setting.ViewGeneralPermission = true;
            setting.EditGeneralPermission = true;
            setting.GatewayName = new StringSettingItem("gatewayName", SettingGroup.general, "GW");
            setting.HostManagement = new HostManagementSettingItem { Value = (int)HostManagement.ManageBoth };
            setting.DefaultManagedGroupName = new StringSettingItem("defaultManagedGroupName", SettingGroup.general, "All");
            setting.ReportUserAuthority = new BoolSettingItem("reportUserAuthority", SettingGroup.general, true, "en-US");
            setting.CleanEmptyADGroups = new BoolSettingItem("cleanEmptyADGroups", SettingGroup.general, false, "en-US");
            setting.GatewaySchedule = new GatewaySchedule { Hours = "2", Minutes = "30" };
            foreach (string name in new[] { "MaxHostStatusAge", "MaxHostAge", "MaxHodAge", "AutoLogoutWarningSeconds", "AutoLogoutAdditionalSeconds", "AutoLogoutReconnectSeconds", "AutoInputTimeoutSeconds" })
            {
                typeof(ProxySetting).GetProperty(name).SetValue(setting, new IntSettingItem(name, SettingGroup.general, 5));
            }

            var groups = setting.DisplaySettings;

            Assert.Equal("Yes", groups[SettingGroup.General][2].SettingValue);
            Assert.Equal("Hours: 2; Minutes: 30", groups[SettingGroup.Scheduele].Single().SettingValue);
            Assert.Equal(new[] { "10.1", "tcp:127.0.0.1,1", "ProxyTest", "SQL Account Authentication as account = svc", null },
                groups[SettingGroup.Information].Select(r => r.SettingValue));
        }

        [Fact]
        public void HostDisplaySettings_FollowPermissionsAndLicence()
        {
            var permission = new ProxyHostPermission { HostsettingsRead = true, HostsettingsWrite = true, SupportNoAppearance = true, SupportNoBeep = true,
                SupportNoAccess = true, SupportNoPermissionToConnect = true, SupportNoPeerToPeer = true, SupportHostServicesEnabled = true };
            var host = new HostSetting("en-US", permission, "yyyy-MM-dd", "HH:mm")
            {
                Transience = 2,
                StationName = new HostStringSettingItem("stationName", HostSettingGroup.HostSettingGroupLocalMode, "PC1"),
                StationNameEvaluated = new HostStringSettingItem("stationNameEvaluated", HostSettingGroup.HostSettingGroupLocalMode, ""),
                HostConnectionPermission = new PermissionSettingItem { Value = HostPermission.PermitNone },
                HostServicesEnabled = new HostServicesEnabledItem { Value = ProxySDKv10.HostServicesEnabledEnum.servicesEnabledChat | ProxySDKv10.HostServicesEnabledEnum.servicesEnabledFileTransfer, BrowserLocale = "en-US" },
                CurrentUserModeProfile = new HostProfileSettingItem { Value = new HostUserModeProfile { ProfileId = "1", Description = "Fast" } },
                HostVersion = new HostStringSettingItem("hostVersion", HostSettingGroup.HostSettingGroupHostStatus, "10.1"),
                HostLicenses = new HostLicenseItem { Value = new HostLicense { IsLicenseValid = true, IsTrialLicense = true, TrialInfo = "30 days left" } },
            };

            var groups = host.DisplaySettings;
            Assert.True(groups[HostSettingGroup.General].Single().EditPermission);
            Assert.Equal("PC1", groups[HostSettingGroup.General].Single().SettingValue);
            Assert.False(groups.ContainsKey(HostSettingGroup.Status));
            Assert.Equal(new[] { "No", "Yes", "No", "No", "No", "Yes", "No", "No" }, groups[HostSettingGroup.Access].Select(r => r.SettingValue));
            Assert.Equal("Fast", groups[HostSettingGroup.Screens].Single().SettingValue);
            Assert.Equal(new[] { "Host on Demand version", "License Info" }, groups[HostSettingGroup.Information].Select(r => r.Description));

            host.HostLicenses.Value.IsLicenseValid = false;
            Assert.True(host.DisplaySettings.ContainsKey(HostSettingGroup.General));
            host.ClearDisplay();
            Assert.False(host.DisplaySettings.ContainsKey(HostSettingGroup.General));
        }

        [Fact]
        public void HostDisconnectAction_ShowsLogout()
        {
            var host = new HostSetting("en-US", new ProxyHostPermission(), "yyyy-MM-dd", "HH:mm")
            {
                LockWorkstationOnDisconnect = new HostBoolSettingItem("lockWorkstationOnDisconnect", HostSettingGroup.HostSettingGroupSecurity, false, "en-US"),
                RebootComputerOnDisconnect = new HostBoolSettingItem("reboot", HostSettingGroup.HostSettingGroupSecurity, false, "en-US"),
                LogoutOnDisconnect = new HostBoolSettingItem("logoutOnDisconnect", HostSettingGroup.HostSettingGroupSecurity, true, "en-US"),
            };

            Assert.Equal("Log out on disconnect", host.ActionOnDisconnectDisplay);
            host.LogoutOnDisconnect.Value = false;
            Assert.Equal("Do nothing on disconnect", host.ActionOnDisconnectDisplay);
        }
    }
}
