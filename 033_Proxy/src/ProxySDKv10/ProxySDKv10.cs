/*
 * Declares COM interop types for a proxy SDK: enums backed by int, many of them bit flags, and
 * ComImport interfaces whose members the runtime forwards to a COM object by DispId. Every type
 * carries TypeIdentifier, so the CLR matches it by scope GUID and name with an equivalent type
 * declared in another assembly. No shared state or call order is defined here. Values read through
 * the interfaces are read with these enums, and collections are walked through COM enumerators
 * exposed as IEnumerator.
 */
namespace ProxySDKv10
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The first TypeIdentifier argument is the equivalence scope and the second is the full type
    /// name; both must match the other declaration exactly, namespace included, or the CLR treats
    /// the two types as distinct.
    /// </summary>
    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.GatewayConfigControlMode")]
    public enum GatewayConfigControlMode : int
    {
        /// <summary>
        /// Auto is -1, outside the 0/1 range of Never and Always, so treating this enum as a
        /// boolean loses the Auto case.
        /// </summary>
        controlmodeAuto = -1,
        controlmodeNever = 0,
        controlmodeAlways = 1,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.GatewayConfigSecurityModel")]
    public enum GatewayConfigSecurityModel : int
    {
        securitymodelNew = 0,
        securitymodelSharedSecret = 1,
        securitymodelWindowsAuth = 2,
        securitymodelWindowsAuthOnly = 3,
        securitymodelTLSCertificate = 4,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.GatewayReportProperty")]
    public enum GatewayReportProperty : int
    {
        gatewayreportpropStatus = 1,
        /// <summary>
        /// All is 0 here, unlike HostReportProperty where All equals Status, so a flag test such as
        /// (x &amp; gatewayreportpropAll) != 0 is false for every x; compare with == instead.
        /// </summary>
        gatewayreportpropAll = 0,
        /// <summary>
        /// Added is bit 30 (0x40000000) and Deleted is bit 31 (0x80000000, int.MinValue), well
        /// clear of the low property bits they may be ORed with.
        /// </summary>
        gatewayreportpropAdded = 1073741824,
        gatewayreportpropDeleted = -2147483648,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.GatewayReportType")]
    public enum GatewayReportType : int
    {
        gatewayreportSysInfo = 1,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.GroupProperty")]
    public enum GroupProperty : int
    {
        /// <summary>
        /// Each property is its own bit, so masks combine with |; for example Name|Description = 3.
        /// </summary>
        grouppropName = 1,
        grouppropDescription = 2,
        grouppropOrdinal = 4,
        grouppropGroupSecurity = 8,
        grouppropHostSecurity = 16,
        grouppropSessionSecurity = 32,
        groupPropUserFlags = 64,
        groupPropParent = 128,
        /// <summary>
        /// 63 is bits 1 through 32 (Name through SessionSecurity); v1003 adds UserFlags (64) to
        /// make 127, and grouppropAll adds Parent (128) to make 255, so the older masks leave out
        /// the newer properties.
        /// </summary>
        v802_grouppropAll = 63,
        v1003_grouppropAll = 127,
        grouppropAll = 255,
        /// <summary>
        /// Added and Deleted use bits 30 and 31, the same as in GatewayReportProperty.
        /// </summary>
        grouppropAdded = 1073741824,
        grouppropDeleted = -2147483648,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.GroupType")]
    public enum GroupType : int
    {
        groupTypeNormal = 0,
        /// <summary>
        /// SystemFlags is the top-byte mask 0xFF000000 and UserEditable is the third-byte mask
        /// 0x00FF0000; Sticky (0x00010000) falls inside UserEditable, while System, ActiveDirectory
        /// and Virtual fall inside SystemFlags.
        /// </summary>
        groupTypeSystemFlags = -16777216,
        groupTypeSystem = 1073741824,
        groupTypeActiveDirectory = 536870912,
        groupTypeVirtual = -2147483648,
        groupTypeUserEditable = 16711680,
        groupTypeSticky = 65536,
        /// <summary>
        /// Each of the following system groups is System (0x40000000) ORed with one low bit:
        /// ManagedHosts |1, SystemInfo |2, Debugging |4, TransientHosts |8, TerminalServices |16,
        /// UnmanagedHosts |32.
        /// </summary>
        groupTypeManagedHosts = 1073741825,
        groupTypeSystemInfo = 1073741826,
        groupTypeDebugging = 1073741828,
        groupTypeTransientHosts = 1073741832,
        groupTypeTerminalServices = 1073741840,
        groupTypeUnmanagedHosts = 1073741856,
        /// <summary>
        /// -1073741760 is 0xC0000040, that is Virtual|System|64, so a test for Virtual alone or for
        /// System alone also matches it.
        /// </summary>
        groupTypeMyHosts = -1073741760,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HodContextModeEnum")]
    public enum HodContextModeEnum : int
    {
        hodContextModeAsk = 0,
        hodContextModePersist = 1,
        hodContextModeOnDemand = 2,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostAccess")]
    public enum HostAccess : int
    {
        accessPermit = 0,
        accessLocked = 1,
        accessTime = 2,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostConsoleWatermarkFlags")]
    public enum HostConsoleWatermarkFlags : int
    {
        watermarkNone = 0,
        /// <summary>
        /// Watermark flags start at 2, and watermarkAll = 6 is Monitors|ConnectionInfo.
        /// </summary>
        watermarkMonitors = 2,
        watermarkConnectionInfo = 4,
        watermarkAll = 6,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostConsoleWatermarkLocation")]
    public enum HostConsoleWatermarkLocation : int
    {
        watermarkUpperRight = 0,
        watermarkLowerRight = 1,
        watermarkLowerLeft = 2,
        watermarkUpperLeft = 3,
        watermarkCentered = 4,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostGroupingPolicy")]
    public enum HostGroupingPolicy : int
    {
        hostgrouppolicyManagement = 0,
        hostgrouppolicyRuleGroupsOnly = 1,
        hostgrouppolicyAdditiveOnly = 2,
        hostgrouppolicyManageIfMatched = 3,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostGroupingRuleType")]
    public enum HostGroupingRuleType : int
    {
        hostgroupruleActiveDirectory = 0,
        hostgroupruleIPv4Address = 1,
        hostgroupruleExtensionTag = 2,
        hostgroupruleActiveDirectorySecurityGroups = 3,
    }

    [TypeIdentifier("F6323011-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostManagementPolicy")]
    public enum HostManagementPolicy : int
    {
        manageNone = 0,
        manageWorkstations = 1,
        manageUsers = 2,
        manageBoth = 3,
    }

    [TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostNotification")]
    public enum HostNotification : int
    {
        hostnotifyNothing = 0,
        hostnotifyReserved = 1,
        /// <summary>
        /// Notification kinds take the top seven bits, 0x02000000 through 0x80000000, with Status
        /// on the sign bit.
        /// </summary>
        hostnotifyReports = 33554432,
        hostnotifyActiveHostConnections = 67108864,
        hostnotifyHostStatusProgress = 134217728,
        hostnotifyCtrlConnections = 268435456,
        hostnotifyEffects = 536870912,
        hostnotifySettings = 1073741824,
        hostnotifyStatus = -2147483648,
        /// <summary>
        /// All_v9 is 0xFC000000, covering ActiveHostConnections through Status; hostnotifyAll is
        /// 0xFE000000, which adds Reports, so a subscription with All_v9 gets no report
        /// notifications.
        /// </summary>
        hostnotifyAll_v9 = -67108864,
        hostnotifyAll = -33554432,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostNotificationFlags")]
    public enum HostNotificationFlags : int
    {
        /// <summary>
        /// The connect and file-transfer flags are low bits, while ShowActiveUsersAtConnect is bit
        /// 16 (0x10000), so all three combine with |.
        /// </summary>
        notifyOnConnectDisconnect = 1,
        notifyOnFileTransferOperations = 2,
        notifyShowActiveUsersAtConnect = 65536,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostPermission")]
    public enum HostPermission : int
    {
        permitNone = 0,
        permitGrant = 1,
        permitRequest = 2,
    }

    [TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostReportProperty")]
    public enum HostReportProperty : int
    {
        hostreportpropStatus = 1,
        /// <summary>
        /// Status and All share the value 1, so they are interchangeable at runtime and
        /// Enum.ToString gives a single name for both.
        /// </summary>
        hostreportpropAll = 1,
        /// <summary>
        /// Added and Deleted reuse bits 30 and 31 as in GroupProperty.
        /// </summary>
        hostreportAdded = 1073741824,
        hostreportDeleted = -2147483648,
    }

    [TypeIdentifier("F6323014-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostReportType")]
    public enum HostReportType : int
    {
        hostreportSysInfo = 1,
        hostreportInstall = 2,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostServicesEnabledEnum")]
    public enum HostServicesEnabledEnum : int
    {
        servicesEnabledNone = 0,
        servicesEnabledInputControl = 8,
        servicesEnabledFileTransfer = 64,
        servicesEnabledRemotePrinting = 128,
        servicesEnabledClipboardTransfer = 256,
        servicesEnabledChat = 2048,
        servicesEnabledRemoteManagement = 4096,
        servicesEnabledSpeaker = 262144,
        servicesEnabledRemoteTerminal = 524288,
        servicesEnabledSoftwareDeployment = 1048576,
        /// <summary>
        /// 793032 is the OR of every service bit above except SoftwareDeployment (1048576), so
        /// setting servicesEnabledAll does not turn on software deployment.
        /// </summary>
        servicesEnabledAll = 793032,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostState")]
    public enum HostState : int
    {
        stateNotRunning = 0,
        stateRunningDisabled = 1,
        stateRunningNotConnected = 2,
        stateRunningConnected = 3,
    }

    [TypeIdentifier("F6323016-2910-11E2-A0AC-005056C00008", "ProxySDKv10.HostTransience")]
    public enum HostTransience : int
    {
        /// <summary>
        /// Each RecordingID value is the negation of its matching transience kind (TerminalServices
        /// -1/1, HostOnDemand -2/2, LoadTestSimulation -3/3, TransientVDI -4/4, MobileHost -6/6);
        /// Subscription -9 and DeletedHost -100 have no positive counterpart.
        /// </summary>
        hostDeletedHostRecordingID = -100,
        hostSubscriptionRecordingID = -9,
        hostMobileHostRecordingID = -6,
        hostTransientVDIRecordingID = -4,
        hostLoadTestSimulationRecordingID = -3,
        hostHostOnDemandRecordingID = -2,
        hostTerminalServicesRecordingID = -1,
        hostNormal = 0,
        hostTerminalServicesSession = 1,
        hostHostOnDemand = 2,
        hostLoadTestSimulation = 3,
        hostTransientVDI = 4,
        hostHostOnDemandPinned = 5,
        hostMobileHost = 6,
        /// <summary>
        /// Last repeats 6, the value of hostMobileHost and the largest kind, so it can bound a
        /// range check over 0..6; Enum.GetName for 6 yields only one of the two names.
        /// </summary>
        hostTransienceLast = 6,
    }

    /// <summary>
    /// Read-only properties fetched through dispatch IDs 1 to 3; name arrives as a BSTR and is
    /// converted to a managed string.
    /// </summary>
    [ComImport, Guid("F63234FA-2910-11E2-A0AC-005056C00008"), TypeIdentifier]
    public interface IProxyAccessRight
    {
        [DispId(1)]
        string name { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [DispId(2)]
        int bitmask { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }

        [DispId(3)]
        ProxyAccessRightType rightType { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }
    }

    [ComImport, Guid("F63234FB-2910-11E2-A0AC-005056C00008"), TypeIdentifier, DefaultMember("Item")]
    public interface IProxyAccessRights : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the COM
        /// IEnumVARIANT as an IEnumerator, and new hides IEnumerable.GetEnumerator so that foreach
        /// goes through this COM call.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("F6323400-2910-11E2-A0AC-005056C00008"), TypeIdentifier]
    public interface IProxyEncodedCert
    {
        [DispId(1)]
        int encoding { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] set; }

        /// <summary>
        /// data and thumbprint cross the COM boundary as SAFEARRAYs of VT_UI1, which appear here as
        /// byte[] in both the getter and the setter.
        /// </summary>
        [DispId(2)]
        byte[] data { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; [param: In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] set; }

        [DispId(3)]
        byte[] thumbprint { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [param: In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] set; }

        [DispId(4)]
        string name { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] set; }
    }

    [ComImport, Guid("F6323401-2910-11E2-A0AC-005056C00008"), TypeIdentifier]
    public interface IProxyCertError
    {
        [DispId(1)]
        IProxyEncodedCert cert { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; [param: In, MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] set; }

        /// <summary>
        /// UnmanagedType.Error marshals this int as an HRESULT in both directions.
        /// </summary>
        [DispId(2)]
        int error { [return: MarshalAs(UnmanagedType.Error)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; [param: In, MarshalAs(UnmanagedType.Error)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] set; }

        [DispId(3)]
        CertErrorAction action { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] set; }
    }

    [ComImport, Guid("F632331A-2910-11E2-A0AC-005056C00008"), TypeIdentifier]
    public interface IProxyCustomization
    {
        /// <summary>
        /// Both strings travel as BSTRs, and each setter passes its value in only.
        /// </summary>
        [DispId(1)]
        string productName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] set; }

        [DispId(2)]
        string messageCaption { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] set; }
    }

    [ComImport, Guid("F6323477-2910-11E2-A0AC-005056C00008"), TypeIdentifier]
    public interface IProxyDiagnostic
    {
        [DispId(1)]
        string key { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        [DispId(2)]
        string value { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }

        /// <summary>
        /// UnmanagedType.Struct on object marshals timestamp as a VARIANT, so its managed runtime
        /// type is whatever the COM object stores; check it before converting.
        /// </summary>
        [DispId(3)]
        object timestamp { [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }
    }

    [ComImport, Guid("F6323478-2910-11E2-A0AC-005056C00008"), TypeIdentifier, DefaultMember("Item")]
    public interface IProxyDiagnostics : System.Collections.IEnumerable
    {
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 is DISPID_VALUE, matching DefaultMember("Item"). varIndex is passed as a
        /// VARIANT, so the declaration accepts any index type and the COM object decides which
        /// types it supports.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
        IProxyDiagnostic Item([In, MarshalAs(UnmanagedType.Struct)] object varIndex);
    }
}
