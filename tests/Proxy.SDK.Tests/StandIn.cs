using System;
using ProxySDKv10;
using Proxy.SDK;

namespace Proxy.SDK.Tests
{
    /// <summary>A gateway of the SDK stand-in with the rights a gateway defines, one group and one host.</summary>
    public class StandIn
    {
        public const string HostKey = "w={6F9619FF-8B86-D011-B42D-00C04FC964FF}";
        public const string Certificate = "MIICLjCCAZegAwIBAgIUEt16ihuZlXYGnjOnd5GmPoibRJ4wDQYJKoZIhvcNAQELBQAwGjEYMBYGA1UEAwwPZ2F0ZXdheS5leGFtcGxlMCAXDTI2MTIxMzEyMzYxN1oYDzIxMjYxMTE5MTIzNjE3WjAaMRgwFgYDVQQDDA9nYXRld2F5LmV4YW1wbGUwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBANZu6G5ObL6eu+P+qaLNiTekLHBzceptXwozoZDQM8g6qS7UyXmSfB8HRzHdkWALzbMw+6J+K8eDKk2nFHeeHf8iWh8L19PSapWh5opeKBUasdIU895xnVbEp4lrWbQYfHA5q/NkQzbxow6UPYRDt+Nhe6RAP7fLjv5iw3P+WJHBAgMBAAGjbzBtMB0GA1UdDgQWBBTVdKiPc7CmmJujtGznn/LFx7ca7zAfBgNVHSMEGDAWgBTVdKiPc7CmmJujtGznn/LFx7ca7zAPBgNVHRMBAf8EBTADAQH/MBoGA1UdEQQTMBGCD2dhdGV3YXkuZXhhbXBsZTANBgkqhkiG9w0BAQsFAAOBgQC7zmiRaPOXo9yQTaKhg7iMy9DKavlwnuwB10ch44V5kGOhh2GGFEuJI3G2TPzyPPR9gIIsOoPFFxueqQ+AkUvnfc5E4OD1el9cZ6Vd3YIy3skybpq6OFZejXTjcDGgiJSHOeVkDgpmFl4YNdTEdWuPjnlNHSUOt8NfgK+P2TWriA==";

        public readonly string Name = "gw-" + Guid.NewGuid().ToString("N");
        public readonly ProxyGatewayServer Server;
        public readonly ProxyGWGroupClass Root;
        public readonly ProxyGWHostClass Host;

        public StandIn(bool withGroup = true)
        {
            Server = new ProxyGatewayServer(Name);
            ProxyGWSettingsClass s = Server.Settings;
            Rights(s.gatewaySecurity, s.operationSecurity, s.settingsSecurity);
            s.UserModeProfiles.Add(new ProxyUserModeProfileClass { profileKey = "1", description = "Balanced" });
            s.currentUserModeProfile = s.UserModeProfiles[0];
            if (withGroup)
            {
                Root = Server.AddGroup(null, "All Hosts", "", ProxySDKv10.GroupType.groupTypeSystem);
                Rights(Root.groupSecurity, Root.hostSecurity, Root.sessionSecurity);
            }
            Host = Server.AddHost(HostKey);
            Host.Settings.workstationID = HostKey;
            Host.Settings.stationName = "FRONTDESK";
            Rights(Host.Settings.settingsSecurity, Host.Settings.serviceSecurity, Host.Settings.adminSecurity);
            Security(Host.Settings.settingsSecurity).maxAccess = 0xFFFFF;
        }

        public static ProxySecurityClass Security(object security) => (ProxySecurityClass)security;

        public GatewayManager Connect()
        {
            var gw = new GatewayManager();
            gw.ConnectToGatewayByName("TCP", Name, "admin", "secret", "192.0.2.7", "api-key");
            return gw;
        }

        public HostManager ConnectHost()
        {
            var hm = new HostManager();
            hm.ConnectToHost("TCP", Name, HostKey, "admin", "secret");
            return hm;
        }

        private static void Rights(params IProxySecurity[] securities)
        {
            foreach (ProxySecurityClass security in securities)
            {
                security.Rights.Add(new ProxyAccessRightClass("Read", 1, ProxySDKv10.ProxyAccessRightType.PROXY_ACCESS_SPECIFIC));
                security.Rights.Add(new ProxyAccessRightClass("Change", 2, ProxySDKv10.ProxyAccessRightType.PROXY_ACCESS_SPECIFIC));
                security.Rights.Add(new ProxyAccessRightClass("Full control", 3, ProxySDKv10.ProxyAccessRightType.PROXY_ACCESS_GENERAL));
                security.Rights.Add(new ProxyAccessRightClass("Objects", 0, ProxySDKv10.ProxyAccessRightType.PROXY_ACCESS_DESCRIPTION));
            }
        }
    }
}
