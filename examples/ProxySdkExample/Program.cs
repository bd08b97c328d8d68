// The web console's part for the gateway and host SDK helpers (033): it sets up a gateway of the
// SDK stand-in (stubs/ProxySDKv10) with a group, a host and the rights a gateway defines, then
// drives GatewayManager and HostManager through each of their jobs and prints what comes back.
using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Proxy.Log;
using Proxy.SDK;
using ProxySDKv10;
using GatewayConfigControlMode = ProxySDKv10.GatewayConfigControlMode;
using ProxyAccessRightType = ProxySDKv10.ProxyAccessRightType;

static class Program
{
    // The stand-in gateway's certificate (self-signed, CN=gateway.example).
    const string Certificate = "MIICLjCCAZegAwIBAgIUEt16ihuZlXYGnjOnd5GmPoibRJ4wDQYJKoZIhvcNAQELBQAwGjEYMBYGA1UEAwwPZ2F0ZXdheS5leGFtcGxlMCAXDTI2MTIxMzEyMzYxN1oYDzIxMjYxMTE5MTIzNjE3WjAaMRgwFgYDVQQDDA9nYXRld2F5LmV4YW1wbGUwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBANZu6G5ObL6eu+P+qaLNiTekLHBzceptXwozoZDQM8g6qS7UyXmSfB8HRzHdkWALzbMw+6J+K8eDKk2nFHeeHf8iWh8L19PSapWh5opeKBUasdIU895xnVbEp4lrWbQYfHA5q/NkQzbxow6UPYRDt+Nhe6RAP7fLjv5iw3P+WJHBAgMBAAGjbzBtMB0GA1UdDgQWBBTVdKiPc7CmmJujtGznn/LFx7ca7zAfBgNVHSMEGDAWgBTVdKiPc7CmmJujtGznn/LFx7ca7zAPBgNVHRMBAf8EBTADAQH/MBoGA1UdEQQTMBGCD2dhdGV3YXkuZXhhbXBsZTANBgkqhkiG9w0BAQsFAAOBgQC7zmiRaPOXo9yQTaKhg7iMy9DKavlwnuwB10ch44V5kGOhh2GGFEuJI3G2TPzyPPR9gIIsOoPFFxueqQ+AkUvnfc5E4OD1el9cZ6Vd3YIy3skybpq6OFZejXTjcDGgiJSHOeVkDgpmFl4YNdTEdWuPjnlNHSUOt8NfgK+P2TWriA==";
    const string Gateway = "localhost";
    const string HostKey = "w={6F9619FF-8B86-D011-B42D-00C04FC964FF}";

    static void Main()
    {
        LogManager.InitializeFileLogger("ProxySdkExample");
        ProxyGatewayServer server = SetUpGateway();

        // Gateway
        var gw = new GatewayManager();
        gw.ProxyConnectFailedEvent += (s, e) => Console.WriteLine("connect failed: " + gw.GatewayConnectError);
        gw.ConnectToGatewayByName("TCP", Gateway, "admin", "secret", "127.0.0.1", "api-key");
        Print("connect", gw.ConnectedState + " to " + gw.GatewayName + ", rights " + string.Join(" ", gw.GatewayRightsList.Keys));
        Print("version", gw.GetGatewayDisplayVersionString() + " (" + gw.GetGatewayInternalVersionString() + ")");

        Guid root = Guid.Parse(server.Groups[0].groupID);
        Guid sales = gw.AddGroup("Sales", "sales floor", root, Proxy.Common.Enums.GroupType.Normal);
        gw.UpdateGroup(sales, "Sales EU", "sales floor", true);
        gw.AddGroupMember(HostKey, sales);
        Print("groups", string.Join(", ", server.Groups.Select(g => g.groupName + (g.HostKeys.Count > 0 ? " [" + string.Join(" ", g.HostKeys) + "]" : ""))));
        gw.RemoveGroupMember(HostKey, sales);
        gw.DeleteGroup(sales);
        Print("groups", string.Join(", ", server.Groups.Select(g => g.groupName)));

        gw.MoveHostToManaged(HostKey);
        gw.SendWOL(HostKey);
        gw.QueueHostStatusUpdate(HostKey);
        Print("hosts", "managed " + server.Hosts[0].isManaged + "; sent " + string.Join(", ", server.Calls));

        new ProxyGWActiveItemClass(server.ActiveMasters, "master-1");
        new ProxyGWActiveItemClass(server.ActiveClients, "client-1");
        gw.GiveInputControl("master-1");
        Print("live sessions", "master-1 has input control: " + ((IProxyGWActiveMaster)server.ActiveMasters[0]).hasInputControl);
        gw.ReleaseInputControl("master-1");
        gw.DisconnectActiveConnection("client-1");
        Print("live sessions", "clients left: " + server.ActiveClients.Count);

        string recording = gw.StartRecording(5, HostKey, "support");
        gw.AdjustRecording(10, recording);
        Print("recordings", recording + " stops after " + server.Recordings[0].relativeStopTime + " s");
        gw.StopRecording(recording);
        Print("recordings", "recorded sessions: " + server.Sessions.Count);
        gw.DeleteRecording(recording);

        gw.SysInfoCompleteEvent += (s, e) => Console.WriteLine("  (system information report complete)");
        gw.BeginSysInfoGeneration();
        ProxySysInfo report = gw.GetGatewaySysInfoReports(TimeSpan.Zero, "yyyy-MM-dd HH:mm", "en-US").Single();
        Print("system information", report.FileName + ": " + gw.GetSysInfoContent(report.FileName).Split('\n')[1].Trim());
        gw.DeleteSysInfoReport(report.FileName);

        GatewayLicense license = gw.GetLicenses(true);
        Print("licences", "valid " + license.IsLicenseValid + ", managed hosts " + license.MaxManagedHostsCount + ", keys " + license.LicenseKeys.Count);
        Try("licences", () => gw.AddLicense("AAAA-BBBB-CCCC"));
        Print("subscriptions", gw.GetSubscriptionUsage("tenant") == null ? "none" : "some");

        gw.AddPollingSchedule(new GatewayPollSchedule { Protocol = "TCP", Address = "10.0.0.0[255.0.0.0]", PollSchedule = new GatewaySchedule { Hours = "2", Minutes = "30" } });
        GatewayPollSchedule poll = gw.GetPollingSchedules("en-US").Single();
        gw.PollNow(poll.Key);
        Print("polling", poll.Address + " at " + poll.PollSchedule.DisplaySchedule + ", running " + gw.GetPollingSchedule(poll.Key, "en-US").Running);
        gw.RemovePollingSchedule(poll.Key);

        ProxySetting setting = gw.GetSettings("en-US", "Proxy");
        setting.GatewayName.Value = "Gateway-2";
        setting.MaxHostStatusAge.Value = 20;
        gw.SetGatewaysettings(setting, SettingGroup.GatewaySettings);
        Print("settings", "name " + gw.GetSettings("en-US", "Proxy").GatewayName.Value + ", host status age " + server.Settings.maxHostStatusAge + " s");

        Print("certificate", string.Join("; ", setting.CertificateData.Items.Take(3).Select(i => i.SettingDescription + " = " + i.SettingValue)) + "; health 0x" + gw.CheckGatewayCertificateHealth().ToString("X"));
        Print("error text", gw.GetProxyErrorInfo(unchecked((int)0x80070005)));

        // Host, through the gateway
        var hm = new HostManager();
        hm.ProxyGwyTestConnectiondEvent += (s, e) => Console.WriteLine("  (gateway test of " + e.GatewaySpecifier + ": 0x" + e.Hr.ToString("X") + " " + e.ErrorDescription + ")");
        hm.ConnectToHost("TCP", Gateway, HostKey, "admin", "secret");
        Print("host connect", hm.ConnectedState + ", rights " + string.Join(" ", hm.HostRightsList.Keys));

        HostSetting hostSetting = hm.GetHostSettings("en-US", "Proxy", HostKey, false, "yyyy-MM-dd HH:mm", "HH:mm");
        hostSetting.StationName.Value = "FRONTDESK-2";
        hm.SetHostSettings(hostSetting, "en-US", false, HostSettingGroup.APPEARANCE);
        Print("host settings", "station name " + hm.GetHostSettings("en-US", "Proxy", HostKey, false, "yyyy-MM-dd HH:mm", "HH:mm").StationName.Value);

        GatewayConfig config = hm.GetGatewayConfigs("en-US", "yyyy-MM-dd HH:mm", "HH:mm").Single();
        Print("gateway configs", config.GatewayProtocol + " " + config.GatewayStationSpecifier + ", certificate " + config.ProxyCertError.CertificateData.Items[0].SettingValue);
        hm.TestGatewayConnection("TCP", Gateway);
        hm.TestGatewayConnection("TCP", "nowhere");
        Try("host licence", () => hm.AddHostLicense("AAAA-BBBB-CCCC"));

        hm.BeginSysInfoGeneration();
        Print("host system information", string.Join(", ", hm.GetHostSysInfoReports("yyyy-MM-dd", "en-US").Select(r => r.FileName)));
        hm.DisConnectFromHost();
        Print("host connect", hm.ConnectedState.ToString());
    }

    static ProxyGatewayServer SetUpGateway()
    {
        var server = new ProxyGatewayServer(Gateway);
        ProxyGWSettingsClass settings = server.Settings;
        settings.gatewayName = "Gateway-1";
        settings.maxHostStatusAge = 600;
        settings.gatewayCertificate = new ProxyEncodedCertClass { data = Convert.FromBase64String(Certificate) };
        settings.Protocols.Add(new ProxyProtocolDescriptorClass("SSL", 443) { isEnabled = 1 });
        settings.UserModeProfiles.Add(new ProxyUserModeProfileClass { profileKey = "1", description = "Balanced", imageType = UserModeImageType.imagetypeJPEG });
        settings.currentUserModeProfile = settings.UserModeProfiles[0];
        Rights(settings.gatewaySecurity, settings.operationSecurity, settings.settingsSecurity);
        ((ProxySecurityClass)settings.settingsSecurity).maxAccess = -1;

        ProxyGWGroupClass root = server.AddGroup(null, "All Hosts", "", ProxySDKv10.GroupType.groupTypeSystem);
        Rights(root.groupSecurity, root.hostSecurity, root.sessionSecurity);

        ProxyGWHostClass host = server.AddHost(HostKey);
        ProxyHostSettingsClass hostSettings = host.Settings;
        hostSettings.stationName = "FRONTDESK";
        hostSettings.workstationID = HostKey;
        hostSettings.addGatewayConfig("SSL", Gateway, GatewayConfigControlMode.controlmodeAuto, 0, 0).gatewayCertError =
            new ProxyCertErrorClass { error = unchecked((int)0x800B0109), cert = settings.gatewayCertificate };
        Rights(hostSettings.settingsSecurity, hostSettings.serviceSecurity, hostSettings.adminSecurity);
        ((ProxySecurityClass)hostSettings.settingsSecurity).maxAccess = 0xFFFFF;
        return server;
    }

    /// <summary>The rights the gateway defines for a security object: two specific, one general.</summary>
    static void Rights(params IProxySecurity[] securities)
    {
        foreach (ProxySecurityClass security in securities)
        {
            security.Rights.Add(new ProxyAccessRightClass("Read", 1, ProxyAccessRightType.PROXY_ACCESS_SPECIFIC));
            security.Rights.Add(new ProxyAccessRightClass("Change", 2, ProxyAccessRightType.PROXY_ACCESS_SPECIFIC));
            security.Rights.Add(new ProxyAccessRightClass("Full control", 3, ProxyAccessRightType.PROXY_ACCESS_GENERAL));
        }
    }

    static void Print(string job, string result)
    {
        Console.WriteLine(job + ": " + result);
    }

    static void Try(string job, Action action)
    {
        try
        {
            action();
            Print(job, "done");
        }
        catch (Exception e)
        {
            Print(job, "refused: " + e.Message + " " + ((Proxy.PrxException.ProxySDKException)e).ErrorInfo);
        }
    }
}
