using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Proxy.Common.Enums;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using ProxySDKv10;
using Xunit;

namespace Proxy.SDK.Tests
{
    public class GatewayManagerTests
    {
        private readonly StandIn gateway = new StandIn();

        [Fact]
        public void Connect_ReadsTheRightsAndSendsTheTokenAndClientAddressProof()
        {
            gateway.Server.Settings.gatewayName = "Gateway-1";
            GatewayManager gw = gateway.Connect();

            Assert.Equal(GateWayConnectedState.Connected, gw.ConnectedState);
            Assert.Equal("Gateway-1", gw.GatewayName);
            Assert.Equal("Full control", gw.GatewayRightsList["sectypeGatewayDataServicesGeneral"][3]);
            Assert.Equal("Change", gw.GatewayRightsList["sectypeGroupHostAccess"][2]);
            Assert.Equal("Objects", gw.GatewayRightsList["sectypeGroupSessionAccessDescription"][0]);
            ProxyGWClass client = gateway.Server.Clients.Single();
            Assert.Equal("[<Token>]|secret", client.LastConnect[2]);
            Assert.Equal("admin", client.networkDisplayName);
            using (SHA256 sha = SHA256.Create())
            {
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes("GWPIMAPIKey=api-key"));
                string proof = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes("192.0.2.7").Concat(key).ToArray()));
                Assert.Equal("PROXYClientAddress=192.0.2.7|" + proof, client.networkProtocolInfoStrings[1]);
            }
        }

        [Fact]
        public void Connect_FailsWithoutAGatewayOrWithoutAnyGroup()
        {
            var gw = new GatewayManager();
            ProxyEventArgs failed = null;
            gw.ProxyConnectFailedEvent += (s, e) => failed = e;
            gw.ConnectToGatewayByName("TCP", "nowhere-" + Guid.NewGuid(), "admin", "secret", "192.0.2.7", "k");
            Assert.Equal(GateWayConnectedState.ConnectError, gw.ConnectedState);
            Assert.Equal(ProxyGWClass.E_NO_GATEWAY, failed.Hr);
            Assert.Contains("0x800706ba", gw.GatewayConnectError);

            GatewayManager noGroups = new StandIn(withGroup: false).Connect();
            Assert.Equal(GateWayConnectedState.ConnectError, noGroups.ConnectedState);
        }

        [Fact]
        public void Groups_AreAddedChangedMovedAndDeleted()
        {
            GatewayManager gw = gateway.Connect();
            Guid root = Guid.Parse(gateway.Root.groupID);
            int refreshed = 0;
            gw.RefreshGroupEvent += (s, e) => refreshed++;

            Guid sales = gw.AddGroup("Sales", "floor", root, Proxy.Common.Enums.GroupType.Normal);
            Guid eu = gw.AddGroup("EU", "", root, Proxy.Common.Enums.GroupType.Normal);
            gw.UpdateGroup(sales, "Sales EU", "floor 2", true);
            ProxyGWGroupClass group = gateway.Server.FindGroup(sales.ToString());
            Assert.Equal(new[] { "Sales EU", "floor 2" }, new[] { group.groupName, group.description });
            Assert.Equal(ProxySDKv10.GroupType.groupTypeSticky, group.GroupType);
            gw.UpdateGroup(sales, "Sales EU", "floor 2", false);
            Assert.Equal(ProxySDKv10.GroupType.groupTypeNormal, group.GroupType);

            gw.AddGroupMember(StandIn.HostKey, sales);
            gw.MoveGroupMember(StandIn.HostKey, sales, eu);
            Assert.Empty(group.HostKeys);
            Assert.Equal(StandIn.HostKey, gateway.Server.FindGroup(eu.ToString()).HostKeys.Single());
            gw.MoveGroupToGroup(eu, sales);
            Assert.Same(group, gateway.Server.FindGroup(eu.ToString()).Parent);

            gw.DeleteGroup(sales);
            Assert.Equal(new[] { gateway.Root }, gateway.Server.Groups);
            Assert.True(refreshed >= 3);
            Assert.Throws<ProxySDKException>(() => gw.AddGroup("Lost", "", sales, Proxy.Common.Enums.GroupType.Normal));
        }

        [Fact]
        public void Hosts_TransientHostsAreOnlyUnmanagedInHostedMode()
        {
            GatewayManager gw = gateway.Connect();
            ProxyGWHostClass transient = gateway.Server.AddHost("w={00000000-0000-0000-0000-000000000002}", 2);

            foreach (string key in new[] { StandIn.HostKey, transient.key })
            {
                gw.MoveHostToManaged(key);
                gw.SendWOL(key);
                gw.QueueHostStatusUpdate(key);
                gw.StopHostInstance(key);
            }
            Assert.Equal(1, gateway.Host.isManaged);
            Assert.Equal(0, transient.isManaged);
            Assert.Equal(new[] { "sendWOLSignal " + StandIn.HostKey, "updateHostStatus " + StandIn.HostKey, "stopHostInstance " + StandIn.HostKey, "stopHostInstance " + transient.key },
                gateway.Server.Calls);

            transient.isManaged = 1;
            gw.MoveHostToUnmanaged(transient.key);
            Assert.Equal(1, transient.isManaged);
            gw.MoveHostToUnmanaged(transient.key, true);
            Assert.Equal(0, transient.isManaged);

            gw.DeleteHost(transient.key);
            gw.DeleteHost(StandIn.HostKey);
            Assert.Equal(new[] { transient }, gateway.Server.Hosts);
        }

        [Fact]
        public void LiveSessions_InputControlAndDisconnects()
        {
            GatewayManager gw = gateway.Connect();
            var master = new ProxyGWActiveItemClass(gateway.Server.ActiveMasters, "Master-1");
            new ProxyGWActiveItemClass(gateway.Server.ActiveClients, "Client-1");
            new ProxyGWActiveItemClass(gateway.Server.ActiveHosts, "active-host-1");
            new ProxyGWActiveItemClass(gateway.Server.HostCtrlConnections, "ctrl-1", StandIn.HostKey);

            gw.GiveInputControl("master-1");
            Assert.Equal(1, master.hasInputControl);
            gw.ReleaseInputControl("MASTER-1");
            Assert.Equal(0, master.hasInputControl);

            gw.DisconnectActiveConnection("client-1");
            gw.DisconnectHostService(StandIn.HostKey, "active-host-1");
            gw.DisconnectHostControlConnection(StandIn.HostKey.ToLower());
            Assert.Empty(gateway.Server.ActiveClients);
            Assert.Empty(gateway.Server.ActiveHosts);
            Assert.Empty(gateway.Server.HostCtrlConnections);
        }

        [Fact]
        public void Recordings_StartAdjustStopAndDelete_AndOnlyFailuresAreReported()
        {
            GatewayManager gw = gateway.Connect();
            SessionEventArgs error = null;
            gw.RecordingErrorEvent += (s, e) => error = e;

            string key = gw.StartRecording(5, StandIn.HostKey, "support");
            ProxyGWActiveRecordingClass recording = gateway.Server.Recordings.Single();
            Assert.Equal(300, recording.relativeStopTime);
            gw.AdjustRecording(10, key);
            Assert.Equal(600, recording.relativeStopTime);

            recording.SetStatus(0xa0c1013);
            Assert.Null(error);
            recording.SetStatus(unchecked((int)0x8A0C0100));
            Assert.Equal(StandIn.HostKey, error.SessionError.WorkstationId);
            Assert.Equal("0x8a0c0100", error.SessionError.ErrorCode);
            Assert.Equal(key, error.SessionError.key);

            gw.StopRecording(key);
            Assert.Equal(key, gateway.Server.Sessions.Single().key);
            gw.DeleteRecording(key);
            Assert.Empty(gateway.Server.Sessions);
            Assert.Throws<ProxySDKException>(() => gw.StartRecording(5, "w={unknown}", null));
        }

        [Fact]
        public void SystemInformation_ReportIsMadeListedInTheCallersTimeReadAndDeleted()
        {
            GatewayManager gw = gateway.Connect();
            bool complete = false;
            gw.SysInfoCompleteEvent += (s, e) => complete = true;

            gw.BeginSysInfoGeneration();
            ProxySysInfo report = gw.GetGatewaySysInfoReports(TimeSpan.FromHours(2), "yyyy-MM-dd", "en-US").Single();

            Assert.True(complete);
            DateTime utc = (DateTime)gateway.Server.Reports.Single().dateTime;
            Assert.InRange((report.Generated - utc - (DateTime.UtcNow - DateTime.Now) - TimeSpan.FromHours(2)).TotalSeconds, -1, 1);
            Assert.Contains(Environment.MachineName, gw.GetSysInfoContent(report.FileName));
            gw.DeleteSysInfoReport(report.FileName);
            Assert.Empty(gw.GetGatewaySysInfoReports(TimeSpan.Zero, "yyyy-MM-dd", "en-US"));
        }

        [Fact]
        public void Licences_TheStandInHoldsNoneAndRefusesEveryKey()
        {
            GatewayManager gw = gateway.Connect();

            GatewayLicense license = gw.GetLicenses(true);
            Assert.False(license.IsLicenseValid);
            Assert.Equal(0, license.MaxManagedHostsCount);
            Assert.Empty(license.LicenseKeys);
            Assert.Equal(ProxyLicenseSummaryClass.E_LICENSE_REFUSED, Assert.Throws<ProxySDKException>(() => gw.AddLicense("AAAA-BBBB")).HResult);
            Assert.Throws<ProxySDKException>(() => gw.AddSubscriptionLicense("AAAA-BBBB"));
            Assert.Null(gw.GetSubscriptionUsage("tenant"));
        }

        [Fact]
        public void PollingSchedules_AreAddedReadChangedPolledAndRemoved()
        {
            GatewayManager gw = gateway.Connect();

            gw.AddPollingSchedule(new GatewayPollSchedule { Protocol = "TCP", Address = "10.0.0.0[255.0.0.0]", PollSchedule = new GatewaySchedule { Hours = "2", Minutes = "30" } });
            GatewayPollSchedule poll = gw.GetPollingSchedules("en-US").Single();
            Assert.Equal("Hours: 2; Minutes: 30", poll.PollSchedule.DisplaySchedule);
            poll.Address = "192.168.1.0/24";
            poll.PollSchedule.Hours = "3";
            gw.UpdatePollingSchedule(poll);
            gw.PollNow(poll.Key);

            GatewayPollSchedule read = gw.GetPollingSchedule(poll.Key, "en-US");
            Assert.Equal(new object[] { "192.168.1.0/24", "3", 1, "192.168.1.0/24" }, new object[] { read.Address, read.PollSchedule.Hours, read.Running, read.RunningAddress });
            gw.RemovePollingSchedule(poll.Key);
            Assert.Empty(gw.GetPollingSchedules("en-US"));
        }

        [Fact]
        public void Settings_AreReadInConsoleUnitsPerAllowedSection_AndWrittenBackByGroup()
        {
            ProxyGWSettingsClass s = gateway.Server.Settings;
            StandIn.Security(s.settingsSecurity).maxAccess = (int)(ProxyGatewaySettingsAccess.prxGWSettingsAccessGeneral | ProxyGatewaySettingsAccess.prxGWSettingsAccessAudit);
            s.gatewayName = "Gateway-1";
            s.maxHostStatusAge = 600;
            s.reportUserAuthority = 0;
            s.smtpHost = "mail.example";
            GatewayManager gw = gateway.Connect();

            ProxySetting setting = gw.GetSettings("en-US", "Proxy");
            Assert.Equal(10, setting.MaxHostStatusAge.Value);
            Assert.True(setting.ReportUserAuthority.Value);
            Assert.Null(setting.RecordingFileDirectory);

            setting.GatewayName.Value = "Gateway-2";
            setting.MaxHostStatusAge.Value = 20;
            setting.ReportUserAuthority.Value = false;
            setting.SMTPHost.Value = "other.example";
            gw.SetGatewaysettings(setting, SettingGroup.GatewaySettings);

            Assert.Equal(new object[] { "Gateway-2", 1200, 1, "mail.example" }, new object[] { s.gatewayName, s.maxHostStatusAge, s.reportUserAuthority, s.smtpHost });
            setting.SMTPUserPassword.Value = "new-secret";
            gw.SetGatewaysettings(setting, SettingGroup.SMTPSettings);
            Assert.Equal("other.example", s.smtpHost);
            // The gateway never reads the password back; only its stand-in's own getter shows it.
            Assert.Equal("new-secret", typeof(ProxyGWSettingsClass).GetProperty("smtpPassword").GetValue(s));
        }

        [Fact]
        public void Certificate_SummaryRowsAndHealth()
        {
            ProxyGWSettingsClass s = gateway.Server.Settings;
            StandIn.Security(s.settingsSecurity).maxAccess = (int)(ProxyGatewaySettingsAccess.prxGWSettingsAccessListeners | ProxyGatewaySettingsAccess.prxGWSettingsAccessOverride);
            s.Protocols.Add(new ProxyProtocolDescriptorClass("SSL", 443));
            GatewayManager gw = gateway.Connect();
            Assert.Equal(0, gw.CheckGatewayCertificateHealth());

            StandIn.Security(s.settingsSecurity).maxAccess |= (int)ProxyAccessRightMask.acgwsettingDDViewCertificate;
            Assert.Equal(unchecked((int)0x8A0C01DD), gw.CheckGatewayCertificateHealth());

            byte[] der = Convert.FromBase64String(StandIn.Certificate);
            s.gatewayCertificate = new ProxyEncodedCertClass { data = der };
            Assert.Equal(0, gw.CheckGatewayCertificateHealth());
            ProxySetting setting = gw.GetSettings("en-US", "Proxy");
            Assert.True(setting.HasCertificate);
            var rows = setting.CertificateData.Items.ToDictionary(i => i.SettingDescription, i => i.SettingValue);
            Assert.Equal("gateway.example", rows["Common Name"]);
            Assert.Equal(new X509Certificate2(der).Thumbprint, rows["Thumbprint"]);
            Assert.Contains("gateway.example", rows["Subject Alternative Name(s)"]);
            Assert.False(rows.ContainsKey("Certificate Error"));
        }

        [Fact]
        public void ErrorText_ComesFromTheHResultOnOneLine()
        {
            string text = new GatewayManager().GetProxyErrorInfo(unchecked((int)0x80070005));
            Assert.NotEqual("Unknown error", text);
            Assert.DoesNotContain("\r\n", text);
            Assert.Equal(text, new HostManager().GetProxyErrorInfo(unchecked((int)0x80070005)));
        }
    }
}
