/*
 * Declares the .NET view of a set of COM types: dispatch interfaces for a user-mode capture
 * profile, a collection of such profiles and a read-only version record. It also declares
 * enumerations of setting identifiers, modes and bit flags, and delegate signatures for gateway
 * and host event callbacks. Every type carries TypeIdentifier, so the runtime matches it to an
 * equivalent type by GUID, or by scope and name, rather than by assembly identity. Profiles come
 * out of the collection through foreach or Item, and a profile's imageType property takes a
 * UserModeImageType value. No state is kept here; each property access or call is dispatched to
 * the COM object behind the interface.
 */
namespace ProxySDKv10
{

    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interfaces use the parameterless TypeIdentifier form, which takes the type's identity from
    /// the Guid attribute below, so changing that GUID breaks equivalence with the matching COM
    /// interface. ComImport marks the interface as an existing COM interface rather than one
    /// defined by .NET.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier()]
    [Guid("F6323454-2910-11E2-A0AC-005056C00008")]
    [ComImport()]
    public interface IProxyUserModeProfile
    {

        /// <summary>
        /// profileKey uses dispatch id 99, while the other properties run from 1 through 7.
        /// Late-bound callers reach it by that id, so the id on the property and the ids on its
        /// accessors must stay equal.
        /// </summary>
        [System.Runtime.InteropServices.DispId(99)]
        string profileKey
        {
            // The getter's BSTR is converted to a managed string. The setter has no MarshalAs of
            // its own and relies on the default string marshaling for COM interface members, which
            // is also BSTR.
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(99)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(99)]
            set;
        }
        [System.Runtime.InteropServices.DispId(1)]
        string description
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            set;
        }
        /// <summary>
        /// An enum crosses the interop boundary as its underlying int, so a value with no named
        /// member, such as 0, is passed through as-is rather than rejected at this layer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        ProxySDKv10.UserModeImageType imageType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            set;
        }
        /// <summary>
        /// imageQuality and the frequency and bandwidth properties are plain 32-bit ints; this
        /// declaration states no range or unit for any of them.
        /// </summary>
        [System.Runtime.InteropServices.DispId(3)]
        int imageQuality
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            set;
        }
        [System.Runtime.InteropServices.DispId(4)]
        int fgPollingFrequency
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            set;
        }
        [System.Runtime.InteropServices.DispId(5)]
        int bgPollingFrequency
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            set;
        }
        [System.Runtime.InteropServices.DispId(6)]
        int captureFrequency
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            set;
        }
        [System.Runtime.InteropServices.DispId(7)]
        int bandwidthLimit
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            set;
        }
    }

    /// <summary>
    /// DefaultMember("Item") lets late-bound and VB-style callers write profiles(i) for
    /// profiles.Item(i). Deriving from IEnumerable lets C# foreach walk the collection.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier()]
    [Guid("F6323456-2910-11E2-A0AC-005056C00008")]
    [ComImport()]
    [System.Reflection.DefaultMember("Item")]
    public interface IProxyUserModeProfiles : System.Collections.IEnumerable
    {


        /// <summary>
        /// Dispatch id -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the
        /// IEnumVARIANT returned under that id in a managed IEnumerator. The new modifier makes
        /// this marshaled method the one bound when a caller holds the IProxyUserModeProfiles type.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();
        /// <summary>
        /// Dispatch id 0 is DISPID_VALUE, which makes Item the default member. MarshalAs(Struct)
        /// sends the object index as a VARIANT, so whatever the caller boxes is passed through
        /// unchanged. The profile comes back as an interface pointer wrapped as
        /// IProxyUserModeProfile.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        ProxySDKv10.IProxyUserModeProfile Item([In(), MarshalAs(UnmanagedType.Struct)] object varIndex);
    }

    /// <summary>
    /// The two-argument TypeIdentifier form, used on every enum and delegate here, names a scope
    /// GUID and the full type name. Renaming the type or its namespace without also changing the
    /// second argument breaks the equivalence match.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.LockedSettings")]
    public enum LockedSettings
    {
        /// <summary>
        /// lockFirst and lockStationName share 1, so Enum.ToString on 1 may return either name. The
        /// values 28, 41 and 60 have no member, so a loop from lockFirst to lockLast passes
        /// integers that Enum.IsDefined rejects.
        /// </summary>
        lockFirst = 1,
        lockStationName = 1,
        lockPassword = 2,
        lockBeepOnConnect = 3,
        lockBeepEvery = 4,
        lockIdleAppearance = 5,
        lockConnectedAppearance = 6,
        lockAccess = 7,
        lockAccessTimes = 8,
        lockPermission = 9,
        lockGrantTime = 10,
        lockRequestTime = 11,
        lockKeySuppression = 12,
        lockScreenBlanking = 13,
        lockReboot = 14,
        lockNormalizePerformance = 15,
        lockSettingsSecurity = 16,
        lockAllowRemoteAdmin = 17,
        lockConfigByGateway = 18,
        lockConnectByGateway = 19,
        lockAccessControlPanel = 20,
        lockLicenses = 21,
        lockLogoutOnDisconnect = 22,
        lockAdminPassword = 23,
        lockAdminPasswordRequired = 24,
        lockUseWindowsSecurity = 25,
        lockSecurityProxy = 26,
        lockEmergencyPassword = 27,
        lockUseEncryption = 29,
        lockConnectSound = 30,
        lockDisconnectSound = 31,
        lockPeriodicSound = 32,
        lockLockWorkstationOnDisconnect = 33,
        lockProtocols = 34,
        lockGatewayConfigs = 35,
        lockServiceSecurity = 36,
        lockAdminSecurity = 37,
        lockVisualEffects = 38,
        lockManageVisualEffects = 39,
        lockCurrentUserModeProfile = 40,
        lockPreferredCiphers = 42,
        lockPreferUserMode = 43,
        lockUserModeProfiles = 44,
        lockHostNotifications = 45,
        lockLockWorkstationOnDefault = 46,
        lockTSSettings = 47,
        lockTSUsers = 48,
        lockExtensionTags = 49,
        lockAllowKernelMode = 50,
        lockAttachAtStartup = 51,
        lockCitrixDesktopOnly = 52,
        lockKernelWaitTimeout = 53,
        lockKernelRingBufferSize = 54,
        lockHostServicesEnabled = 55,
        lockSensitiveToLockScreen = 56,
        lockShowBugPanel = 57,
        lockHostConsoleWatermark = 58,
        lockHostPIN = 59,
        lockWatermarkSize = 61,
        lockWatermarkLocation = 62,
        lockBlankScreenMessage = 63,
        lockBlankScreenBackground = 64,
        /// <summary>
        /// lockLast is 65, one above the highest setting, lockBlankScreenBackground at 64. It is
        /// therefore an exclusive bound, unlike supportLast and usercatLast, which alias real
        /// members.
        /// </summary>
        lockLast = 65
    }

    /// <summary>
    /// This scope GUID differs from the one on LockedSettings and matches the gateway event
    /// delegates. Each type's scope argument must therefore be kept as written rather than unified
    /// across the types.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.OnDemandAppsModeEnum")]
    public enum OnDemandAppsModeEnum
    {
        odaModeWebConsole = 0,
        odaModeOEM = 1,
        odaModeCustom = 2
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.LicenseProperty")]
    public enum LicenseProperty
    {
        /// <summary>
        /// licensepropAdded is 0x40000000 (bit 30) and licensepropDeleted is 0x80000000 (bit 31,
        /// which is negative as an int). A handler can test (eFlags &amp; licensepropDeleted) != 0
        /// to pick out deletions. licensepropAll is 0, so it cannot be detected with &amp; and must
        /// be compared with ==.
        /// </summary>
        licensepropAll = 0,
        licensepropAdded = 1073741824,
        licensepropDeleted = -2147483648
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.ManageVisualEffectsMode")]
    public enum ManageVisualEffectsMode
    {
        /// <summary>
        /// Values 0, 1 and 2 are ordered Always, Permit, Never, the same layout as SuppressKeys.
        /// The two are still distinct types, so converting between them needs an explicit cast
        /// through int.
        /// </summary>
        manageAlways = 0,
        managePermit = 1,
        manageNever = 2
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.ProxyAccessRightType")]
    public enum ProxyAccessRightType
    {
        /// <summary>
        /// PROXY_ACCESS_GROUP aliases PROXY_ACCESS_DESCRIPTION at 0. SPECIFIC (0x10000, bit 16) and
        /// GENERAL (0x20000, bit 17) are single bits that can be tested separately with &amp;,
        /// while the zero members can only be checked with ==.
        /// </summary>
        PROXY_ACCESS_DESCRIPTION = 0,
        PROXY_ACCESS_GROUP = PROXY_ACCESS_DESCRIPTION,
        PROXY_ACCESS_SPECIFIC = 65536,
        PROXY_ACCESS_GENERAL = 131072
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.ProxyAccountType")]
    public enum ProxyAccountType
    {
        /// <summary>
        /// acctypeInvalid is -1 and acctypeUnknown jumps to 99, so the account types are not a
        /// dense range from 0. Range checks such as value &lt;= acctypeGroup would misclassify 99.
        /// </summary>
        acctypeInvalid = -1,
        acctypeUser = 0,
        acctypeGroup = 1,
        acctypeUnknown = 99
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.ProxySecurityType")]
    public enum ProxySecurityType
    {
        /// <summary>
        /// Members start at 1, so default(ProxySecurityType), which is 0, names no security type
        /// and fails Enum.IsDefined.
        /// </summary>
        sectypeGatewayDataServices = 1,
        sectypeGatewaySettings = 2,
        sectypeGatewayOperations = 3,
        sectypeGroupGroupAccess = 4,
        sectypeGroupHostAccess = 5,
        sectypeGroupSessionAccess = 6,
        sectypeWorkstationHostAccess = 7,
        sectypeWorkstationSessionAccess = 8,
        sectypeHostService = 9,
        sectypeHostAdmin = 10,
        sectypeHostSettings = 11,
        sectypeHostTSUsers = 12,
        sectypeGatewayAutoRecording = 13
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.RequireAdminPassword")]
    public enum RequireAdminPassword
    {
        requireSameAsConnect = 0,
        requireDifferent = 1
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.UserCategoryEnum")]
    public enum UserCategoryEnum
    {
        /// <summary>
        /// usercatLast aliases usercatLimitedSubAdmin at 8, so it is an inclusive bound.
        /// usercatUnknown at -1 sits below usercatSystem, whose 0 is also the type's default value.
        /// </summary>
        usercatUnknown = -1,
        usercatSystem = 0,
        usercatAdministrator = 1,
        usercatMaster = 2,
        usercatPersonal = 3,
        usercatLimitedAdmin = 4,
        usercatGlobalUser = 5,
        usercatSubscriptionAdmin = 6,
        usercatServerAdmin = 7,
        usercatLimitedSubAdmin = 8,
        usercatLast = 8
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.UserModeImageType")]
    public enum UserModeImageType
    {
        /// <summary>
        /// Values start at 1, so an uninitialized UserModeImageType holds 0, which names no format.
        /// Assigning that to imageType sends 0 across the interface unchanged.
        /// </summary>
        imagetypeJPEG = 1,
        imagetypeHDPhoto = 2,
        imagetypeJPEG2000 = 3,
        imagetypeHextile = 4,
        imagetypeBMP = 5,
        imagetypeBMPXOR = 6,
        imagetypeH264 = 7
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.SuppressKeys")]
    public enum SuppressKeys
    {
        suppressAlways = 0,
        suppressPermit = 1,
        suppressNever = 2
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.SettingsProperty")]
    public enum SettingsProperty
    {
        /// <summary>
        /// Members are single-bit flags, combined with | and tested with &amp;. The bits 2, 8,
        /// 16384 and 16777216 have no member. The enum lacks [Flags], so ToString on a combination
        /// such as settingspropGatewayName | settingspropDatabaseServer (1 | 4) prints "5" rather
        /// than member names.
        /// </summary>
        settingspropGatewayName = 1,
        settingspropDatabaseServer = 4,
        settingspropHostPolicy = 16,
        settingspropReportUserAuthority = 32,
        settingspropRecordedSessionParams = 64,
        settingspropCheckpointParams = 128,
        settingspropCleanupParams = 256,
        settingspropGatewaySecurity = 512,
        settingspropSettingsSecurity = 1024,
        settingspropMaxHostStatusAge = 2048,
        settingspropAuditParams = 4096,
        settingspropEncryptServerConnection = 8192,
        settingspropSystemGroupsVisible = 32768,
        settingspropOperationSecurity = 65536,
        settingspropRecordingDirectory = 131072,
        settingspropGatewayCertificate = 262144,
        settingspropLocalNetworkAddresses = 524288,
        settingspropScreenCaptureParams = 1048576,
        settingspropMaxHostAge = 2097152,
        settingspropInactivityTimeout = 4194304,
        settingspropHostGroupingPolicy = 8388608,
        settingspropAutoRecording = 33554432,
        settingspropCleanEmptyADGroups = 67108864,
        settingspropGlobalHostGroupingGroup = 134217728,
        settingspropNetworkAccess = 268435456,
        settingspropWebConsole = 536870912,
        settingspropHostOnDemand = 1073741824,
        /// <summary>
        /// settingspropMaxHodAge is bit 31, 0x80000000, which reads as -2147483648 in a signed int.
        /// </summary>
        settingspropMaxHodAge = -2147483648,
        /// <summary>
        /// settingspropAll is -1, all 32 bits set, including the bits no member uses. As a result,
        /// (flags &amp; settingspropAll) != 0 holds for any nonzero value, and OR-ing every named
        /// member together still does not equal settingspropAll.
        /// </summary>
        settingspropAll = -1
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.SupportedSettings")]
    public enum SupportedSettings
    {
        /// <summary>
        /// supportFirst aliases supportPermitKeySuppression and supportLast aliases
        /// supportBlankScreenSettings, so both bounds are inclusive here. A loop from supportFirst
        /// to supportLast visits 1 through 69 and meets the unnamed value 57.
        /// </summary>
        supportFirst = 1,
        supportPermitKeySuppression = 1,
        supportKeySuppressionOnStartup = 2,
        supportPermitScreenBlankingOnConnect = 3,
        supportPermitScreenBlankingOnStartup = 4,
        supportRebootOnDisconnect = 5,
        supportLogoutOnDisconnect = 6,
        supportGatewayCapabilities = 7,
        supportConfigByGateway = 8,
        supportUseWindowsSecurity = 9,
        supportSecurityProxy = 10,
        supportAllowRemoteAdmin = 11,
        supportNormalizePerformance = 12,
        supportUseEncryption = 13,
        supportLockWorkstationOnDisconnect = 14,
        supportManageVisualEffects = 15,
        supportProtocolTCP = 16,
        supportAltPorts = 17,
        supportAddressRestrictionsTCP = 18,
        supportAddressRestrictionsIP = 19,
        supportPreferredCiphers = 20,
        supportControlConnections = 21,
        supportUserModeProfiles = 22,
        supportHostNotifications = 23,
        supportLockWorkstationOnDefault = 24,
        supportKernelMode = 25,
        supportUserModeScreenCapture = 26,
        supportTSSettings = 27,
        supportHextileEncoding = 28,
        supportDropAllowAccessInControlPanel = 29,
        supportTerminalServices = 30,
        supportTSUsers = 31,
        supportDisableAeroGlass = 32,
        supportExtensionTags = 33,
        supportRunningAsRootInstance = 34,
        supportHostActiveUsers = 35,
        supportCitrixDesktopOnly = 36,
        supportKernelModeAdvSettings = 37,
        supportDropProtocolIPX = 38,
        supportRemoteSecurity_v9 = 39,
        supportWebsocketProtocols = 40,
        supportHostServicesEnabled = 41,
        supportSensitiveToLockScreen = 42,
        supportStatusReportingProtocol = 43,
        supportShowBugPanel = 44,
        /// <summary>
        /// supportFirstOldThing shares 45 with supportNoSimplePassword, and supportLastOldThing is
        /// 58 while the last supportNo member is 56. The sub-range 45..58 therefore contains 57,
        /// which has no member, and 58, which only the bound names.
        /// </summary>
        supportFirstOldThing = 45,
        supportNoSimplePassword = 45,
        supportNoBeep = 46,
        supportNoAppearance = 47,
        supportNoAccess = 48,
        supportNoAccessTimes = 49,
        supportNoPermissionToConnect = 50,
        supportNoConfigureEncryption = 51,
        supportNoConnectionRestrictions = 52,
        supportNoLicense = 53,
        supportNoPeerToPeer = 54,
        supportNoUDP = 55,
        supportNoAdvancedCaptureSettings = 56,
        supportLastOldThing = 58,
        supportRemoteSysInfoReport = 59,
        supportInstallHostUpgrade = 60,
        supportHostConsoleWatermark = 61,
        supportProxyWin32Product = 62,
        supportProxyWin32Service = 63,
        supportHostPIN = 64,
        supportShowHostPinPanel = 65,
        supportSecurityModelTLSCertificate = 66,
        supportScreenH264Encoding = 67,
        supportWatermarkSettings = 68,
        supportBlankScreenSettings = 69,
        supportLast = 69
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.VisualEffectsFlags")]
    public enum VisualEffectsFlags
    {
        /// <summary>
        /// Bits 1 through 64 add up to v50_veAllEffects: 1+2+4+8+16+32+64 = 127. Adding veAeroGlass
        /// (128) gives veAllEffects, 255, so a mask built from v50_veAllEffects leaves veAeroGlass
        /// clear. veNone is 0 and can only be checked with ==.
        /// </summary>
        veNone = 0,
        veActiveDesktop = 1,
        veWallPaper = 2,
        veMouseEffects = 4,
        veFontSmoothing = 8,
        veWindowEffects = 16,
        veFullDrag = 32,
        veScreenSaver = 64,
        v50_veAllEffects = 127,
        veAeroGlass = 128,
        veAllEffects = 255
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.WindowAppearance")]
    public enum WindowAppearance
    {
        /// <summary>
        /// Only 0 and 2 are named, so casting a raw 1 to WindowAppearance yields a value with no
        /// name, which ToString prints as "1".
        /// </summary>
        windowHide = 0,
        windowIcon = 2
    }

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.JsonDeliveryMode")]
    public enum JsonDeliveryMode
    {
        /// <summary>
        /// jsonDeliveryModeFile is 0, so a default-initialized JsonDeliveryMode selects it.
        /// </summary>
        jsonDeliveryModeFile = 0,
        jsonDeliveryModeInline = 1
    }

    [System.Runtime.InteropServices.TypeIdentifier()]
    [Guid("F632334F-2910-11E2-A0AC-005056C00008")]
    [ComImport()]
    public interface IProxyVersion
    {


        /// <summary>
        /// All four properties have getters only, so the version is read-only through this
        /// interface. Dispatch id 3 is skipped: major, minor, buildNo and version use 1, 2, 4 and
        /// 5.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        int major
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }
        [System.Runtime.InteropServices.DispId(2)]
        int minor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }
        [System.Runtime.InteropServices.DispId(4)]
        int buildNo
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            get;
        }
        /// <summary>
        /// version is fetched as a separate BSTR call from the three numeric parts, so numeric
        /// comparisons should use major, minor and buildNo.
        /// </summary>
        [System.Runtime.InteropServices.DispId(5)]
        string version
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }
    }

    // Event handling definitions

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onConnectFailedEventHandler")]
    public delegate void _ProxyGWEvents_onConnectFailedEventHandler(int hr);

    /// <summary>
    /// The gateway event delegates share one scope GUID and the host event delegates below share
    /// another. hr and hrResult carry raw HRESULT ints, in which negative values signal failure.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onConnectProgressEventHandler")]
    public delegate void _ProxyGWEvents_onConnectProgressEventHandler(int nProgress);

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onConnectSucceededEventHandler")]
    public delegate void _ProxyGWEvents_onConnectSucceededEventHandler();

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onDisconnectEventHandler")]
    public delegate void _ProxyGWEvents_onDisconnectEventHandler(int hrResult);

    /// <summary>
    /// Each data-changed delegate pairs an eFlags value from the matching property enum with the
    /// object it concerns. A handler reads eFlags with &amp; to decide which parts of that object
    /// to refresh, as with SettingsProperty bits for pSettings.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onGatewayReportDataChangedEventHandler")]
    public delegate void _ProxyGWEvents_onGatewayReportDataChangedEventHandler(ProxySDKv10.GatewayReportProperty eFlags, [MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyGWGatewayReport pReport);

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onGroupDataChangedEventHandler")]
    public delegate void _ProxyGWEvents_onGroupDataChangedEventHandler(ProxySDKv10.GroupProperty eFlags, [MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyGWGroup pGroup);

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onLicenseDataChangedEventHandler")]
    public delegate void _ProxyGWEvents_onLicenseDataChangedEventHandler(ProxySDKv10.LicenseProperty eFlags, [MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyLicense pLicense);

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onRecordingDataChangedEventHandler")]
    public delegate void _ProxyGWEvents_onRecordingDataChangedEventHandler(ProxySDKv10.ActiveRecordingProperty eFlags, [MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyGWActiveRecording pActiveRecording);

    [System.Runtime.InteropServices.TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyGWEvents_onSettingsDataChangedEventHandler")]
    public delegate void _ProxyGWEvents_onSettingsDataChangedEventHandler(ProxySDKv10.SettingsProperty eFlags, [MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyGWSettings pSettings);

    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onConnectFailedEventHandler")]
    public delegate void _ProxyHAEvents_onConnectFailedEventHandler(int hr);

    /// <summary>
    /// The host-side delegates mark their parameters [In], so values flow only from the event
    /// source into the handler, and reassigning them in a handler has no effect on the source.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onConnectProgressEventHandler")]
    public delegate void _ProxyHAEvents_onConnectProgressEventHandler([In()] int nProgress);

    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onConnectSucceededEventHandler")]
    public delegate void _ProxyHAEvents_onConnectSucceededEventHandler();

    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onDisconnectEventHandler")]
    public delegate void _ProxyHAEvents_onDisconnectEventHandler(int hrResult);

    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onHostReportChangedEventHandler")]
    public delegate void _ProxyHAEvents_onHostReportChangedEventHandler([In()] ProxySDKv10.HostReportProperty eFlags, [In(), MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyHAHostReport pHostReport);

    /// <summary>
    /// nActivity arrives as a plain int and bstrInformation as a BSTR converted to a managed
    /// string.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onHostStatusReportProgressEventHandler")]
    public delegate void _ProxyHAEvents_onHostStatusReportProgressEventHandler([In()] int nActivity, [In(), MarshalAs(UnmanagedType.BStr)] string bstrInformation);

    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onSettingsChangedEventHandler")]
    public delegate void _ProxyHAEvents_onSettingsChangedEventHandler(int dispid);

    /// <summary>
    /// MarshalAs(UnmanagedType.Error) marks hr as an HRESULT, so a handler tests hr &lt; 0 for
    /// failure. The protocol and station specifier arrive as BSTRs converted to strings, and
    /// pCertError as an interface pointer.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10._ProxyHAEvents_onTestGatewayConnectionReportEventHandler")]
    public delegate void _ProxyHAEvents_onTestGatewayConnectionReportEventHandler([In(), MarshalAs(UnmanagedType.BStr)] string bstrProtocol, [In(), MarshalAs(UnmanagedType.BStr)] string bstrGatewayStationSpecifier, [In(), MarshalAs(UnmanagedType.Error)] int hr, [In(), MarshalAs(UnmanagedType.Interface)] ProxySDKv10.IProxyCertError pCertError);
}
