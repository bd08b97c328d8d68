/*
 * Works out the browser, version, operating system, platform and machine architecture from the
 * current HTTP request, and turns them into a compatibility report. The constructors store the
 * User-Agent header, with a lowercased copy in m_LcaseUA, and call Parse. Parse picks the browser
 * by matching tokens in a fixed order, turns the version string into a major number and sets the
 * platform, then calls ParseOS and ParseMachineArch, which also read client-hint headers and a
 * session value. All later checks read only what that one pass filled in, so SupportedBrowser,
 * FirefoxClickonceReady and BrowserCompatibility depend on construction having finished.
 * BrowserCompatibility combines these values into a BrowserCompatibility object with note flags
 * and a list of display settings, and logs them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.Json;
using System.Web;

using Proxy.Common;
using Proxy.Common.Utils;
using static Proxy.Log.LogManager;
using Proxy.Entity.Web;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// BrowserInfo object to store browser information for compatibility checks
    /// </summary>
    public class BrowserInfo
    {
        #region instance variables

        /// <summary>
        /// Lowercased copy of UserAgent that every token search runs against. GetSubString finds
        /// positions here and cuts the text out of UserAgent, so the two must hold the same string
        /// apart from case.
        /// </summary>
        private string m_LcaseUA;

        #endregion instance variables

        #region constructor(s)

        /// <summary>
        /// constructor (default)
        /// </summary>
        public BrowserInfo()
        {
            // No request header is read here, so the user agent stays empty and Parse falls
            // through every token test to the unknown-browser branch. ParseOS and ParseMachineArch
            // still read headers and the session through HttpContext.Current, so this constructor
            // also needs a current HTTP context.
            m_LcaseUA = string.Empty;
            UserAgent = string.Empty;
            ClickOnceHeader = string.Empty;
            IsMobileDevice = false;
            BrowserHasClickOnceExtension = false;
            IsEmbeddedBrowserInMaster = false;
            // Exports start false here. Only the embedded-app branches of Parse can change them,
            // and an empty user agent never reaches those branches.
            SupportCSVExport = SupportXlsxExport = false;
            MacMajorVersion = MacMinorVersion = 0;


            Parse();
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="isMobileDevice">whether or not device is a mobile device</param>
        /// <param name="browserHasClickOnceExtension">whether browser has clickonce extension installed</param>
        public BrowserInfo(bool isMobileDevice, bool browserHasClickOnceExtension)
        {
            // A missing User-Agent header becomes an empty string, so m_LcaseUA is never null and
            // the token searches in Parse always have a string to work on.
            UserAgent = HttpContext.Current.Request.Headers["User-Agent"] ?? string.Empty;
            m_LcaseUA = UserAgent.ToLower();
            IsMobileDevice = isMobileDevice;
            IsEmbeddedBrowserInMaster = false;
            // Exports default to supported for this constructor. Parse overrides them only when it
            // detects an embedded app user agent: it either reads them from the exportcsv and
            // exportxlsx tokens or forces them false.
            SupportCSVExport = SupportXlsxExport = true;
            MacMajorVersion = MacMinorVersion = 0;

            // Parse must run before the ClickOnce line below, because FirefoxClickonceReady reads
            // BrowserType and BrowserOSType, and Parse is what sets them.
            Parse();

            // The caller's flag wins. Otherwise the extension counts as present only for Firefox
            // on Windows when the FirefoxClickonceSupport setting is 1. BrowserCompatibility may
            // still clear this flag later for Chrome outside Windows.
            BrowserHasClickOnceExtension = browserHasClickOnceExtension ||
                                           FirefoxClickonceReady(FirefoxClickonceSupport());
        }

        #endregion constructor(s)

        #region public properties

        /// <summary>
        /// public property BrowserName
        /// </summary>
        public string BrowserName { get; set; }

        /// <summary>
        /// public property BrowserVersionStr
        /// </summary>
        public string BrowserVersionStr { get; set; }

        /// <summary>
        /// public property BrowserOS
        /// </summary>
        public string BrowserOS { get; set; }

        /// <summary>
        /// public property BrowserMachineArch
        /// </summary>
        public string BrowserMachineArch { get; set; }

        /// <summary>
        /// public property BrowserPlatform
        /// </summary>
        public string BrowserPlatform { get; set; }

        /// <summary>
        /// public property UserAgent
        /// </summary>
        public string UserAgent { get; private set; } //readonly so needs setter

        /// <summary>
        /// public property BrowserType
        /// </summary>
        public string BrowserType { get; set; }

        /// <summary>
        /// public property BrowserOSType
        /// </summary>
        public string BrowserOSType { get; set; }

        /// <summary>
        /// public property SupportCSVExport
        /// </summary>
        public bool SupportCSVExport { get; set; }

        /// <summary>
        /// public property SupportXlsxExport
        /// </summary>
        public bool SupportXlsxExport { get; set; }

        /// <summary>
        /// True if the current request is coming from an embedded browser in Master.
        /// </summary>
        public bool IsEmbeddedBrowserInMaster { get; set; }

        /// <summary>
        /// True if the current request is coming from a mobile device
        /// </summary>
        public bool IsMobile
        {
            // True when the constructor was told the device is mobile, or when Parse classed the
            // platform as Mobile from user agent tokens. A desktop user agent built with
            // isMobileDevice false gives false.
            get
            {
                if (IsMobileDevice)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(BrowserPlatform))
                {
                    return false;
                }

                return BrowserPlatform.Equals("Mobile");
            }
        }

        /// <summary>
        /// public property BrowserHasClickOnceExtension
        /// </summary>
        public bool BrowserHasClickOnceExtension { get; set; }

        /// <summary>
        /// public property MacOrMobileNativeMasterSupported
        /// </summary>
        public bool MacOrMobileNativeMasterSupported
        {
            get 
            { 
                // Native master support needs iOS, or macOS 10.15 or later, using the versions
                // ParseOS parsed. For example, 10_15_7 gives 10.15 and passes, 11.0 passes on the
                // major number, and 10.14 fails. An unparsed Mac version stays 0.0 and also fails.
                // Every path of ParseOS sets BrowserOSType, so Equals is never called on null once
                // the object is built.
                return (BrowserOSType.Equals("mac") && 
                        ((MacMajorVersion == 10 && MacMinorVersion >= 15) ||
                          MacMajorVersion > 10)) ||
                       (BrowserOSType.Equals("ios"));
            }
        }

        /// <summary>
        /// public property MacOrMobileNativeHostSupported
        /// </summary>
        public bool MacOrMobileNativeHostSupported
        {
            get
            {
                // Applies the same macOS 10.15-or-later rule as MacOrMobileNativeMasterSupported.
                bool macSupportsNativeHost = BrowserOSType.Equals("mac") &&
                       ((MacMajorVersion == 10 && MacMinorVersion >= 15) ||
                         MacMajorVersion > 10);              
                
                // Native host support is wider than master support because Android and Chrome OS
                // also count here. This is what lets BrowserCompatibility report Host (only) for
                // them.
                return macSupportsNativeHost ||
                       (BrowserOSType.Equals("ios")) ||
                       (BrowserOSType.Equals("and")) ||
                       BrowserOSType.Equals("chromeos");
            }
        }

        #endregion public properties

        #region private properties

        /// <summary>
        /// private property BrowserVersion
        /// </summary>
        private int BrowserVersion { get; set; }

        /// <summary>
        /// private property ClickOnceHeader
        /// </summary>
        private string ClickOnceHeader { get; set; }

        /// <summary>
        /// private property IsMobileDevice
        /// </summary>
        private bool IsMobileDevice { get; set; }

        /// <summary>
        /// public property MacMajorVersion
        /// </summary>
        public int MacMajorVersion { get; private set; }

        /// <summary>
        /// public property MacMinorVersion
        /// </summary>
        public int MacMinorVersion { get; private set; }

        #endregion private properties

        #region readonly properties

        /// <summary>
        /// Message to display in warning about an unsupported browser operating system combination
        /// </summary>
        public string UnSuportedBrowserWarning
        {
            get
            {
                return "The browser you are using is not supported.  Portions of this website may not display or function properly.";
            }
        }

        #endregion readonly properties

        #region public methods

        /// <summary>
        /// public methods BrowserCompatibility
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="brandName"></param>
        /// <param name="clientAddress"></param>
        /// <param name="tz"></param>
        /// <returns></returns>
        public BrowserCompatibility BrowserCompatibility(string productName, string brandName, string clientAddress,
                                                         TimeSpan? tz)
        {
            //Exception for Chrome on Mac - Click Once extension not needed for Mac users
            if (BrowserType.Equals("chrome") && (!BrowserOSType.Equals("win")))
                BrowserHasClickOnceExtension = false;

            //Create the new compatibility object
            var compat = new BrowserCompatibility
            {
                ProductName = productName,
                BrandName = brandName,
                DisplayNote1 = false,
                DisplayNote2 = false,
                DisplayNote3 = false,
                DisplayNote4 = false,
                DisplayNote5 = false,
                DisplayNote6 = false
            };

            //Display Note1
            if ((BrowserType.Equals("chrome")) && BrowserOSType.Equals("win"))
            {
                // Note 1 is for Chrome on Windows, and note 2 below is for Firefox on Windows. The
                // Chrome check above clears BrowserHasClickOnceExtension on this instance for
                // every OS except Windows. It does so before ClickOnceReady is copied from that
                // flag, and the change persists after the call.
                compat.DisplayNote1 = true;
            }

            //Display Note2
            if (BrowserType.Equals("firefox") && (BrowserOSType.Equals("win")))
            {
                compat.DisplayNote2 = true;
            }

            // Starts hidden. It is cleared to an empty string near the end only if at least one
            // DisplayNote flag was set.
            compat.DisplayFieldset = "nodisplay";
            compat.ClickOnceReady = BrowserHasClickOnceExtension;

            // Windows always counts as supporting both native helpers. Every other system goes
            // through the MacOrMobile rules.
            compat.PlatformSupportsNativeHost = BrowserOSType.Equals("win") || MacOrMobileNativeHostSupported;
            compat.PlatformSupportsNativeMaster = BrowserOSType.Equals("win") || MacOrMobileNativeMasterSupported;

            var browserSettings = new GatewayStatsItemCollection();

            // Settings are collected in browserSettings and attached to compat.Items at the end.
            // Text taken from the request, such as browser name, version, OS, user agent, client
            // address and time zone, passes through ProxyUtils.EncodeString. The architecture and
            // platform values are fixed strings chosen by this class and are added as they are.
            browserSettings.Add(new GatewayStatsItem
            {
                SettingDescription = "Browser",
                SettingValue = ProxyUtils.EncodeString(BrowserName),
                SettingSortOrder = 1
            });
            // Opera and unknown browsers leave BrowserVersionStr null, so this entry is still
            // added, with a null value instead of an encoded string.
            browserSettings.Add(new GatewayStatsItem
            {
                SettingDescription = "Browser Version",
                SettingValue = BrowserVersionStr == null ? null : ProxyUtils.EncodeString(BrowserVersionStr),
                SettingSortOrder = 2
            });

            // The OS, architecture and platform entries are added only when non-empty.
            // ParseMachineArch leaves the architecture blank when no client hint matched, so that
            // row is then left out.
            if (!string.IsNullOrEmpty(BrowserOS))
            {
                browserSettings.Add(new GatewayStatsItem
                {
                    SettingDescription = "Operating System",
                    SettingValue = ProxyUtils.EncodeString(BrowserOS),
                    SettingSortOrder = 3
                });
            }

            if (!string.IsNullOrEmpty(BrowserMachineArch))
            {
                browserSettings.Add(new GatewayStatsItem
                {
                    SettingDescription = "Machine Architecture",
                    SettingValue = BrowserMachineArch,
                    SettingSortOrder = 3
                });
            }

            if (!string.IsNullOrEmpty(BrowserPlatform))
            {
                browserSettings.Add(new GatewayStatsItem
                {
                    SettingDescription = "Platform",
                    SettingValue = BrowserPlatform,
                    SettingSortOrder = 4
                });
            }
            // macOS 10.15 or later shows notes 3 and 4, plus notes 5 and 7 for Safari. That
            // includes embedded app user agents, because Parse labels them safari.
            if (BrowserOSType.Equals("mac"))
            {
                if (((MacMajorVersion == 10 && MacMinorVersion >= 15) ||
                     MacMajorVersion > 10))
                {
                    compat.DisplayNote3 = true;
                    compat.DisplayNote4 = true;

                    if (BrowserType.Equals("safari"))
                    {
                        compat.DisplayNote5 = true;
                        compat.DisplayNote7 = true;
                    }
                }
            }

            // Older macOS shows note 6. An unparsed Mac version is 0.0, which counts as older here
            // because 0 is less than 10.
            if (BrowserOSType.Equals("mac"))
            {
                if (((MacMajorVersion == 10 && MacMinorVersion < 15) ||
                     MacMajorVersion < 10))
                {
                    compat.DisplayNote6 = true;
                }
            }

            // iOS always gets notes 5 and 7, whatever the browser.
            if (BrowserOSType.Equals("ios"))
            {
                compat.DisplayNote5 = true;
                compat.DisplayNote7 = true;
            }

            // Android and Chrome OS get note 8.
            if (BrowserOSType.Equals("and") || BrowserOSType.Equals("chromeos"))
            {
                compat.DisplayNote8 = true;
            }

            browserSettings.Add(new GatewayStatsItem
            {
                SettingDescription = "User Agent",
                SettingSortOrder = 6,
                SettingValue = ProxyUtils.EncodeString(UserAgent)
            });
            browserSettings.Add(new GatewayStatsItem
            {
                SettingDescription = "Client Address",
                SettingSortOrder = 7,
                SettingValue = ProxyUtils.EncodeString(clientAddress)
            });

            // Stays Unknown when no offset is passed. The two branches below never both apply,
            // because one needs negative hours and the other non-negative hours.
            var timezone = "Unknown";

            if (tz != null && tz.HasValue)
            {
                if (tz.Value.Hours < 0)
                {
                    // Hours are negated and minutes made positive so the sign appears only once.
                    // For example, -5:30 has Hours -5 and Minutes -30 and is formatted as
                    // UTC-05:30; the 00 format pads each part to two digits.
                    timezone = String.Format("UTC-{0,2:00}:{1,2:00}", -tz.Value.Hours, Math.Abs(tz.Value.Minutes));
                }
            }

            if (tz != null && tz.HasValue)
            {
                if (tz.Value.Hours >= 0)
                {
                    // For example, an offset of 5:45 gives UTC+05:45, and a zero offset gives
                    // UTC+00:00.
                    timezone = String.Format("UTC+{0,2:00}:{1,2:00}", tz.Value.Hours, Math.Abs(tz.Value.Minutes));
                }
            }

            browserSettings.Add(new GatewayStatsItem
            {
                SettingDescription = "Client Time Zone",
                SettingSortOrder = 8,
                SettingValue = ProxyUtils.EncodeString(timezone)
            });
            // Windows reports whether ClickOnce is ready. Every other OS reports which native
            // helpers are supported instead.
            if (BrowserOSType.Equals("win"))
            {
                browserSettings.Add(new GatewayStatsItem
                {
                    SettingDescription = "ClickOnce Deployment",
                    SettingSortOrder = 9,
                    SettingValue = compat.ClickOnceReady ? "Supported" : "Not Supported"
                });
            }
            else
            {
                // Traced through the rules: Android has host support but not master support,
                // giving Host (only). iOS and macOS 11 have both and give Host and Master. macOS
                // 10.14 and Linux have neither and give None.
                var helperApplicationSupport = "None";
                if (compat.PlatformSupportsNativeHost && compat.PlatformSupportsNativeMaster)
                {
                    helperApplicationSupport = "Host and Master";
                }
                else if (compat.PlatformSupportsNativeHost)
                {
                    helperApplicationSupport = "Host (only)";
                }
                else if (compat.PlatformSupportsNativeMaster)
                {
                    helperApplicationSupport = "Master (only)";
                }
                browserSettings.Add(new GatewayStatsItem
                {
                    SettingDescription = "Native Helper Applications",
                    SettingSortOrder = 8,
                    SettingValue = helperApplicationSupport
                });
            }

            // if any displaynotes is set to true then we need to set this flag to show the notes
            if (compat.DisplayNote1 || compat.DisplayNote2 || compat.DisplayNote3 || compat.DisplayNote4 ||
                compat.DisplayNote5
                || compat.DisplayNote6 || compat.DisplayNote7 || compat.DisplayNote8)
            {
                // An empty DisplayFieldset is the visible state. With no notes set, it stays
                // nodisplay.
                compat.DisplayFieldset = string.Empty;
            }

            compat.Items = browserSettings;

            // On every call, this logs the lowercased user agent, each collected setting and the
            // parsed values, including the SupportedBrowser result, at info level.
            PrxLog.WriteInfo("== BrowserCompatibility ==");
            PrxLog.WriteInfo("...useragent.tolower => {0}", m_LcaseUA);
            foreach (var sett in browserSettings)
            {
                PrxLog.WriteInfo("...{0} => {1}", sett.SettingDescription, sett.SettingValue);
            }
            PrxLog.WriteInfo("...BrowserType => {0}", BrowserType);
            PrxLog.WriteInfo("...BrowserVersion => {0}", BrowserVersion);
            PrxLog.WriteInfo("...BrowserOSType => {0}", BrowserOSType);
            PrxLog.WriteInfo("...SupportedBrowser => {0}", SupportedBrowser());
            PrxLog.WriteInfo("...MacMajor/MinorVersion => {0}.{1}", MacMajorVersion, MacMinorVersion);

            return compat;
        }

        /// <summary>
        /// public method FirefoxClickonceReady
        /// </summary>
        /// <param name="firefoxClickOnceSupport">firefox or not</param>
        /// <returns>true or false</returns>
        public bool FirefoxClickonceReady(bool firefoxClickOnceSupport)
        {
            // True only when the cached configuration flag is on and Parse found Firefox on
            // Windows. Firefox on iOS (fxios) is typed firefox, but its OS type is ios, so it
            // gives false.
            return (firefoxClickOnceSupport && (BrowserOSType.Equals("win")) && (BrowserType.Equals("firefox")));
        }

        /// <summary>
        /// public method SupportedBrowser
        /// </summary>
        /// <returns>true or false</returns>
        public bool SupportedBrowser()
        {
            // IE is no longer supported, full stop.
            if (BrowserType.Equals("msie"))
            {
                // Internet Explorer is rejected regardless of version, whether it was found by the
                // trident token or the msie token.
                return false;
            }

            // Edge seems to work for 12-16, by virtue of the majority of Edge 12-16 runtime actually not having anything to do with IE
            if (BrowserType.Equals("edge"))
            {
                // Only the edge/ token gets the type edge. Edge found through edg/, edga/ or
                // edgios/ is typed chrome and is judged by the Chrome rule, using its own version
                // number.
                return BrowserVersion >= 12 && (BrowserOSType.Equals("win"));
            }

            // Safari 16+ on Mac or iOS
            if (BrowserType.Equals("safari"))
            {
                // The safari type also covers embedded app user agents, so their app version must
                // be 16 or more, on mac or ios.
                return BrowserVersion >= 16 && (BrowserOSType.Equals("ios") || BrowserOSType.Equals("mac"));
            }

            // Chrome-typed browsers other than Samsung Internet pass with version 64 or more on
            // Windows, macOS, iOS, Android or Chrome OS; Linux does not pass. Anything not matched
            // above, including unknown browsers and Opera, reaches the final Firefox test and
            // returns false.
            if (BrowserType.Equals("chrome"))
            {
                // A poor patch to detect samsung internet browser as chrome-based
                // There doesnt seem to be a reasonably robust programmatic
                // way in UserAgent strings to detect the browser vs version
                // We had some cases (as identified in a support ticket) where the version is 9.7 but was miscategorized incorrectly.
                // This is a ridiculous solution, but further analysis was too time-consuming for what turns out to be a relatively obscure browser.
                if (BrowserName == "Samsung Internet Browser")
                {
                    // Samsung Internet is typed chrome but is judged by its own version number,
                    // with no OS check. For example, samsungbrowser/23.0 gives 23 and passes.
                    return BrowserVersion >= 9;
                }

                //Chrome Version 64 or higher on Windows, Mac, iOS, Android or ChromeOS
                return BrowserVersion >= 64 && (BrowserOSType.Equals("win") || BrowserOSType.Equals("mac") || BrowserOSType.Equals("ios") || BrowserOSType.Equals("and") || BrowserOSType.Equals("chromeos"));
            }

            // Mozilla Firefox v60 or higher on Windows or Mac OS
            return BrowserType.Equals("firefox") && (BrowserVersion >= 60 && (BrowserOSType.Equals("win") || BrowserOSType.Equals("mac")));
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// private method Parse
        /// </summary>
        private void Parse()
        {
            // Token order decides the result, because many user agents carry several browser
            // names, so embedded app markers are checked first. In this branch the name is read
            // from 21 characters after the start of the marker up to the next ) or semicolon. The
            // version is read after appversion/ up to a space, and the export flags come from
            // tokens in the user agent.
            if (m_LcaseUA.Contains("brisarix/proxy") && m_LcaseUA.Contains("appversion/"))
            {
                BrowserType = "safari"; //We can only run embedded browsers on a Mac/iOS so it has to be Safari
                BrowserName = GetSubString("brisarix/proxy", 21, ")");
                BrowserVersionStr = GetSubString("appversion/", 11, " ");
                SupportCSVExport = m_LcaseUA.Contains("exportcsv");
                SupportXlsxExport = m_LcaseUA.Contains("exportxlsx");
                IsEmbeddedBrowserInMaster = true;
            }
            else if (m_LcaseUA.Contains("appname/") && m_LcaseUA.Contains("appversion/"))
            {
                BrowserType = "safari"; //We can only run embedded browsers on a Mac/iOS so it has to be Safari
                // The second embedded format takes the name after appname/ up to a semicolon.
                // Exports are forced off here, even though the constructor with parameters had
                // switched them on.
                BrowserName = GetSubString("appname/", 8, ";");
                BrowserVersionStr = GetSubString("appversion/", 11, " "); //If app does not support format will return empty string
                SupportCSVExport = SupportXlsxExport = false; //For now we assume (only) the Master doesn't support these formats yet
                IsEmbeddedBrowserInMaster = true;
            }
            else if (m_LcaseUA.Contains("opr/") || m_LcaseUA.Contains("opera/") || m_LcaseUA.Contains("opera "))
            {
                //opera check needs to happen before chrome because opera also includes the word chrome
                BrowserType = "unknown";
                // Opera gets the same values as the final unknown branch, so SupportedBrowser
                // rejects it.
                BrowserName = "Unsupported Browser";
                BrowserVersionStr = null;
                BrowserVersion = 0;
            }
            else if (m_LcaseUA.Contains("edge/")) //even MS added the word "safari" to the user agent so now our checks need to come before safari check
            {
                BrowserType = "edge";
                BrowserName = "Microsoft Edge";
                // GetSubString skips exactly the five characters of edge/ and reads up to the next
                // space or semicolon.
                BrowserVersionStr = GetSubString("edge/", 5, " ");
            }
            else if (m_LcaseUA.Contains("edg/"))
            {
                //this is new "Chromium" Microsoft Edge
                BrowserType = "chrome";
                // Typed chrome rather than edge, so SupportedBrowser applies the Chrome rule to
                // it.
                BrowserName = "Microsoft Edge";
                BrowserVersionStr = GetSubString("edg/", 4, " ");
            }
            else if (m_LcaseUA.Contains("crios/"))
            {
                //this is Chrome on iOS
                BrowserType = "chrome";
                // Chrome, Firefox and Edge on iOS, Samsung Internet and Edge on Android also carry
                // generic tokens such as safari or chrome/. That is why their specific markers are
                // checked before the generic chrome/ and safari tests.
                BrowserName = "Google Chrome";
                BrowserVersionStr = GetSubString("crios/", 6, " ");
            }
            else if (m_LcaseUA.Contains("fxios/"))
            {
                //this is Firefox on iOS
                BrowserType = "firefox";
                BrowserName = "Mozilla Firefox";
                BrowserVersionStr = GetSubString("fxios/", 6, " ");
            }
            else if (m_LcaseUA.Contains("edgios/"))
            {
                //this is Edge on iOS
                BrowserType = "chrome";
                BrowserName = "Microsoft Edge";
                BrowserVersionStr = GetSubString("edgios/", 7, " ");
            }
            else if (m_LcaseUA.Contains("samsungbrowser/"))
            {
                // this is Samsung's Internet Browser, which is Chrome-based
                BrowserType = "chrome";
                BrowserName = "Samsung Internet Browser";
                BrowserVersionStr = GetSubString("samsungbrowser/", 15, " ");
            }
            else if (m_LcaseUA.Contains("edga/"))
            {
                //this is Edge on Android
                BrowserType = "chrome";
                BrowserName = "Microsoft Edge";
                BrowserVersionStr = GetSubString("edga/", 5, " ");
            }
            else if (m_LcaseUA.Contains("chrome/"))
            {
                BrowserType = "chrome";
                BrowserName = "Google Chrome";
                // For example, chrome/120.0.6099.109 safari/537.36 yields 120.0.6099.109 here, and
                // BrowserVersionNumber later turns it into 120.
                BrowserVersionStr = GetSubString("chrome/", 7, " ");
            }
            else if (m_LcaseUA.Contains("firefox/"))
            {
                BrowserType = "firefox";
                BrowserName = "Mozilla Firefox";
                BrowserVersionStr = GetSubString("firefox/", 8, " ");
            }
            else if (m_LcaseUA.Contains("safari") && m_LcaseUA.Contains("version"))
            {
                BrowserType = "safari";
                BrowserName = "Apple Safari";
                // The key version has no slash, so skipping 8 characters passes version/. For
                // example, version/17.1 safari/605.1.15 yields 17.1. Plain Safari is recognised
                // only when both tokens are present, and the chrome/ test above has already taken
                // Chromium browsers.
                BrowserVersionStr = GetSubString("version", 8, " ");
            }

            // Check for Trident version as MSIE11 dropped the MSIE and Trident identities
            // Taken from https://msdn.microsoft.com/en-us/library/ms537503(v=vs.85).aspx
            else if (m_LcaseUA.Contains("trident/"))
            {
                // Each known trident value maps to a fixed IE version. Any other trident value
                // leaves BrowserVersionStr unset, which gives version 0 on a new object.
                BrowserType = "msie";
                BrowserName = "Microsoft Internet Explorer";
                if (m_LcaseUA.Contains("trident/4.0"))
                {
                    BrowserVersionStr = "8.0";
                    BrowserVersion = 8;
                }
                else if (m_LcaseUA.Contains("trident/5.0"))
                {
                    BrowserVersionStr = "9.0";
                    BrowserVersion = 9;
                }
                else if (m_LcaseUA.Contains("trident/6.0"))
                {
                    BrowserVersionStr = "10.0";
                    BrowserVersion = 10;
                }
                else if (m_LcaseUA.Contains("trident/7.0") || m_LcaseUA.Contains("trident/8.0"))
                {
                    BrowserVersionStr = "11.0";
                    BrowserVersion = 11;
                }
            }
            else if (m_LcaseUA.Contains("msie"))
            {
                BrowserType = "msie";
                BrowserName = "Microsoft Internet Explorer";
                // Skips the four letters of msie and the following space, then reads to the next
                // semicolon. For example, msie 10.0; gives 10.0.
                BrowserVersionStr = GetSubString("msie", 5, ";");
            }
            else
            {
                // currently not supported - unknown browser
                BrowserType = "unknown";
                // Unknown browsers keep a null version string, which BrowserVersionNumber turns
                // into 0.
                BrowserName = "Unsupported Browser";
                BrowserVersionStr = null;
                BrowserVersion = 0;
            }

            // Recomputed from BrowserVersionStr for every branch, which overwrites any version
            // number set above.
            BrowserVersion = BrowserVersionNumber();
            
            // Any of these tokens marks the platform Mobile, and IsMobile reads this value. The
            // Samsung, iOS Chrome, iOS Firefox and iOS Edge tokens count even without a mobile
            // token.
            BrowserPlatform = m_LcaseUA.Contains("mobile") ||
                              m_LcaseUA.Contains("android") ||
                              m_LcaseUA.Contains("crios") ||
                              m_LcaseUA.Contains("fxios") ||
                              m_LcaseUA.Contains("edgios") ||
                              m_LcaseUA.Contains("samsungbrowser")
                ? "Mobile"
                : "Desktop/Server";

            // The OS and architecture are parsed last; neither method reads the browser fields set
            // above.
            ParseOS();
            ParseMachineArch();
        }

        private void ParseMachineArch()
        {

            // The client-hint headers give a first guess. Their values may arrive in quotes, which
            // is why the comparisons below accept both quoted and bare forms.
            var userAgentClientHintArch = HttpContext.Current.Request.Headers["sec-ch-ua-arch"]?.ToLower() ?? string.Empty;
            var userAgentClientHintBitness = HttpContext.Current.Request.Headers["sec-ch-ua-bitness"]?.ToLower() ?? string.Empty;

            // A JSON object stored in the session under UAClientHints can override each header
            // value when it has a non-empty architecture or bitness property. Lowercasing the
            // whole string also lets keys such as Architecture or Bitness match.
            var userAgentClientHintJson = ((string)HttpContext.Current.Session["UAClientHints"])?.ToLower() ?? string.Empty;

            try
            {
                // An empty or malformed string makes JsonDocument.Parse throw a JsonException. The
                // catch below logs it and leaves the header values in place.
                var root = JsonDocument.Parse(userAgentClientHintJson).RootElement;
               
                if (root.TryGetProperty("architecture", out var architecture))
                {
                    userAgentClientHintArch = string.IsNullOrEmpty(architecture.ToString())
                        ? userAgentClientHintArch : architecture.ToString();
                }

                if (root.TryGetProperty("bitness", out var bitness))
                {
                    userAgentClientHintBitness = string.IsNullOrEmpty(bitness.ToString())
                        ? userAgentClientHintBitness : bitness.ToString();
                }

            }
            catch (JsonException  e)
            {
                // Invalid json
                PrxLog.WriteError("Invalid UACLIENTHINTS JSON: " + userAgentClientHintJson);
                PrxLog.WriteException(e);
            }

            // An x86 architecture means 64-bit unless the bitness is exactly 32. A bitness of 64,
            // or no bitness at all, gives x64.
            if(!string.IsNullOrEmpty(userAgentClientHintArch) &&
                (userAgentClientHintArch.Equals("\"x86\"") || userAgentClientHintArch.Equals("x86")))
            {
                if (!string.IsNullOrEmpty(userAgentClientHintBitness) &&  (userAgentClientHintBitness.Equals("\"32\"") || userAgentClientHintBitness.Equals("32")))
                    BrowserMachineArch = "32-bit (x86)";
                else
                {
                    BrowserMachineArch = "x64";
                }
                return;
            }

            // Any value starting with arm, such as arm or arm64, maps to Arm32 only when the
            // bitness is 32, and to Arm64 otherwise.
            if(!string.IsNullOrEmpty(userAgentClientHintArch) &&
               (userAgentClientHintArch.StartsWith("\"arm") || userAgentClientHintArch.StartsWith("arm")))
            {
                if (!string.IsNullOrEmpty(userAgentClientHintBitness) && (userAgentClientHintBitness.Equals("\"32\"") || userAgentClientHintBitness.Equals("32")))
                    BrowserMachineArch = "Arm32";
                else
                {
                    BrowserMachineArch = "Arm64";
                }
                return;
            }

            //if all else fails, blank = frontend will show not supported or unknown
            BrowserMachineArch = "";
        }


        /// <summary>
        /// private method ParseOS
        /// </summary>
        private void ParseOS()
        {
            // When the platform client hint is exactly android after lowercasing, the OS is set
            // from the user agent's android token and all the user agent OS checks below are
            // skipped.
            var secChUAPlatform = HttpContext.Current.Request.Headers["sec-ch-ua-platform"]?.ToLower() ?? string.Empty;

            if(secChUAPlatform.Equals("android"))
            {
                // For example, linux; android 13; pixel 7) is read from just after android up to
                // the earlier of ) or a semicolon, giving 13 with a leading space.
                BrowserOS = "Android " + GetSubString("android", 7, ")");
                BrowserOSType = "and";
                return;
            }

            // The specific Windows NT versions must come before the generic windows nt fallback,
            // which catches any other NT version.
            if (m_LcaseUA.Contains("windows 98"))
            {
                BrowserOS = "Windows 98";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 5.0"))
            {
                BrowserOS = "Windows 2000";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 5.1"))
            {
                BrowserOS = "Windows XP";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 5.2"))
            {
                BrowserOS = "Windows XP x64 or Windows Server 2003";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 6.0"))
            {
                BrowserOS = "Windows Vista or Windows Server 2008";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 6.1"))
            {
                BrowserOS = "Windows 7 or Windows Server 2008 R2";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 6.2"))
            {
                BrowserOS = "Windows 8 or Windows Server 2012";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 6.3"))
            {
                BrowserOS = "Windows 8.1 or Windows Server 2012 R2";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt 10.0"))
            {
                BrowserOS = "Windows 10 or Windows Server 2016 (or later)";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("windows nt"))
            {
                BrowserOS = "Windows";
                BrowserOSType = "win";
            }
            else if (m_LcaseUA.Contains("(x11; cros "))
            {
                // Reads what follows (x11; cros up to the next ) or semicolon.
                BrowserOS = "Chrome OS " + GetSubString("(x11; cros ", 11, ")");
                BrowserOSType = "chromeos";
            }
            else if (m_LcaseUA.Contains("android"))
            {
                // Android must be tested before linux, because Android user agents also carry
                // linux.
                BrowserOS = "Android " + GetSubString("android", 7, ")");
                BrowserOSType = "and";
            }
            else if (m_LcaseUA.Contains("samsungbrowser")) 
            {
                // different samsung browsers can have very different squences of tokens, so it simplifies
                // things to be able to look for android tokens directly
                var androidVer = GetSubString("android", 7, ")");
                // A Samsung user agent with no android token still ends up typed and, with an
                // empty version.
                BrowserOS = "Android " + androidVer;
                BrowserOSType = "and";
            }
            else if (m_LcaseUA.Contains("linux"))
            {
                // Linux is typed lin, which the Chrome, Firefox, Safari and edge rules in
                // SupportedBrowser all exclude.
                BrowserOS = "Linux " + GetSubString("linux", 5, ")");
                BrowserOSType = "lin";
            }
            else if (m_LcaseUA.Contains("iphone"))
            {
                // For example, cpu iphone os 17_0 like mac os x gives the text between the first "
                // os " and like, which is 17_0 followed by a space.
                BrowserOS = "iOS " + GetSubString(" os ", 4, "like");
                BrowserOSType = "ios";
            }
            else if (m_LcaseUA.Contains("ipod"))
            {
                BrowserOS = "iOS " + GetSubString(" os ", 4, "like");
                BrowserOSType = "ios";
            }
            else if (m_LcaseUA.Contains("ipad"))
            {
                BrowserOS = "iOS " + GetSubString(" os ", 4, "like");
                BrowserOSType = "ios";
            }
            else if (m_LcaseUA.Contains("crios/")) //we are on an iPad or iPhone using Chrome Webkit may not have os string
            {
                // Chrome and Edge on iOS are caught here only if no iphone, ipod or ipad token
                // appeared, and the OS version is left out.
                BrowserOS = "iOS";
                BrowserOSType = "ios";
            }
            else if (m_LcaseUA.Contains("edgios/")) //we are on an iPad or iPhone using Edge Webkit may not have os string
            {
                BrowserOS = "iOS";
                BrowserOSType = "ios";
            }
            else if (m_LcaseUA.Contains("macintosh"))
            {
                // Reads from after mac os x and its space up to ) or a semicolon. For example,
                // intel mac os x 10_15_7) gives 10_15_7, and Firefox-style 10.15; rv:... gives
                // 10.15.
                var macVer = GetSubString("mac os x", 9, ")");
                if (macVer.IndexOf(';') > 0)
                {
                    macVer = macVer.Substring(0, macVer.IndexOf(';'));
                }

                BrowserOS = "MAC OS X " + macVer;
                // In the underscore form, 10_15_7 splits into 10, 15 and 7, which sets major 10
                // and minor 15. A part that does not parse leaves its version at 0.
                if (macVer.IndexOf("_") != -1)
                {
                    var verSplit = macVer.Split('_');
                    if (verSplit != null && verSplit.Count() > 1)
                    {
                        var major = 0;
                        var minor = 0;
                        if (int.TryParse(verSplit[0].Trim(), out major))
                        {
                            MacMajorVersion = major;
                        }
                        if (int.TryParse(verSplit[1].Trim(), out minor))
                        {
                            MacMinorVersion = minor;
                        }
                    }
                }
                else if (macVer.IndexOf(".") != -1)
                {
                    // The dot form follows the same rule, so 10.15 gives major 10 and minor 15.
                    var verSplit = macVer.Split('.');
                    if (verSplit != null && verSplit.Count() > 1)
                    {
                        var major = 0;
                        var minor = 0;
                        if (int.TryParse(verSplit[0].Trim(), out major))
                        {
                            MacMajorVersion = major;
                        }
                        if (int.TryParse(verSplit[1].Trim(), out minor))
                        {
                            MacMinorVersion = minor;
                        }
                    }
                }

                // Typed mac even when no version parsed. In that case both numbers stay 0 and
                // every 10.15 check fails.
                BrowserOSType = "mac";
            }
            else
            {
                // Every path sets BrowserOSType, so later Equals calls on it never meet null.
                BrowserOS = "Unknown OS";
                BrowserOSType = "unknown";
            }
        }

        /// <summary>
        /// private method GetSubString
        /// </summary>
        /// <param name="key">Key to search string</param>
        /// <param name="skipChars">Offset to skip after key</param>
        /// <param name="prefix">Prefix to look for indicating where to stop looking</param>
        /// <returns>The string if found or empty string</returns>
        private string GetSubString(string key, int skipChars, string prefix)
        {
            // Uses the first occurrence of key. A missing key returns an empty string, so callers
            // that prepend a label such as Android still get the label on its own.
            var start = m_LcaseUA.IndexOf(key);
            if (start == -1)
            {
                return string.Empty;
            }
            // The result ends at the earlier of prefix or the next semicolon after the skipped
            // characters, or at the end of the string if neither is found. For example, key msie
            // with skip 5 and prefix ; on msie 10.0; windows nt gives 10.0.
            var end = m_LcaseUA.IndexOf(prefix, start + skipChars);
            var nextField = m_LcaseUA.IndexOf(";", start + skipChars);
            if (end == -1 || (nextField != -1 && nextField < end))
            {
                end = nextField;
            }
            if (end == -1)
            {
                end = m_LcaseUA.Length;
            }
            // The positions come from the lowercased copy, but the text is cut from UserAgent, so
            // the original casing is returned.
            return UserAgent.Substring(start + skipChars, end - (start + skipChars));
        }

        private int BrowserVersionNumber()
        {
            // Takes the part before the first dot, so 120.0.6099.109 gives 120 and 17.1 gives 17;
            // a version without dots is parsed whole. Null, empty or non-numeric text gives 0,
            // because TryParse sets its output to 0 when it fails.
            int ver = 0;
            if (!string.IsNullOrEmpty(BrowserVersionStr))
            {
                if (BrowserVersionStr.IndexOf(".") != -1)
                {
                    int.TryParse(BrowserVersionStr.Split('.')[0], out ver);
                }
                else
                {
                    int.TryParse(BrowserVersionStr, out ver);
                }
            }

            return ver;
        }

        // Added cache functionality to store ClickOnceSupport value while maintaining existing logic as default
        private static bool? _firefoxClickOnceSupport;

        /// <summary>
        /// private method FirefoxClickonceSupport
        /// </summary>
        /// <returns>true or false</returns>
        private static bool FirefoxClickonceSupport()
        {
            // The setting is read once per process and cached in a static field shared by all
            // instances, so later changes to the configuration are not picked up. Only the value 1
            // turns support on; a missing or different value caches false, and any exception makes
            // the method return false.
            var retValue = false;
            try
            {
                if (!_firefoxClickOnceSupport.HasValue)
                {
                    _firefoxClickOnceSupport = false;
                    var value = ConfigurationManager.AppSettings["FirefoxClickonceSupport"];
                    if (value != null)
                    {
                        var strValue = value;
                        if (!string.IsNullOrEmpty(strValue) &&
                            (strValue.Equals("1", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            _firefoxClickOnceSupport = true;
                        }
                    }
                }
                retValue = _firefoxClickOnceSupport.GetValueOrDefault();
            }
            catch (Exception)
            {
            }
            return retValue;
        }

        #endregion private methods
    } //end class BrowserInfo
} //end namespace Proxy.Entity.Common
