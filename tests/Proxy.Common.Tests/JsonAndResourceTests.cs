using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Xunit;

namespace Proxy.Common.Tests
{
    public class JsonAndResourceTests
    {
        private static string Gateways(int count)
        {
            return "{\"gatewayConfigs\":[" + string.Join(",", Enumerable.Range(1, count).Select(i => "{\"protocol\":\"TCP\",\"stationspecifier\":\"gw" + i + "\",\"ordinal\":99}")) + "]}";
        }

        [Fact]
        public void CreateJsonString_BuildsTheHostOnDemandSessionConfiguration()
        {
            var tags = new NameValueCollection { { "Hosted", "old" }, { "Dept", "IT" } };
            string json = new ProxyJsonUtils().CreateJsonString(HODFileDeliveryMode.File, "Station", 2, 30, 1, tags,
                "gw.local:2303", "TCP", "gw.example.com:443", "SSL", Gateways(9), 1841608, "abc-1",
                "Tenant", "0", "{\"profileKey\":\"0\"}", false);

            Assert.DoesNotContain("\n", json);
            JObject o = JObject.Parse(json);
            Assert.Equal("Station", (string)o["stationName"]);
            Assert.Equal(30, (int)o["requestTime"]);
            Assert.Equal(new[] { "Hosted=Tenant", "Dept=IT" }, o["extensiontags"].Select(t => t["Key"] + "=" + t["Value"]));
            JArray gateways = (JArray)o["gatewayConfigs"];
            Assert.Equal(2 + 8, gateways.Count);
            Assert.Equal("w={ABC-1}", (string)gateways[0]["GUID"]);
            Assert.Equal(Enumerable.Range(0, 10), gateways.Select(g => (int)g["ordinal"]));
            Assert.Equal("gw.example.com:443", (string)o["preferredGatewayConfig"]["stationspecifier"]);
            Assert.Equal("0", (string)o["userModeProfiles"][0]["profileKey"]);
        }

        [Fact]
        public void CreateJsonString_DebugModeIndentsAndSameExternalGatewayIsNotRepeated()
        {
            string json = new ProxyJsonUtils().CreateJsonString(HODFileDeliveryMode.Debug, "S", 0, 0, 0, new NameValueCollection(),
                "gw:1", "TCP", "GW:1", "tcp", null, 0, "g", null, "2", null, true);

            Assert.Contains("\n", json);
            JObject o = JObject.Parse(json);
            Assert.Single((JArray)o["gatewayConfigs"]);
            Assert.Null(o["userModeProfiles"]);
        }

        [Fact]
        public void ParseAdditionalGateways_AcceptsArraysAndIgnoresInvalidJson()
        {
            var utils = new ProxyJsonUtils();
            var gateways = new JArray();
            int ordinal = 5;
            utils.ParseAdditionalGateways("[{\"protocol\":\"TCP\"}]", ref gateways, ref ordinal);
            utils.ParseAdditionalGateways("{not json", ref gateways, ref ordinal);
            Assert.Single(gateways);
            Assert.Equal(5, (int)gateways[0]["ordinal"]);
            Assert.Equal(6, ordinal);
        }

        [Fact]
        public void ParseDateTime_ReadsTheConsoleFormats()
        {
            Assert.Equal(new DateTime(2024, 3, 5, 10, 11, 12), TransformUtils.ParseDateTime("Tue, 05 Mar 2024 10:11:12 UTC"));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 11, 12), TransformUtils.ParseDateTime("Tue, 5 Mar 2024 10:11:12 UTC"));
            Assert.Equal(DateTimeKind.Utc, TransformUtils.ParseDateTime("2024-03-05T10:11:12.0000000Z").Value.Kind);
            Assert.Null(TransformUtils.ParseDateTime(""));
            Assert.Null(TransformUtils.ParseDateTime("no date"));
        }

        [Fact]
        public void Localize_ReadsTheEmbeddedStrings()
        {
            Localize localize = LocalizeManager.Localize;
            Assert.Same(localize, LocalizeManager.Localize);
            Assert.Equal("Yes", localize.LocalizeString("IDS_YES", null));
            Assert.Equal("Gateway specifier on the {0}", localize.LocalizeString("LBL_GATEWAY_SPECIFIER", "de-DE"));
            Assert.Null(localize.LocalizeString("NO_SUCH_KEY", "en-US"));
        }
    }
}
