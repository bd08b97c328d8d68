using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using ProxySDKv10;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// A titled list of description/value rows (certificate details, gateway statistics, browser
    /// compatibility).
    /// </summary>
    public class GatewayStats : ProxyWebBase
    {
        public bool DisplayHeader { get; set; }
        public string Header { get; set; }
        public GatewayStatsItemCollection Items { get; set; }
    }

    public class GatewayStatsItem : ProxyWebBase
    {
        public string SettingDescription { get; set; }
        public string SettingValue { get; set; }
        public int SettingSortOrder { get; set; }
    }

    public class GatewayStatsItemCollection : ProxyCollectionBase<GatewayStatsItem>
    {
    }

    /// <summary>
    /// The notes and rows the browser compatibility page shows for the requesting browser.
    /// </summary>
    public class BrowserCompatibility : ProxyWebBase
    {
        public string ProductName { get; set; }
        public string BrandName { get; set; }
        public string DisplayFieldset { get; set; }
        public bool ClickOnceReady { get; set; }
        public bool DisplayNote1 { get; set; }
        public bool DisplayNote2 { get; set; }
        public bool DisplayNote3 { get; set; }
        public bool DisplayNote4 { get; set; }
        public bool DisplayNote5 { get; set; }
        public bool DisplayNote6 { get; set; }
        public bool DisplayNote7 { get; set; }
        public bool DisplayNote8 { get; set; }
        public bool PlatformSupportsNativeHost { get; set; }
        public bool PlatformSupportsNativeMaster { get; set; }
        public GatewayStatsItemCollection Items { get; set; }
    }

    /// <summary>
    /// Listener (gateway) or protocol (host) settings of one network protocol.
    /// </summary>
    public abstract class ProtocolDescriptor : ProxyWebBase
    {
        public string BrowserLocale { get; set; }
        public string ProtocolName { get; set; }
        public bool IsEnabled { get; set; }
        public int Port { get; set; }
        public int ActualPort { get; set; }
        public string PrimaryAddress { get; set; }
        public string FullAddress { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// "Disabled", or the listening address (all addresses when none is set) and port.
        /// </summary>
        public string PrimaryAddressDisplay
        {
            get
            {
                if (!IsEnabled)
                {
                    return "Disabled";
                }
                return (string.IsNullOrEmpty(PrimaryAddress) ? "All addresses" : PrimaryAddress) + ", port " + Port;
            }
        }
    }

    public class GatewayProtocolDescriptor : ProtocolDescriptor
    {
        public string StartupPort { get; set; }
        public int ServerAccessMode { get; set; }
        public int ServerAccessModeOrig { get; set; }
        public int ServerAccessModeHost { get; set; }
        public int ServerAccessModeHostOrig { get; set; }
        public string ServerRestrictionsList { get; set; }
        public string ServerRestrictionsListOrig { get; set; }
        public string ServerRestrictionsListGranted { get; set; }
        public string ServerRestrictionsListDenied { get; set; }
        public string ServerRestrictionsHostList { get; set; }
        public string ServerRestrictionsHostListOrig { get; set; }
        public string ServerRestrictionsHostListGranted { get; set; }
        public string ServerRestrictionsHostListDenied { get; set; }
        public string AddressBindingList { get; set; }
        public string AllLocalIpAddressesList { get; set; }
    }

    public class HostProtocolDescriptor : ProtocolDescriptor
    {
        public int Transience { get; set; }
        public bool IsTSTemplateMode { get; set; }
        public int HostAccessMode { get; set; }
        public int HostAccessModeOrig { get; set; }
        public string HostRestrictionsList { get; set; }
        public string HostRestrictionsListOrig { get; set; }
        public string HostRestrictionsListGranted { get; set; }
        public string HostRestrictionsListDenied { get; set; }
    }

    /// <summary>
    /// A screen capture profile as the gateway keeps it.
    /// </summary>
    public class GatewayUserModeProfile : ProxyWebBase
    {
        public string ProfileId { get; set; }
        public string Description { get; set; }
        public int GatewayBandWidthLimit { get; set; }
        public int BgPollingFrequency { get; set; }
        public int FgPollingFrequency { get; set; }
        public int CaptureFrequency { get; set; }
        public int ImageQuality { get; set; }
        public UserModeImageType ImageType { get; set; }
        public string BrowserLocale { get; set; }

        public string DescriptionDisplay => "0".Equals(ProfileId)
            ? LocalizeManager.Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale)
            : Description;

        public string ToJson()
        {
            return new JObject
            {
                ["profileKey"] = ProfileId,
                ["description"] = Description,
                ["bandwidthLimit"] = GatewayBandWidthLimit,
                ["bgPollingFrequency"] = BgPollingFrequency,
                ["fgPollingFrequency"] = FgPollingFrequency,
                ["captureFrequency"] = CaptureFrequency,
                ["imageQuality"] = ImageQuality,
                ["imageType"] = (int)ImageType,
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static GatewayUserModeProfile FromJson(string json)
        {
            JObject o = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
            return new GatewayUserModeProfile
            {
                ProfileId = (string)o["profileKey"] ?? "0",
                Description = (string)o["description"],
                GatewayBandWidthLimit = (int?)o["bandwidthLimit"] ?? 0,
                BgPollingFrequency = (int?)o["bgPollingFrequency"] ?? 0,
                FgPollingFrequency = (int?)o["fgPollingFrequency"] ?? 0,
                CaptureFrequency = (int?)o["captureFrequency"] ?? 0,
                ImageQuality = (int?)o["imageQuality"] ?? 0,
                ImageType = (UserModeImageType)((int?)o["imageType"] ?? 0),
            };
        }
    }

    public class GatewayUserModeProfileCollection : ProxyCollectionBase<GatewayUserModeProfile>
    {
    }

    /// <summary>
    /// A cron-like schedule: each field lists the hours, minutes, days or months it runs at.
    /// </summary>
    public class GatewaySchedule : ProxyWebBase
    {
        public string Hours { get; set; }
        public string Minutes { get; set; }
        public string DaysOfMonth { get; set; }
        public string DaysOfWeek { get; set; }
        public string Months { get; set; }
        public string BrowserLocale { get; set; }
        public bool Editable { get; set; }

        /// <summary>
        /// The fields that are set, e.g. "Hours: 2; Minutes: 30".
        /// </summary>
        public string DisplaySchedule
        {
            get
            {
                var parts = new List<string>();
                Add(parts, "Months", Months);
                Add(parts, "Days of month", DaysOfMonth);
                Add(parts, "Days of week", DaysOfWeek);
                Add(parts, "Hours", Hours);
                Add(parts, "Minutes", Minutes);
                return parts.Count == 0 ? "Not scheduled" : string.Join("; ", parts);
            }
        }

        private static void Add(List<string> parts, string label, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                parts.Add(label + ": " + value);
            }
        }
    }

    public class GatewayPollSchedule : ProxyWebBase
    {
        public string Key { get; set; }
        public string Protocol { get; set; }
        public string Address { get; set; }
        public int Running { get; set; }
        public string RunningAddress { get; set; }
        public string BrowserLocale { get; set; }
        public GatewaySchedule PollSchedule { get; set; }
    }

    public class GatewayPollScheduleCollection : ProxyCollectionBase<GatewayPollSchedule>
    {
    }

    /// <summary>
    /// One gateway that a host reports to.
    /// </summary>
    public class GatewayConfig : ProxyWebBase
    {
        public string GatewayKey { get; set; }
        public string GatewayGUID { get; set; }
        public string GatewayDisplayName { get; set; }
        public string GatewayStationSpecifier { get; set; }
        public string GatewayProtocol { get; set; }
        public string GatewayNetworkAddress { get; set; }
        public string GatewayStatusReportingProtocol { get; set; }
        public string GatewayAuthenticatedIdentity { get; set; }
        public string GatewaySharedSecret { get; set; }
        public ProxySDKv10.GatewayConfigControlMode GatewayControlMode { get; set; }
        public ProxySDKv10.GatewayConfigSecurityModel GatewaySecurityModel { get; set; }
        public int GatewayOrdinal { get; set; }
        public int GatewayIsConnectionActive { get; set; }
        public int GatewayIsControlConnection { get; set; }
        public int GatewayIsDuplicate { get; set; }
        public int? GatewayWasControlConnection { get; set; }
        public int GatewayLastStatus { get; set; }
        public string GatewayLastStatusStr { get; set; }
        public DateTime GatewayLastConnect { get; set; }
        public DateTime GatewayLastUpdate { get; set; }
        public ProxyCertError ProxyCertError { get; set; }
        public DataState DataState { get; set; }
        public bool IsTSTemplateMode { get; set; }
        public bool SupportNoUDP { get; set; }
        public bool SupportTLSSecurityModel { get; set; }
        public bool GatewayConfigsEditable { get; set; }
        public string DateTimeFormat { get; set; }
        public string TimeFormat { get; set; }

        public string GatewayProtocolDisplay => ProxyUtils.GetProtocol(GatewayProtocol);
        public string GatewayNetworkAddressDisplay => string.IsNullOrEmpty(GatewayNetworkAddress) ? string.Empty : " (" + GatewayNetworkAddress + ")";
        public string GatewayLastStatusDisplay => string.IsNullOrEmpty(GatewayLastStatusStr) ? string.Empty : "(" + GatewayLastStatusStr + ")";
    }

    public class GatewayConfigCollection : ProxyCollectionBase<GatewayConfig>
    {
    }

    /// <summary>
    /// A certificate that failed validation on a gateway connection, and what to do about it.
    /// </summary>
    public class ProxyCertError : ProxyWebBase
    {
        public string GatewayName { get; set; }
        public string GatewayKey { get; set; }
        public string Locale { get; set; }
        public string CertName { get; set; }
        public byte[] CertData { get; set; }
        public byte[] CertThumbprint { get; set; }
        public int Encoding { get; set; }
        public int CertAction { get; set; }
        public int CertErrorCode { get; set; }
        public string CertErrorDescription { get; set; }
        public GatewayStats CertificateData { get; set; }
    }

    public class HostLicense : ProxyWebBase
    {
        public bool IsLicenseValid { get; set; }
        public bool IsTrialLicense { get; set; }
        public string TrialInfo { get; set; }
        public ProxyLicenseKeyCollection LicenseKeys { get; set; }
    }

    /// <summary>
    /// The gateway's licence state as its licence summary reports it, with the limits and the
    /// current use that the caller reads from it.
    /// </summary>
    public class GatewayLicense : HostLicense
    {
        public GatewayLicense(IProxyLicenseSummary licenseSummary)
        {
            IsLicenseValid = licenseSummary.isLicenseValid != 0;
            IsTrialLicense = licenseSummary.isTrialLicense != 0;
            TrialInfo = licenseSummary.trialInfo;
        }

        public bool SupportMTMode { get; set; }
        public int MaxManagedHostsCount { get; set; }
        public int MaxManagedHostsTSCount { get; set; }
        public int MaxManagedHostsHDCount { get; set; }
        public int MaxManagedHostsVDICount { get; set; }
        public int MaxConcurrentAdminsCount { get; set; }
        public int MaxConcurrentMastersCount { get; set; }
        public int MaxConcurrentPersonalUsersCount { get; set; }
        public int MaxConcurrentGlobalUsersCount { get; set; }
        public int MaxConcurrentSubAdminsCount { get; set; }
        public int MaxSubscriptionsCount { get; set; }
        public int CurrentSubscriptionsCount { get; set; }
        public string CurrentManagedHosts { get; set; }
        public string CurrentManagedHostsTS { get; set; }
        public string CurrentManagedHostsHDSession { get; set; }
        public string CurrentManagedHostsVDI { get; set; }
        public string CurrentManagedHostsHDPinned { get; set; }
        public string CurrentManagedHostsMobile { get; set; }
        public string CurrentConcurrentAdmins { get; set; }
        public string CurrentConcurrentMasters { get; set; }
        public string CurrentConcurrentUsers { get; set; }
        public string CurrentConcurrentLimitedAdmins { get; set; }
        public string CurrentConcurrentGlobalUsers { get; set; }
        public string CurrentConcurrentSubAdmins { get; set; }
    }

    public class ProxyLicenseKey : ProxyWebBase
    {
        public string ProxyKey { get; set; }
        public string ProxyKeyHash { get; set; }
        public string Description { get; set; }
        public string RemovePermission { get; set; }
    }

    public class ProxyLicenseKeyCollection : ProxyCollectionBase<ProxyLicenseKey>
    {
    }

    public class DiagnoticsItem : ProxyWebBase
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class DiagnoticsItemCollection : ProxyCollectionBase<DiagnoticsItem>
    {
    }

    /// <summary>
    /// One system information report of a gateway or host.
    /// </summary>
    public class ProxySysInfo : ProxyWebBase
    {
        public string FileName { get; set; }
        public Proxy.Common.Enums.HostReportType ReportType { get; set; }
        public int SizeBytes { get; set; }
        public int Status { get; set; }
        public DateTime Generated { get; set; }
        public string DateTimeFormat { get; set; }
    }

    public class ProxySysInfoCollection : ProxyCollectionBase<ProxySysInfo>
    {
    }

    public enum HostConnectedState
    {
        NotConnected,
        Connecting,
        Connected,
        ConnectError,
        Disconnecting,
    }

    public enum GateWayConnectedState
    {
        NotConnected,
        Connecting,
        Connected,
        ConnectError,
        Disconnecting,
    }
}
