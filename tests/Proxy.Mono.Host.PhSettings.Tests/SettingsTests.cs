using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.PhSettings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Proxy.Mono.Host.PhSettings.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly Settings settings;

        public SettingsTests()
        {
            Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler = new Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK.PrxPlatformInfoNETSDK();
            Settings.ResetInstance();
            settings = Settings.Instance;
            settings.InitializePlatform(HostServerPlatform.Linux);
            settings.InitializeMode(HostServerMode.Normal);
        }

        public void Dispose()
        {
            settings.Dispose();
            Settings.ResetInstance();
        }

        [Fact]
        public void Save_and_load_round_trip_the_settings()
        {
            settings.AddGatewayConfig("Root", "WebSocket", 443, "gw.example", 1);
            settings.StationName = "%NAME%-host";
            settings.Permission = 2;
            settings.ExtensionTagsAsDictionary = new Dictionary<string, string> { ["site"] = "north" };
            settings.PreferredGatewayConfig = new PreferredGatewayConfig { StationSpecifier = "gw.example", Protocol = "WebSocket", Port = 443 };
            string json = settings.SaveSettings();

            var loaded = new Settings();
            loaded.InitializePlatform(HostServerPlatform.Linux);
            loaded.InitializeMode(HostServerMode.Normal);
            loaded.LoadSettings(json);

            GatewayConfig g = Assert.Single(loaded.GatewayConfigs);
            Assert.Equal(settings.GatewayConfigs[0].Key, g.Key);
            Assert.Equal(("gw.example", "WebSocket", 443), (g.StationSpecifier, g.Protocol, g.Port));
            Assert.Equal("%NAME%-host", loaded.StationName);
            Assert.Equal(2, loaded.Permission);
            Assert.Equal("north", loaded.ExtensionTagsAsDictionary["SITE"]);
            Assert.Equal(443, loaded.PreferredGatewayConfig.Port);
            Assert.False(loaded.ShowBugPanel);
            loaded.Dispose();
        }

        [Fact]
        public void Merge_skips_duplicate_and_malformed_gateways_removes_old_ones_and_merges_tags()
        {
            GatewayConfig kept = settings.AddGatewayConfig("Root", "WebSocket", 443, "GW.example", 1);
            settings.AddGatewayConfig("Root", "TCP", 5000, "old.example", 1);
            GatewayConfig other = settings.AddGatewayConfig("web1", "TCP", 5000, "other.example", 1);
            settings.ExtensionTagsAsDictionary = new Dictionary<string, string> { ["Env"] = "test", ["site"] = "north" };
            settings.StationName = "mine";

            settings.MergeSettings(@"{
                ""gatewayConfigs"": [
                    { ""key"": ""dup"", ""stationSpecifier"": ""gw.EXAMPLE"", ""protocol"": ""websocket"", ""port"": 8443 },
                    { ""key"": ""bad"", ""stationSpecifier"": """", ""protocol"": ""TCP"" },
                    { ""key"": ""new"", ""stationSpecifier"": ""new.example"", ""protocol"": ""SSL"", ""port"": 443, ""controlMode"": 0 } ],
                ""extensiontags"": [ { ""Key"": ""env"", ""Value"": ""prod"" }, { ""Key"": ""team"", ""Value"": ""a"" } ],
                ""stationName"": ""theirs"" }", false, true);

            Assert.Equal(new[] { kept.Key, other.Key, "new" }, settings.GatewayConfigs.Select(g => g.Key));
            GatewayConfig added = settings.GatewayConfigs.ByKey("new");
            Assert.Equal(("Root", 1), (added.SettingsContext, added.ControlMode));
            Dictionary<string, string> tags = settings.ExtensionTagsAsDictionary;
            Assert.Equal(3, tags.Count);
            Assert.Equal("prod", tags["ENV"]);
            Assert.Equal("mine", settings.StationName);
        }

        [Fact]
        public void Gateway_configs_are_added_at_their_ordinal_deleted_and_notified()
        {
            var ids = new List<int>();
            settings.SettingsChanged += id => ids.Add(id);
            GatewayConfig a = settings.AddGatewayConfig("Root", "TCP", 1, "a", 1);
            GatewayConfig b = settings.AddGatewayConfig("Root", "TCP", 1, "b", 1, 0);

            Assert.Equal(new[] { b, a }, settings.GatewayConfigs);
            Assert.Equal(0, settings.DeleteGatewayConfig(b));
            Assert.Equal(1, settings.DeleteGatewayConfig(b));
            Assert.Equal(new[] { a }, settings.GatewayConfigs);
            Assert.Equal(0, a.Ordinal);
            Assert.Equal(Enumerable.Repeat((int)SettingsID.GatewayConfigs, 3), ids);
        }

        [Fact]
        public void Station_name_macros_are_evaluated()
        {
            settings.HostPIN = "1234";
            Status.Instance.User = "ann";
            settings.StationName = "%PIN% (%USER% on %NAME%) %SESSION% %VER% %Unknown% 100%";

            var platform = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler;
            Assert.Equal(string.Format("1234 (ann on {0}) {1} {2} %Unknown% 100%", platform.MachineName, platform.SessionId,
                Proxy.Mono.Utility.PrxConfig.Global.Version.ToString(3)), settings.StationNameEvaluated);
        }

        [Fact]
        public void Changes_notify_at_once_and_occasionally_once_after_a_quiet_period()
        {
            var immediate = new List<int>();
            var occasional = new List<int>();
            var fired = new ManualResetEventSlim();
            settings.SettingsChanged += id => immediate.Add(id);
            settings.SettingsChangedOccasionally += id => { occasional.Add(id); fired.Set(); };

            settings.ShowBugPanel = true;
            settings.ShowBugPanel = true;
            settings.GrantTime = 10;
            settings.NotifySettingsChanged(SettingsID.SERVICES_HOSTPIN);

            Assert.Equal(new[] { (int)SettingsID.ShowBugPanel, (int)SettingsID.STATION_GRANTTIME, (int)SettingsID.SERVICES_HOSTPIN }, immediate);
            Assert.True(fired.Wait(5000));
            Thread.Sleep(700);
            Assert.Equal(new[] { (int)SettingsID.STATION_GRANTTIME }, occasional);
        }

        [Fact]
        public void Loading_the_internal_settings_of_a_context_replaces_only_its_gateways()
        {
            GatewayConfig root = settings.AddGatewayConfig("Root", "TCP", 1, "root.example", 1);
            settings.AddGatewayConfig("web1", "TCP", 1, "old.example", 1);

            settings.LoadSettingsInternal("web1", @"{ ""gatewayConfigs"": [ { ""key"": ""k"", ""stationSpecifier"": ""new.example"", ""protocol"": ""TCP"", ""lastStatus"": 5 } ] }", false);

            Assert.Equal(new[] { root.Key, "k" }, settings.GatewayConfigs.Select(g => g.Key));
            Assert.Equal(("web1", 5), (settings.GatewayConfigs.ByKey("k").SettingsContext, settings.GatewayConfigs.ByKey("k").LastStatus));
            Assert.Contains("new.example", settings.SaveSettingsInternal("web1", true));
            Assert.DoesNotContain("root.example", settings.SaveSettingsInternal("web1", true));
        }
    }
}
