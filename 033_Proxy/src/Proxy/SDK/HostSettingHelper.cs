/*
 * Builds a HostSetting view model from a host's settings and status objects. Each value is copied
 * into a named, grouped setting item only where the caller's ProxyHostPermission flags allow it to
 * be read or say the host supports it. TranslateSettings walks the host's protocols, user-mode
 * profiles, extension tags and licenses. It uses TranslateProfile and TranslateDescriptor to turn
 * each nested SDK object into its entity form. Any exception raised inside the main body is logged
 * with its HRESULT and rethrown, so a caller gets either a finished result or an exception.
 */
using System;
using System.Runtime.InteropServices;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using ProxySDKv10;

namespace Proxy.SDK
{
    /// <summary>
    /// Generate host settings.
    /// </summary>
    public class HostSettingHelper : HelperBase
    {
        PrxSettingDataManager m_SettingnDataMgr;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HostSettingHelper()
        {
            m_SettingnDataMgr = new PrxSettingDataManager();
        }

        /// <summary>
        /// 转换host设置.
        /// </summary>
        /// <param name="settings">host设置</param>
        /// <param name="hostPermissions">host权限</param>
        /// <param name="status">host状态</param>
        /// <param name="locale">locale</param>
        /// <param name="m_Helper">helper</param>
        /// <param name="hostKey">hostkey</param>
        /// <param name="isTSTemplateMode">模板</param>
        /// <param name="dateTimeFormat">时间格式</param>
        /// <param name="timeFormat">时间格式</param>
        /// <returns>结果</returns>
        public HostSetting TranslateSettings(IProxyHostSettings settings, ProxyHostPermission hostPermissions, IProxyHostStatus status, string locale, CommonHelper m_Helper, string hostKey, bool isTSTemplateMode, string dateTimeFormat, string timeFormat)
        {
            // Each cast asks the same host settings object for a newer interface. If the object
            // does not implement one, the cast throws InvalidCastException here, before the try
            // block, so the catch below does not log that failure. The casts run even when the
            // permissions that would use settings2, settings3 or settings4 are off.
            var settings2 = (IProxyHostSettings2)settings;
            var settings3 = (IProxyHostSettings3)settings;
            var settings4 = (IProxyHostSettings4)settings;
            // status2 supplies only the evaluated station name; the plain status object supplies
            // every other status value.
            var status2 = (IProxyHostStatus2)status;

            HostSetting result = null;

            try
            {
                // The constructor receives the locale, permissions and date and time formats, so
                // the result carries them; every item below is attached to this one object.
                result = new HostSetting(locale, hostPermissions, dateTimeFormat, timeFormat);

                // Host Status
                result.Transience = status.transience;
                result.TSSessionId = status.sessionID;
                result.IsTSTemplateMode = isTSTemplateMode;
                // The host version is copied with no permission check, unlike the connection
                // status fields below.
                result.HostVersion = new HostStringSettingItem("hostVersion", HostSettingGroup.HostSettingGroupHostStatus, status.version);

                // Host services services setting
                var hostServices = hostPermissions.SupportHostServicesEnabled ? settings.hostServicesAllowed : default(HostServicesEnabledEnum);

                // Connection details and the file-transfer capability need
                // HostadminReadHostStatus. Without it ConnectedName stays null and the capability
                // is reported as false.
                if (hostPermissions.HostadminReadHostStatus)
                {
                    // Host Status
                    if (status.runState == HostState.stateRunningConnected)
                    {
                        // Address and name are joined with one space, so an address A and a name B
                        // give "A B". Any run state other than stateRunningConnected yields the
                        // literal "-1" instead.
                        result.ConnectedName = new HostStringSettingItem(
                            "connectedName",
                            HostSettingGroup.HostSettingGroupConnected,
                            $"{status.connectAddress} {status.connectName}");
                    }
                    else
                        result.ConnectedName = new HostStringSettingItem("connectedName", HostSettingGroup.HostSettingGroupConnected, "-1");

                    // Tests a single bit of the hostCaps mask: 0x40 or 0x41 gives true, while 0x3F
                    // gives false.
                    result.FileTransferCapabilityEnabled = (status.hostCaps & 64u) == 64u;
                }
                else
                {
                    result.FileTransferCapabilityEnabled = false;
                }

                // The PIN is read through settings3 only when SupportHostPIN is set; otherwise
                // HostPIN stays null.
                if (hostPermissions.SupportHostPIN)
                {
                    result.HostPIN = new HostStringSettingItem("hostPIN", HostSettingGroup.HostSettingGroupConnected, settings3.hostPIN);
                }

                // Everything up to the matching brace needs HostsettingsRead. Inside it, some
                // items are skipped when a feature is absent and stay null. Others are always
                // created but hold false or a fixed default, so callers must handle both shapes.
                if (hostPermissions.HostsettingsRead)
                {
                    // Local mode settings
                    result.StationName = new HostStringSettingItem("stationName", HostSettingGroup.HostSettingGroupLocalMode, settings.stationName);
                    result.StationNameEvaluated = new HostStringSettingItem("stationNameEvaluated", HostSettingGroup.HostSettingGroupLocalMode, status2.stationNameEvaluated);

                    if (!hostPermissions.SupportNoAppearance)
                    {
                        // SDK enum values are cast straight into the entity enums, so both enums
                        // must keep the same numeric values.
                        result.IdleAppearance = new WindowAppearanceSettingItem { Name = "idleAppearance", Group = HostSettingGroup.HostSettingGroupLocalMode, Value = (Common.Enums.WindowAppearance)settings.idleAppearance };
                        result.ConnectedAppearance = new WindowAppearanceSettingItem { Name = "connectedAppearance", Group = HostSettingGroup.HostSettingGroupLocalMode, Value = (Common.Enums.WindowAppearance)settings.connectedAppearance };
                    }

                    if (!hostPermissions.SupportNoBeep)
                    {
                        // The SDK exposes these flags as integers, and any nonzero value means
                        // true. BeepInterval takes the same beepEvery integer, so a host value of
                        // 30 gives BeepEvery true and BeepInterval 30.
                        result.BeepOnConnect = new HostBoolSettingItem("beepOnConnect", HostSettingGroup.HostSettingGroupLocalMode, settings.beepOnConnect != 0, locale);
                        result.BeepEvery = new HostBoolSettingItem("beepEvery", HostSettingGroup.HostSettingGroupLocalMode, settings.beepEvery != 0, locale);
                        result.BeepInterval = new HostIntSettingItem("beepInterval", HostSettingGroup.HostSettingGroupLocalMode, settings.beepEvery);
                    }

                    if (hostPermissions.SupportHostNotifications)
                    {
                        result.HostNotifications = new HostNotificationsSettingItem { Name = "hostNotifications", Group = HostSettingGroup.HostSettingGroupLocalMode, Value = (int)settings.hostNotifications };
                    }

                    // This item always exists. When SupportShowBugPanel is off, the host value is
                    // not read and false is stored.
                    result.ShowBugPanel = new HostBoolSettingItem("showBugPanel", HostSettingGroup.HostSettingGroupLocalMode, hostPermissions.SupportShowBugPanel ? settings.showBugPanel != 0 : false, locale);

                    // Both watermark booleans come from one flags field, each testing its own flag
                    // bit, so monitors and connection info can be on independently. Without
                    // SupportWatermarks, settings2 is not read and both are false.
                    result.WatermarkMonitors = new HostBoolSettingItem("hostConsoleWatermarks", HostSettingGroup.HostSettingGroupLocalMode, hostPermissions.SupportWatermarks ? (settings2.hostConsoleWatermark & HostConsoleWatermarkFlags.watermarkMonitors) != 0 : false, locale);
                    result.WatermarkConnections = new HostBoolSettingItem("hostConsoleWatermarks", HostSettingGroup.HostSettingGroupLocalMode, hostPermissions.SupportWatermarks ? (settings2.hostConsoleWatermark & HostConsoleWatermarkFlags.watermarkConnectionInfo) != 0 : false, locale);
                    // Without SupportWatermarkSettings, settings4 is not read, and size 48 and
                    // location 0 are used.
                    result.WatermarkSize = new HostWatermarkSizeSettingItem("hostWatermarkSize", HostSettingGroup.HostSettingGroupLocalMode, hostPermissions.SupportWatermarkSettings ? settings4.hostWatermarkSize : 48);
                    result.WatermarkLocation = new HostWatermarkLocationSettingItem("hostWatermarkLocation", HostSettingGroup.HostSettingGroupLocalMode, hostPermissions.SupportWatermarkSettings ? (int)settings4.hostWatermarkLocation : 0);

                    // Security settings
                    result.UseWindowsSecurity = new HostBoolSettingItem("useWindowsSecurity", HostSettingGroup.HostSettingGroupAuthentication, hostPermissions.SupportUseWindowsSecurity ? settings.useWindowsSecurity != 0 : false, locale);
                    // Only whether each password is set is exposed. The two secure-string items
                    // below are created with just a name and a group and are not filled from the
                    // host.
                    result.IsPasswordSet = new HostBoolSettingItem("isPasswordSet", HostSettingGroup.HostSettingGroupAuthentication, settings.isPasswordSet != 0, locale);
                    result.IsAdminPasswordSet = new HostBoolSettingItem("isAdminPasswordSet", HostSettingGroup.HostSettingGroupAuthentication, settings.isAdminPasswordSet != 0, locale);
                    result.RequireAdminPasword = new RequireAdminPaswordSettingItem { Name = "adminPasswordRequired", Group = HostSettingGroup.HostSettingGroupAuthentication, Value = (RequiredAdminPassword)settings.adminPasswordRequired };
                    result.AllowRemoteAdmin = new HostBoolSettingItem("allowRemoteAdmin", HostSettingGroup.HostSettingGroupAuthentication, settings.allowRemoteAdmin != 0, locale);
                    result.AdminPassword = new HostSecureStringSettingItem("adminPassword", HostSettingGroup.HostSettingGroupAuthentication);
                    result.SimplePassword = new HostSecureStringSettingItem("password", HostSettingGroup.HostSettingGroupAuthentication);

                    // Security settings
                    result.KeySuppression = new SuppressKeysSettingItem { Name = "keySuppression", Group = HostSettingGroup.HostSettingGroupSecurity, Value = (Common.Enums.SuppressKeys)settings.keySuppression };
                    result.BlankScreen = new BlankScreenSettingItem { Name = "blankScreen", Group = HostSettingGroup.HostSettingGroupSecurity, Value = (BlankScreen)settings.screenBlanking };
                    // Without SupportScreenBlankingSettings, settings4 is not read: the message
                    // becomes an empty string and the background falls back to 30720.
                    result.BlankScreenMessage = new HostStringSettingItem("hostBlankScreenMessage", HostSettingGroup.HostSettingGroupSecurity, hostPermissions.SupportScreenBlankingSettings ? settings4.hostBlankScreenMessage : string.Empty);
                    result.BlankScreenBackground = new HostBlankScreenBackgroundSettingItem("hostBlankScreenBackground", HostSettingGroup.HostSettingGroupSecurity, hostPermissions.SupportScreenBlankingSettings ? settings4.hostBlankScreenBackground : 30720);
                    result.LockWorkstationOnDisconnect = new HostBoolSettingItem("lockWorkstationOnDisconnect", HostSettingGroup.HostSettingGroupSecurity, settings.lockWorkstationOnDisconnect != 0, locale);
                    if (hostPermissions.SupportSensitiveToLockScreen)
                    {
                        // This item is placed in the Connection group although it sits among the
                        // security items.
                        result.SensitiveToLockScreen = new HostBoolSettingItem("sensitiveToLockScreen", HostSettingGroup.HostSettingGroupConnection, settings.sensitiveToLockScreen != 0, locale);
                    }

                    result.RebootComputerOnDisconnect = new HostBoolSettingItem("reboot", HostSettingGroup.HostSettingGroupSecurity, settings.reboot != 0, locale);
                    result.LogoutOnDisconnect = new HostBoolSettingItem("logoutOnDisconnect", HostSettingGroup.HostSettingGroupSecurity, settings.logoutOnDisconnect != 0, locale);
                    if (!hostPermissions.SupportNoAccess)
                    {
                        result.HostAccess = new HostAccessSettingItem { Name = "access", Group = HostSettingGroup.HostSettingGroupConnection, Value = (Common.Enums.HostAccess)settings.access };
                    }

                    result.HostConnectionPermission = new PermissionSettingItem { Name = "permission", Group = HostSettingGroup.HostSettingGroupConnection, Value = (Common.Enums.HostPermission)settings.permission };
                    // Inside this branch, hostServices always holds the host's hostServicesAllowed
                    // value, because the same permission flag chose it earlier. The item carries
                    // both that allowed set and the current enabled value.
                    if (hostPermissions.SupportHostServicesEnabled)
                        result.HostServicesEnabled = new HostServicesEnabledItem() { Name = "hostServicesEnabled", Group = HostSettingGroup.HostSettingGroupConnection, Value = settings.hostServicesEnabled, HostServiesAllowed = hostServices, BrowserLocale = locale };

                    // accessTimes is cast to a byte array as received. The cast throws if the host
                    // returns any other type, and the catch below logs and rethrows it; a null
                    // value stays null.
                    if (!hostPermissions.SupportNoAccessTimes)
                        result.AccessTimesBytes = (byte[])settings.accessTimes;

                    result.GrantTime = new HostIntSettingItem("grantTime", HostSettingGroup.HostSettingGroupConnection, settings.grantTime);
                    result.RequestTime = new HostIntSettingItem("requestTime", HostSettingGroup.HostSettingGroupConnection, settings.requestTime);

                    result.AccessControlPanel = new HostBoolSettingItem("accessControlPanel", HostSettingGroup.HostSettingGroupConnection, settings.accessControlPanel != 0, locale);
                    if (hostPermissions.SupportLockWorkstationOnDefault)
                    {
                        result.LockWorkstationOnDefault = new HostBoolSettingItem("lockWorkstationOnDefault", HostSettingGroup.HostSettingGroupConnection, settings.lockWorkstationOnDefault != 0, locale);
                    }

                    // Visual effect settings
                    result.ManageVisualEffects = new ManageVisualEffectsSettingItem { Name = "manageVisualEffects", Group = HostSettingGroup.HostSettingGroupPerformance, Value = (Common.Enums.ManageVisualEffectsMode)settings.manageVisualEffects };
                    result.VisualEffects = new VisualEffectsFlagsSettingItem { Name = "visualEffects", Group = HostSettingGroup.HostSettingGroupPerformance, Value = (Common.Enums.VisualEffectsFlags)settings.visualEffects };
                    // Whether the Aero Glass option is offered comes from permissions, not from
                    // the host settings.
                    result.VisualEffects.SupportAeroGlass = hostPermissions.SupportDisableAeroGlass;

                    // Protocols
                    foreach (IProxyProtocolDescriptor protocol in settings.getProtocols())
                    {
                        switch (protocol.protocolName)
                        {
                            case "IP":
                                // The IP descriptor fills UDPProtocol, and its address
                                // restrictions follow SupportAddressRestrictionsIP.
                                result.UDPProtocol = new HostProtocolSettingItem { Name = protocol.protocolName, Group = HostSettingGroup.HostSettingGroupProtocols, Value = TranslateDescriptor(protocol, locale, hostPermissions.SupportAddressRestrictionsIP, isTSTemplateMode, status.transience) };
                                break;

                            case "IPX":
                                // IPX is dropped when SupportDropProtocolIPX is set. When it is
                                // kept, it never carries address restrictions, because false is
                                // passed.
                                if (!hostPermissions.SupportDropProtocolIPX)
                                    result.IPXProtocol = new HostProtocolSettingItem { Name = protocol.protocolName, Group = HostSettingGroup.HostSettingGroupProtocols, Value = TranslateDescriptor(protocol, locale, false, isTSTemplateMode, status.transience) };
                                break;

                            case "TCP":
                                result.TCPProtocol = new HostProtocolSettingItem { Name = protocol.protocolName, Group = HostSettingGroup.HostSettingGroupProtocols, Value = TranslateDescriptor(protocol, locale, hostPermissions.SupportAddressRestrictionsTCP, isTSTemplateMode, status.transience) };
                                break;
                        }
                    }

                    // Encryption settings
                    if (!hostPermissions.SupportNoConfigureEncryption)
                    {
                        // The on/off flag and both cipher lists are passed through as the host
                        // returns them.
                        result.UseEncryption = new EncryptionSettingItem("useEncryption", HostSettingGroup.HostSettingGroupProtocols, settings.useEncryption != 0, settings.supportedCiphers, settings.preferredCiphers, locale);
                    }

                    // ConnectByGatewayOnly is always set under HostsettingsRead;
                    // ConfigByGatewayOnly is set only when SupportConfigByGateway is on.
                    result.ConnectByGatewayOnly = new HostBoolSettingItem("connectByGateway", HostSettingGroup.HostSettingGroupGateways, settings.connectByGateway != 0, locale);
                    if (hostPermissions.SupportConfigByGateway)
                    {
                        result.ConfigByGatewayOnly = new HostBoolSettingItem("configByGateway", HostSettingGroup.HostSettingGroupGateways, settings.configByGateway != 0, locale);
                    }
                }

                // The diagnostics and gateway-config items start as empty collections, and this
                // method adds nothing to them. A non-null, empty value only shows that reading was
                // permitted.
                if (hostPermissions.HostsettingsReadConfiguration)
                {
                    result.HostDiagnoticsItem = new HostDiagnoticsItem { Name = "diagnostics", Group = HostSettingGroup.HostStatusDiagnosticSoftware, Value = new DiagnoticsItemCollection() };
                }

                if (hostPermissions.HostsettingsReadGatewayConfigs)
                {
                    result.GatewayConfigs = new GatewayConfigsItem { Name = "gatewayConfigs", Group = HostSettingGroup.HostSettingGroupGateways, Value = new GatewayConfigCollection() };
                }

                // In template mode the host's workstationID is not read; the value is "w="
                // followed by the text of Guid.Empty.
                if (isTSTemplateMode)
                {
                    result.WorkstationID = new HostStringSettingItem("workstationID", HostSettingGroup.HostSettingGroupGateways, "w=" + Guid.Empty.ToString());
                }
                else
                {
                    // Reading workstationID can throw. Instead of failing the whole translation,
                    // the ID is rebuilt from hostKey when it starts with "w=", compared
                    // case-insensitively under the current culture.
                    try
                    {
                        result.WorkstationID = new HostStringSettingItem("workstationID", HostSettingGroup.HostSettingGroupGateways, settings.workstationID);
                    }
                    catch (Exception)
                    {
                        if (!string.IsNullOrEmpty(hostKey) && hostKey.StartsWith("w=", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Writes the prefix in lower case and upper-cases the rest, so
                            // "W=ab12" becomes "w=AB12". Any other hostKey, including null or
                            // empty, yields an empty ID.
                            result.WorkstationID = new HostStringSettingItem("workstationID", HostSettingGroup.HostSettingGroupGateways, "w=" + hostKey.Substring(2).ToUpper());
                        }
                        else
                        {
                            result.WorkstationID = new HostStringSettingItem("workstationID", HostSettingGroup.HostSettingGroupGateways, string.Empty);
                        }
                    }
                }

                // Screen-capture and kernel-mode items also need HostsettingsRead.
                if (hostPermissions.HostsettingsRead)
                {
                    // With user-mode profiles, PreferUserMode is read from the host only if kernel
                    // mode is also supported, and otherwise stays null. Without profiles it is
                    // always set, to the SupportUserModeScreenCapture permission itself rather
                    // than to a host value.
                    if (hostPermissions.SupportUserModeProfiles)
                    {
                        if (hostPermissions.SupportKernelMode)
                        {
                            result.PreferUserMode = new HostBoolSettingItem("preferUserMode", HostSettingGroup.HostSettingGroupScreenCapture, settings.preferUserMode != 0, locale);
                        }

                        result.CurrentUserModeProfile = new HostProfileSettingItem { Name = "currentUserModeProfile", Group = HostSettingGroup.HostSettingGroupScreenCapture, Value = TranslateProfile(settings.currentUserModeProfile) };

                        // Each host profile goes through TranslateProfile into a new collection,
                        // in the order the enumeration yields them.
                        var profiles = settings.getUserModeProfiles();
                        var modeProfiles = new HostUserModeProfileCollection();
                        foreach (IProxyUserModeProfile profile in profiles)
                        {
                            modeProfiles.Add(TranslateProfile(profile));
                        }

                        result.UserModeProfiles = modeProfiles;
                    }
                    else
                    {
                        result.PreferUserMode = new HostBoolSettingItem("preferUserMode", HostSettingGroup.HostSettingGroupScreenCapture, hostPermissions.SupportUserModeScreenCapture, locale);
                    }

                    // Both items need SupportKernelMode and SupportKernelModeVersionCheck
                    // together; otherwise AllowKernelMode and AttachAtStartup stay null.
                    if (hostPermissions.SupportKernelMode && hostPermissions.SupportKernelModeVersionCheck)
                    {
                        result.AllowKernelMode = new HostBoolSettingItem("allowKernelMode", HostSettingGroup.HostSettingGroupScreenCapture, settings.allowKernelMode != 0, locale);
                        result.AttachAtStartup = new HostBoolSettingItem("attachAtStartup", HostSettingGroup.HostSettingGroupScreenCapture, settings.attachAtStartup != 0, locale);
                    }

                    // Without SupportKernelModeAdvSettings the host is not asked, and both items
                    // exist with value 0.
                    if (hostPermissions.SupportKernelModeAdvSettings)
                    {
                        result.KernelmodeWaitTimeoutMS = new HostIntSettingItem("kernelmodeWaitTimeoutMS", HostSettingGroup.HostSettingGroupConnection, settings.kernelmodeWaitTimeoutMS);
                        result.KernelmodeRingBufferSizeKB = new HostIntSettingItem("kernelmodeRingBufferSizeKB", HostSettingGroup.HostSettingGroupConnection, settings.kernelmodeRingBufferSizeKB);
                    }
                    else
                    {
                        result.KernelmodeWaitTimeoutMS = new HostIntSettingItem("kernelmodeWaitTimeoutMS", HostSettingGroup.HostSettingGroupConnection, 0);
                        result.KernelmodeRingBufferSizeKB = new HostIntSettingItem("kernelmodeRingBufferSizeKB", HostSettingGroup.HostSettingGroupConnection, 0);
                    }
                }

                // Terminal-services data is read only outside template mode and when the settings
                // indexer reports supportTSSettings as nonzero. Otherwise the support flag is
                // false, the count is 0 and CitrixDesktopOnly is false, so all three are always
                // set.
                if (!isTSTemplateMode && settings[SupportedSettings.supportTSSettings] != 0)
                {
                    var summary = settings.licenseSummary;
                    // The count is the result of checkCapability(69) on the license summary,
                    // stored as returned.
                    var count = summary.checkCapability(69);
                    result.CitrixLicenseCount = count;
                    result.IsTSSettingSupported = true;

                    if (hostPermissions.HostsettingsRead)
                    {
                        // CitrixDesktopOnly is read from the host only with HostsettingsRead;
                        // without it the item still exists with value false.
                        result.CitrixDesktopOnly = new HostBoolSettingItem("citrixDesktopOnly", HostSettingGroup.HostSettingGroupTerminalServices, settings.citrixDesktopOnly != 0, locale);
                    }
                    else
                    {
                        result.CitrixDesktopOnly = new HostBoolSettingItem("citrixDesktopOnly", HostSettingGroup.HostSettingGroupTerminalServices, false, locale);
                    }
                }
                else
                {
                    result.IsTSSettingSupported = false;
                    result.CitrixLicenseCount = 0;
                    result.CitrixDesktopOnly = new HostBoolSettingItem("citrixDesktopOnly", HostSettingGroup.HostSettingGroupTerminalServices, false, locale);
                }

                // Extension tags need both the support flag and the read-write permission. Each
                // name/value pair is copied into a new ProxyNamedValue in enumeration order.
                if (hostPermissions.SupportExtensionTags && hostPermissions.HostsettingsReadWriteExtensionTags)
                {
                    var extensionTagsEdit = settings.extensiontags;
                    var extensionTagsCollection = new ProxyNamedValueCollection();
                    foreach (IProxyNamedValue nv in extensionTagsEdit)
                    {
                        extensionTagsCollection.Add(new ProxyNamedValue(nv.name, nv.value));
                    }

                    result.ExtensionTags = new ExtensionTagsItem { Name = "extensiontags", Group = HostSettingGroup.HostSettingGroupExtensionTags, Value = extensionTagsCollection };
                }

                // License data is skipped when SupportNoLicense is set. The validity and trial
                // fields are filled whenever this block runs, but the key list needs
                // HostsettingsReadLicenses and otherwise keeps HostLicense's default.
                if (!hostPermissions.SupportNoLicense)
                {
                    var licenseSummary = settings.licenseSummary;
                    var license = new HostLicense
                    {
                        IsLicenseValid = licenseSummary.isLicenseValid != 0,
                        IsTrialLicense = licenseSummary.isTrialLicense != 0,
                        TrialInfo = licenseSummary.trialInfo
                    };

                    if (hostPermissions.HostsettingsReadLicenses)
                    {
                        var licenses = new ProxyLicenseKeyCollection();
                        foreach (IProxyLicense nv in licenseSummary.getLicenses())
                        {
                            // Each key is stored in plain text beside an MD5 hash computed by
                            // CommonHelper, and RemovePermission starts as an empty string.
                            licenses.Add(new ProxyLicenseKey { ProxyKeyHash = m_Helper.GetMd5Hash(nv.license), ProxyKey = nv.license, Description = nv.description, RemovePermission = string.Empty });
                        }

                        license.LicenseKeys = licenses;
                    }

                    result.HostLicenses = new HostLicenseItem { Name = "licenses", Group = HostSettingGroup.HostSettingGroupLicenses, Value = license };
                }
            }
            catch (Exception ex)
            {
                // Marshal.GetHRForException maps the exception to an HRESULT, which also selects
                // the error info fetched through GatewayHelper. The wrapped exception is logged,
                // then the caught exception is thrown again.
                var errorCode = Marshal.GetHRForException(ex);
                PrxLog.WriteException(new ProxySDKException("Exception while reading host setting(s). ", ex, errorCode, GatewayHelper.GetProxyErrorInfo(errorCode)));
                throw ex;
            }

            // This line is reached only when no exception escaped, so result is never null here.
            return result;
        }


        /// <summary>
        /// Copies a profile field by field. fgPollingFrequency feeds FpPollingFrequency, and
        /// imageType is cast to the entity ImageType enum, so both enums must keep the same numeric
        /// values.
        /// </summary>
        private HostUserModeProfile TranslateProfile(IProxyUserModeProfile profile)
        {
            return new HostUserModeProfile
            {
                ProfileId = profile.profileKey,
                GatewayBandWidthLimit = profile.bandwidthLimit,
                BgPollingFrequency = profile.bgPollingFrequency,
                CaptureFrequency = profile.captureFrequency,
                Description = profile.description,
                FpPollingFrequency = profile.fgPollingFrequency,
                ImageType = (ImageType)profile.imageType,
                ImageQuality = profile.imageQuality
            };
        }

        /// <summary>
        ///获取证书数据
        /// </summary>
        /// <param name="data">证书</param>
        /// <param name="certError">错误信息</param>
        /// <returns>结果</returns>
        public GatewayStats GetCertificateData(byte[] data, IProxyCertError certError = null)
        {
            // Delegates to GenerateCertificateData from HelperBase, passing data and certError
            // through unchanged; certError defaults to null.
            return GenerateCertificateData(data, certError);
        }

        /// <summary>
        /// Every descriptor carries the protocol's address, port and enabled data plus the caller's
        /// transience, template flag and locale. Access mode, restriction lists and status are
        /// filled only when supportRestrictions is true; otherwise they keep their defaults.
        /// </summary>
        private HostProtocolDescriptor TranslateDescriptor(IProxyProtocolDescriptor protocol, string locale, bool supportRestrictions, bool templateMode, int transience)
        {
            var descriptor = new HostProtocolDescriptor();

            descriptor.Transience = transience;
            descriptor.IsTSTemplateMode = templateMode;
            descriptor.BrowserLocale = locale;
            descriptor.ActualPort = protocol.actualPort;
            descriptor.FullAddress = protocol.fullAddress;
            // The SDK reports isEnabled as an integer; any nonzero value means enabled.
            descriptor.IsEnabled = protocol.isEnabled != 0;
            descriptor.Port = protocol.port;
            descriptor.PrimaryAddress = protocol.primaryAddress;
            descriptor.ProtocolName = protocol.protocolName;

            if (supportRestrictions)
            {
                descriptor.HostAccessMode = protocol.serverAccessMode;
                // The Orig fields start equal to the current ones, so each pair holds the value as
                // read from the host.
                descriptor.HostAccessModeOrig = protocol.serverAccessMode;
                descriptor.HostRestrictionsList = protocol.serverRestrictions;
                descriptor.HostRestrictionsListOrig = protocol.serverRestrictions;
                // Only one of the granted and denied lists receives the restriction text, chosen
                // by access mode. In AccessModeGrant, Granted holds it and Denied is null; in
                // AccessModeDeny it is the reverse; in any other mode both are null.
                descriptor.HostRestrictionsListGranted = descriptor.HostAccessMode == (int)AccessMode.AccessModeGrant ? protocol.serverRestrictions : null;
                descriptor.HostRestrictionsListDenied = descriptor.HostAccessMode == (int)AccessMode.AccessModeDeny ? protocol.serverRestrictions : null;

                descriptor.Status = protocol.status;
            }

            return descriptor;
        }
    }
}
