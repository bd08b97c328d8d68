using System.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Xunit;

namespace Proxy.Common.Tests
{
    public class ProxyUtilsTests
    {
        [Theory]
        [InlineData("joe@corp", "joe", "corp")]
        [InlineData(@"corp\joe", "joe", "corp")]
        [InlineData("@corp", "@corp", "")]
        public void ParseUserName_SplitsNameAndDomain(string account, string name, string domain)
        {
            ProxyUtils.ParseUserName(account, out string n, out string d);
            Assert.Equal(name, n);
            Assert.Equal(domain, d);
        }

        [Fact]
        public void ProtocolAndPort_AreReadFromProtocolBarPort()
        {
            Assert.Equal(8080, ProxyUtils.GetPort("TCP|0x1F90"));
            Assert.Equal(8080, ProxyUtils.GetPort("TCP|8080"));
            Assert.Equal(0, ProxyUtils.GetPort("TCP"));
            Assert.Equal("TCP", ProxyUtils.GetProtocol("TCP|8080"));
            Assert.Equal("SSL", ProxyUtils.GetProtocol("SSL"));
        }

        [Fact]
        public void Ids_ConvertBetweenHexAndLong()
        {
            Assert.Equal(0x1a2bL, ProxyUtils.ConvertIdToLong("1A2B"));
            Assert.Equal(0L, ProxyUtils.ConvertIdToLong(""));
            Assert.Equal("1a2b", ProxyUtils.ConvertIdToHex(0x1a2b));
        }

        [Theory]
        [InlineData("192.168.1.10", true)]
        [InlineData("10.1.1", false)]
        [InlineData("010.1.1.1", false)]
        [InlineData("0x7f.0.0.1", false)]
        [InlineData("300.1.1.1", false)]
        public void IsValidIPV4Address(string address, bool valid)
        {
            Assert.Equal(valid, ProxyUtils.IsValidIPV4Address(address));
        }

        [Theory]
        [InlineData("fe80::1", true)]
        [InlineData("fe80::1%4", false)]
        [InlineData("10.0.0.1", false)]
        public void IsValidIPV6Address(string address, bool valid)
        {
            Assert.Equal(valid, ProxyUtils.IsValidIPV6Address(address));
        }

        [Theory]
        // no X-Forwarded-For: the connecting address
        [InlineData("", "198.51.100.7", "198.51.100.7")]
        // the connecting address is no trusted proxy: a forwarded address is not believed
        [InlineData("203.0.113.5", "198.51.100.7", "198.51.100.7")]
        // behind a trusted proxy: the public address it forwards, its port removed
        [InlineData("203.0.113.5:4711", "10.0.0.1", "203.0.113.5")]
        // behind a trusted proxy, a local address: kept as the client when nothing else qualifies
        [InlineData("10.1.2.3", "10.0.0.1", "10.1.2.3")]
        // a local address excepted from the local networks counts as the client
        [InlineData("10.9.9.9, 10.9.0.1", "10.0.0.1", "10.9.0.1")]
        public void EvaluateClientIpAddress_WalksForwardedForFromTheNearestHop(string xff, string remote, string client)
        {
            string result = ProxyUtils.EvaluateClientIpAddress(xff.Replace(" ", ""), remote, "10.0.0.0/8", "10.9.0.0[255.255.0.0]", "10.0.0.1");
            Assert.Equal(client, result);
        }

        [Fact]
        public void Input_IsEncodedDecodedAndEscaped()
        {
            Assert.Equal("&#60;b&#62;x&#38;y&#60;&#47;b&#62;", ProxyUtils.EncodeString("<b>x&y</b>"));
            Assert.Equal("a b", ProxyUtils.EncodeString("a b"));
            string encoded = ProxyUtils.EncodeInput("a+b <c>");
            Assert.Equal("a+b <c>", ProxyUtils.DecodeInput(encoded));
            Assert.Equal("a b", ProxyUtils.DecodeInput(ProxyUtils.EncodeInput("a b")));
            Assert.Equal("<c>", ProxyUtils.DecodeString("&lt;c&gt;"));
            Assert.Equal(@"a\\b\""c\'d", ProxyUtils.EscapeString("a\\b\"c'd"));
            Assert.Equal("a[_]b[ ]c[%][[]x]", ProxyUtils.EscapeInputString("a_b c%[x]"));
            Assert.Equal("a-b-c-d", ProxyUtils.StationFileName("a:b/c*d"));
        }

        [Fact]
        public void GetMd5Hash_IsLowerCaseHex()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ProxyUtils.GetMd5Hash("abc"));
            // Request threads share the one hasher.
            string[] hashes = new string[20000];
            System.Threading.Tasks.Parallel.For(0, hashes.Length, i => hashes[i] = ProxyUtils.GetMd5Hash(i % 2 == 0 ? "abc" : "def"));
            Assert.All(Enumerable.Range(0, hashes.Length), i => Assert.Equal(i % 2 == 0 ? "900150983cd24fb0d6963f7d28e17f72" : "4ed9407630eb1000c0f6b63842defa7d", hashes[i]));
        }

        [Fact]
        public void Validators_AcceptOnlyTheirPatterns()
        {
            Assert.True(ProxyUtils.ValidateKeyPattern("w={ABC-1}"));
            Assert.False(ProxyUtils.ValidateKeyPattern("a;b"));
            Assert.True(ProxyUtils.ValidateNetworksValue("10.0.0.0[255.0.0.0]"));
            Assert.False(ProxyUtils.ValidateNetworksValue("10.0.0.0 /8"));
            Assert.True(ProxyUtils.ValidateHostedSubscriptionName("Tenant 1"));
            Assert.False(ProxyUtils.ValidateHostedSubscriptionName("Tenant_1"));
            Assert.True(ProxyUtils.ValidateUniqueId("False|gw-1|net x", "gwy"));
            Assert.False(ProxyUtils.ValidateUniqueId("False|gw 1|net", "gwy"));
            Assert.True(ProxyUtils.ValidateUniqueId("x|host-1|y", "hst"));
            Assert.False(ProxyUtils.ValidateUniqueId("host-1|y", "hst"));
            Assert.False(ProxyUtils.ValidateUniqueId("host-1", "other"));
        }

        [Fact]
        public void DisplayNames_FollowTheCodesAndModes()
        {
            Assert.Equal("Global Administrator", ProxyUtils.GetUserCategoryDisplay(UserCategoryEnum.usercatAdministrator, true));
            Assert.Equal("Standard User", ProxyUtils.GetUserCategoryDisplay(UserCategoryEnum.usercatMaster, false));
            Assert.Equal("Group", ProxyUtils.GetAccountTypeDisplay(ProxyAccountType.Group));
            Assert.Equal("File Transfer", ProxyUtils.ServiceDisplay(HostService.hostserviceFT));
            Assert.Equal("Pinned Host on Demand", ProxyUtils.GetTransienceDescriptionString(5));
            Assert.Equal("Transient Host Recordings", ProxyUtils.GetTransienceDescriptionString(-7));
            Assert.Equal("No Reverse Connection", ProxyUtils.GetLastStatusString((int)LastHostStatus.Unreachable4D, true));
            Assert.Equal("Unreachable", ProxyUtils.GetLastStatusString((int)LastHostStatus.Unreachable4D, false));
            Assert.Equal("Error 0xffffffff", ProxyUtils.GetLastStatusString(-1, false));
        }
    }
}
