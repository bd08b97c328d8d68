using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// A host with a live master connection, with image names for the services in use.
    /// </summary>
    public class ActiveHost : ProxyWebBase
    {
        public Guid Id { get; set; }
        public Guid GatewayId { get; set; }
        public string HostKey { get; set; }
        public string MasterKey { get; set; }
        public string HostName { get; set; }
        public string HostMachineName { get; set; }
        public string HostIpAddress { get; set; }
        public string StationName { get; set; }
        public string MasterName { get; set; }
        public string MasterUser { get; set; }
        public string AuthenticatedUser { get; set; }
        public string ApplicationName { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public string EncryptionDescription { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IC { get; set; }
        public string ICImage { get; set; }
        public string RCImage { get; set; }
        public string CBImage { get; set; }
        public string FTImage { get; set; }
        public string RPImage { get; set; }
        public string RDImage { get; set; }
        public string CHImage { get; set; }
        public string SPImage { get; set; }
        public string TMImage { get; set; }
        public string RMImage { get; set; }
        public string SDImage { get; set; }
        public string StartTime { get; set; }
        public UserCategoryEnum UserCategory { get; set; }
        public int TotalCount { get; set; }
    }

    public class ActiveHostCollection : ProxyCollectionBase<ActiveHost>
    {
    }

    /// <summary>
    /// A recording in progress. RelativeStopTime is in minutes; NewRelativeStopTime holds an edit.
    /// </summary>
    public class ActiveRecording : ProxyWebBase
    {
        public Guid Id { get; set; }
        public Guid GatewayId { get; set; }
        public string HostKey { get; set; }
        public Guid? SessionKey { get; set; }
        public string StationName { get; set; }
        public string HostIpAddress { get; set; }
        public string WorkstationUser { get; set; }
        public string ClientIpAddress { get; set; }
        public string ApplicationName { get; set; }
        public string StartedBy { get; set; }
        public int IdentityId { get; set; }
        public string RecordingFile { get; set; }
        public string ExtensionTag { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        public int RelativeStopTime { get; set; }
        public int NewRelativeStopTime { get; set; }
    }

    public class ActiveRecordingCollection : ProxyCollectionBase<ActiveRecording>
    {
    }

    /// <summary>
    /// One service (input control, file transfer, ...) a host is running for a connection.
    /// </summary>
    public class ActiveHostService : ProxyWebBase
    {
        public Guid Id { get; set; }
        public Guid GatewayId { get; set; }
        public string HostKey { get; set; }
        public string StationName { get; set; }
        public HostService EnumService { get; set; }
        public Guid InputControlid { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public bool IsEncrypted { get; set; }
        public string EncryptionDescription { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
    }

    public class ActiveHostServiceCollection : ProxyCollectionBase<ActiveHostService>
    {
    }

    /// <summary>
    /// One service a master (a viewer) is using on a host.
    /// </summary>
    public class ActiveMasterService : ProxyWebBase
    {
        public Guid Id { get; set; }
        public long MasterId { get; set; }
        public string MasterKey { get; set; }
        public string MasterUser { get; set; }
        public Guid ProcessId { get; set; }
        public string HostKey { get; set; }
        public HostService EnumService { get; set; }
        public bool HasInputControl { get; set; }
        public string AuthenticatedUser { get; set; }
        public string Authority { get; set; }
        public string Subscription { get; set; }
        public string MachineName { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public bool IsEncrypted { get; set; }
        public string EncryptionDescription { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
    }

    public class ActiveMasterServiceCollection : ProxyCollectionBase<ActiveMasterService>
    {
    }
}
