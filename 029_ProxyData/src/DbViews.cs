using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

// The result rows of the stored procedures whose rows no other complex type of the model takes:
// complex types of the model Proxy.Data.Model (Proxy.Data.csdl), one property per column.
namespace Proxy.Data
{
    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "LoginGatewayView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class LoginGatewayView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GatewayId { get; set; }
        [EdmScalarProperty, DataMember] public string ServerName { get; set; }
        [EdmScalarProperty, DataMember] public string ProtocolName { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int ProtcolOrder { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int Port { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsEnabled { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GatewayStatsView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GatewayStatsView : ComplexObject
    {
        [EdmScalarProperty, DataMember] public string SettingDesc { get; set; }
        [EdmScalarProperty, DataMember] public string SettingValue { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SortOrder { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GatewayView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GatewayView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GatewayId { get; set; }
        [EdmScalarProperty, DataMember] public string ServerName { get; set; }
        [EdmScalarProperty, DataMember] public string RunAs { get; set; }
        [EdmScalarProperty, DataMember] public string GatewayVersion { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GatewayPermissionView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GatewayPermissionView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public int DataMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SettingMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int OperationMaxAccess { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GroupPermissionView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GroupPermissionView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public int GroupMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionMaxAccess { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "HostPermissionView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class HostPermissionView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionMaxAccess { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GatewaySecurityAcesView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GatewaySecurityAcesView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public int IdentityId { get; set; }
        [EdmScalarProperty, DataMember] public string AccountName { get; set; }
        [EdmScalarProperty, DataMember] public string AccountId { get; set; }
        [EdmScalarProperty, DataMember] public string AccountAuthority { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public byte AccountType { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int DataServicesAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SettingsAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int OperationsAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int TotalCount { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GroupSecurityView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GroupSecurityView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public int IdentityId { get; set; }
        [EdmScalarProperty, DataMember] public string AccountName { get; set; }
        [EdmScalarProperty, DataMember] public string AccountId { get; set; }
        [EdmScalarProperty, DataMember] public string AccountAuthority { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public byte AccountType { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GroupId { get; set; }
        [EdmScalarProperty, DataMember] public string GroupName { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool Inherited { get; set; }
        [EdmScalarProperty, DataMember] public Guid? ParentId { get; set; }
        [EdmScalarProperty, DataMember] public string ParentName { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public byte Propagation { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool InheritPermissions { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int GroupAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int TotalCount { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "HostSecurityView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class HostSecurityView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public int IdentityId { get; set; }
        [EdmScalarProperty, DataMember] public string AccountName { get; set; }
        [EdmScalarProperty, DataMember] public string AccountId { get; set; }
        [EdmScalarProperty, DataMember] public string AccountAuthority { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public byte AccountType { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid ObjectId { get; set; }
        [EdmScalarProperty, DataMember] public string ObjectName { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool Inherited { get; set; }
        [EdmScalarProperty, DataMember] public Guid? ParentId { get; set; }
        [EdmScalarProperty, DataMember] public string ParentName { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool InheritPermissions { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionAccessMask { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int TotalCount { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "GroupView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class GroupView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GroupId { get; set; }
        [EdmScalarProperty, DataMember] public Guid? ParentGroupId { get; set; }
        [EdmScalarProperty, DataMember] public string GroupName { get; set; }
        [EdmScalarProperty, DataMember] public string GroupDescription { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public long GroupType { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool InheritPermissions { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int GroupMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionMaxAccess { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "PrxGroupForUser")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class PrxGroupForUser : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GroupId { get; set; }
        [EdmScalarProperty, DataMember] public Guid? ParentGroupId { get; set; }
        [EdmScalarProperty, DataMember] public string GroupName { get; set; }
        [EdmScalarProperty, DataMember] public string ParentGroupName { get; set; }
        [EdmScalarProperty, DataMember] public string GroupDescription { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public long GroupType { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int Level { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool InheritPermissions { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int GroupMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostCount { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool HasChildren { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "HostMembershipView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class HostMembershipView : ComplexObject
    {
        [EdmScalarProperty, DataMember] public string GroupName { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "PrxHostByGroup")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class PrxHostByGroup : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid HostId { get; set; }
        [EdmScalarProperty, DataMember] public string HostKey { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostCRC { get; set; }
        [EdmScalarProperty, DataMember] public string DisplayName { get; set; }
        [EdmScalarProperty, DataMember] public string StationName { get; set; }
        [EdmScalarProperty, DataMember] public string DNSName { get; set; }
        [EdmScalarProperty, DataMember] public string HostPIN { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int GpxFlags { get; set; }
        [EdmScalarProperty, DataMember] public string HostVersion { get; set; }
        [EdmScalarProperty, DataMember] public string IpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string LastKnownIpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string LocalIPAddresses { get; set; }
        [EdmScalarProperty, DataMember] public string MacAddress { get; set; }
        [EdmScalarProperty, DataMember] public string MachineName { get; set; }
        [EdmScalarProperty, DataMember] public string OperatingSystem { get; set; }
        [EdmScalarProperty, DataMember] public string Protocol { get; set; }
        [EdmScalarProperty, DataMember] public string SerialNumber { get; set; }
        [EdmScalarProperty, DataMember] public string LoggedInUser { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsKnownGateway { get; set; }
        [EdmScalarProperty, DataMember] public bool? IsManaged { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int Transience { get; set; }
        [EdmScalarProperty, DataMember] public bool? IsRunning { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsSharedSecret { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime LastConnect { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime LastUpdate { get; set; }
        [EdmScalarProperty, DataMember] public DateTime? StartTime { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public long LastStatus { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool LastStatusIsControlConnection { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostCaps { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int ConnCount { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool RemoteControl { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool RemoteAdmin { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool RemotePrinting { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool FileTransfer { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool Clipboard { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool Chat { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool Speaker { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool RemoteTerminal { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool RemoteManagement { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool SoftwareDeployment { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsRec { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsRev { get; set; }
        [EdmScalarProperty, DataMember] public byte[] ExtensionTags { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int HostMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int SessionMaxAccess { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool InheritPermissions { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int Total { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "AllSessionIdView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class AllSessionIdView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid SessionId { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "ConcurrentUserByIdView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class ConcurrentUserByIdView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid ConcurrentId { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GatewayId { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int TokenId { get; set; }
        [EdmScalarProperty, DataMember] public string IpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string AuthenticatedUser { get; set; }
        [EdmScalarProperty, DataMember] public string Authority { get; set; }
        [EdmScalarProperty, DataMember] public string Tenant { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int UserCategory { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int LicenseCount { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime StartTime { get; set; }
        [EdmScalarProperty, DataMember] public Guid? WorkstationId { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int GatewayDataServices { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int MasterConnectionServices { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool HasInputControl { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "ActiveRecordingView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class ActiveRecordingView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid Id { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GatewayId { get; set; }
        [EdmScalarProperty, DataMember] public string HostKey { get; set; }
        [EdmScalarProperty, DataMember] public Guid? SessionKey { get; set; }
        [EdmScalarProperty, DataMember] public string StationName { get; set; }
        [EdmScalarProperty, DataMember] public string HostIpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string WorkstationUser { get; set; }
        [EdmScalarProperty, DataMember] public string ClientIpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string ApplicationName { get; set; }
        [EdmScalarProperty, DataMember] public string StartedBy { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int IdentityId { get; set; }
        [EdmScalarProperty, DataMember] public string RecordingFile { get; set; }
        [EdmScalarProperty, DataMember] public string ExtensionTag { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime StartTime { get; set; }
        [EdmScalarProperty, DataMember] public int? RelativeStopTime { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int TotalCount { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "ActiveRecordingByIdView")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class ActiveRecordingByIdView : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid Id { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GatewayId { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid ProcessId { get; set; }
        [EdmScalarProperty, DataMember] public string HostKey { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid WorkstationId { get; set; }
        [EdmScalarProperty, DataMember] public string WorkstationUser { get; set; }
        [EdmScalarProperty, DataMember] public string StationName { get; set; }
        [EdmScalarProperty, DataMember] public Guid? SessionKey { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool SessionBased { get; set; }
        [EdmScalarProperty, DataMember] public string RecordingFile { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime StartTime { get; set; }
        [EdmScalarProperty, DataMember] public int? RelativeStopTime { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int RecordingStatus { get; set; }
        [EdmScalarProperty, DataMember] public string StartedBy { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public int IdentityId { get; set; }
        [EdmScalarProperty, DataMember] public string ClientIpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string ClientIpAddressSortable { get; set; }
        [EdmScalarProperty, DataMember] public string ApplicationName { get; set; }
        [EdmScalarProperty, DataMember] public string ExtensionTag { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "PrxActiveMaster")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class PrxActiveMaster : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid Id { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid ProcessId { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public long MasterId { get; set; }
        [EdmScalarProperty, DataMember] public string HostKey { get; set; }
        [EdmScalarProperty, DataMember] public string MasterKey { get; set; }
        [EdmScalarProperty, DataMember] public string MasterUser { get; set; }
        [EdmScalarProperty, DataMember] public string MachineName { get; set; }
        [EdmScalarProperty, DataMember] public string IpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string AuthenticatedUser { get; set; }
        [EdmScalarProperty, DataMember] public string Authority { get; set; }
        [EdmScalarProperty, DataMember] public string Tenant { get; set; }
        [EdmScalarProperty, DataMember] public string Protocol { get; set; }
        [EdmScalarProperty, DataMember] public int? Port { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsEncrypted { get; set; }
        [EdmScalarProperty, DataMember] public string EncryptionDescription { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool HasInputControl { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public byte EnumService { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime StartTime { get; set; }
    }

    [EdmComplexType(NamespaceName = "Proxy.Data.Model", Name = "PrxActiveHostConnection")]
    [DataContract(IsReference = true)]
    [Serializable]
    public class PrxActiveHostConnection : ComplexObject
    {
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid Id { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid GatewayId { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public Guid WorkstationId { get; set; }
        [EdmScalarProperty, DataMember] public string HostName { get; set; }
        [EdmScalarProperty, DataMember] public string EncryptionDescription { get; set; }
        [EdmScalarProperty, DataMember] public string IpAddress { get; set; }
        [EdmScalarProperty, DataMember] public string IpAddressSortable { get; set; }
        [EdmScalarProperty, DataMember] public string Protocol { get; set; }
        [EdmScalarProperty, DataMember] public int? Port { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsEncrypted { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsControlConnection { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsConnected { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public bool IsInbound { get; set; }
        [EdmScalarProperty, DataMember] public long? HostStatus { get; set; }
        [EdmScalarProperty, DataMember] public int? Transience { get; set; }
        [EdmScalarProperty(IsNullable = false), DataMember] public DateTime StartTime { get; set; }
    }
}
