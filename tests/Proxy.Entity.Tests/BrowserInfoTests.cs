using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Proxy.Entity.Common;
using Xunit;

namespace Proxy.Entity.Tests
{
    public class BrowserInfoTests
    {
        /// <summary>
        /// A request as the web server hands it in: the given headers and an empty session.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly Dictionary<string, string> m_Headers;

            public Request(Dictionary<string, string> headers) : base("/", Path.GetTempPath(), "default.aspx", "", TextWriter.Null)
            {
                m_Headers = headers;
            }

            public override string GetKnownRequestHeader(int index)
            {
                m_Headers.TryGetValue(GetKnownRequestHeaderName(index), out string value);
                return value;
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                return m_Headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
            }
        }

        private static BrowserInfo Browse(string userAgent, string platform, string clientHints = null)
        {
            var context = new HttpContext(new Request(new Dictionary<string, string> { { "User-Agent", userAgent }, { "sec-ch-ua-platform", platform } }));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UAClientHints"] = clientHints;
            // Trace reads its configuration on first use, through the current request if there
            // is one; read it before this request (which has no application path) is current.
            _ = System.Diagnostics.Trace.Listeners;
            HttpContext.Current = context;
            return new BrowserInfo(false, false);
        }

        [Fact]
        public void ChromeOnWindows_IsDetectedFromHeadersAndClientHints()
        {
            BrowserInfo info = Browse("Mozilla/5.0 (Windows NT 10.0; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Safari/537.36",
                "\"Windows\"", "{\"architecture\":\"x86\",\"bitness\":\"64\"}");

            Assert.Equal("Google Chrome", info.BrowserName);
            Assert.Equal("win", info.BrowserOSType);
            Assert.Equal("x64", info.BrowserMachineArch);
            Assert.False(info.IsMobile);
            Assert.True(info.SupportedBrowser());

            var compat = info.BrowserCompatibility("Product", "Brand", "<10.0.0.1>", System.TimeSpan.FromHours(-5));
            Assert.True(compat.DisplayNote1);
            Assert.Equal(string.Empty, compat.DisplayFieldset);
            Assert.True(compat.PlatformSupportsNativeHost && compat.PlatformSupportsNativeMaster);
            Assert.Equal("Not Supported", compat.Items.Single(i => i.SettingDescription == "ClickOnce Deployment").SettingValue);
            Assert.Equal("UTC-05&#58;00", compat.Items.Single(i => i.SettingDescription == "Client Time Zone").SettingValue);
            Assert.Equal("&#60;10.0.0.1&#62;", compat.Items.Single(i => i.SettingDescription == "Client Address").SettingValue);
        }

        [Fact]
        public void SafariOnMac_GetsTheMacNotesAndNativeHelpers()
        {
            BrowserInfo info = Browse("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/17.1 Safari/605.1.15", "\"macOS\"");

            Assert.Equal("safari", info.BrowserType);
            Assert.Equal("mac", info.BrowserOSType);
            Assert.True(info.SupportedBrowser());
            var compat = info.BrowserCompatibility("Product", "Brand", "10.0.0.1", null);
            Assert.True(compat.DisplayNote3 && compat.DisplayNote5 && compat.DisplayNote7);
            Assert.False(compat.DisplayNote6);
            Assert.Equal("Host and Master", compat.Items.Single(i => i.SettingDescription == "Native Helper Applications").SettingValue);
        }

        [Fact]
        public void EmbeddedBrowserName_IsEncodedOnTheCompatibilityPage()
        {
            BrowserInfo info = Browse("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/605.1.15 (KHTML, like Gecko) AppName/R&D Console; AppVersion/10.1 ", "\"macOS\"");

            Assert.Equal("R&D Console", info.BrowserName);
            var compat = info.BrowserCompatibility("Product", "Brand", "10.0.0.1", null);
            Assert.Equal("R&#38;D Console", compat.Items.Single(i => i.SettingDescription == "Browser").SettingValue);
        }

        [Theory]
        [InlineData("Mozilla/5.0 (Windows NT 10.0; Trident/7.0; rv:11.0) like Gecko", "\"Windows\"")]
        [InlineData("Mozilla/5.0 (Windows NT 10.0) AppleWebKit/537.36 Chrome/120.0 Safari/537.36 OPR/105.0", "\"Windows\"")]
        [InlineData("Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 Chrome/50.0 Mobile Safari/537.36", "\"Android\"")]
        public void OldOrUnknownBrowsers_AreNotSupported(string userAgent, string platform)
        {
            Assert.False(Browse(userAgent, platform).SupportedBrowser());
        }
    }
}
