using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// A host as the host lookups show it. Dates are preformatted strings, empty when never set.
    /// </summary>
    public class ProxyHost : ProxyWebBase
    {
        public Guid HostId { get; set; }
        public string HostKey { get; set; }
        public int HostCRC { get; set; }
        public string DisplayName { get; set; }
        public string StationName { get; set; }
        public string DNSName { get; set; }
        public string HostPIN { get; set; }
        public uint GpxFlags { get; set; }
        public string HostVersion { get; set; }
        public HostType HostType { get; set; }
        public string IpAddress { get; set; }
        public string LastKnownIpAddress { get; set; }
        public string LocalIPAddresses { get; set; }
        public string MacAddress { get; set; }
        public string MachineName { get; set; }
        public string OS { get; set; }
        public string ProtocolValue { get; set; }
        public string SerialNumber { get; set; }
        public bool IsKnownGateway { get; set; }
        public bool IsManaged { get; set; }
        public int Transience { get; set; }
        public bool IsRunning { get; set; }
        public bool IsSharedSecret { get; set; }
        public string LastConnect { get; set; }
        public string LastUpdate { get; set; }
        public int LastStatus { get; set; }
        public bool LastStatusIsControlConnection { get; set; }
        public int HostCaps { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public bool InheritPermissions { get; set; }
    }

    /// <summary>
    /// A row of the host grid: the host with its service flags and the image names the grid
    /// shows for them, its connection state and its extension tags.
    /// </summary>
    public class UserHost : ProxyHost
    {
        public bool RC { get; set; }
        public bool RD { get; set; }
        public bool RP { get; set; }
        public bool FT { get; set; }
        public bool CB { get; set; }
        public bool CH { get; set; }
        public bool SP { get; set; }
        public bool TM { get; set; }
        public bool RM { get; set; }
        public bool SD { get; set; }
        public bool Enc { get; set; }
        public bool Rec { get; set; }
        public bool RevC { get; set; }
        public string RCImage { get; set; }
        public string RDImage { get; set; }
        public string RPImage { get; set; }
        public string FTImage { get; set; }
        public string CBImage { get; set; }
        public string CHImage { get; set; }
        public string SPImage { get; set; }
        public string TMImage { get; set; }
        public string RMImage { get; set; }
        public string SDImage { get; set; }
        public string EncImage { get; set; }
        public string RecImage { get; set; }
        public string RevCImage { get; set; }
        public string PinImage { get; set; }
        public string ConnImage { get; set; }
        public string ConnColor { get; set; }
        public int ConnCount { get; set; }
        public string LoggedInUser { get; set; }
        public string StartTime { get; set; }
        public string ExtensionTags { get; set; }
        public string Subscription { get; set; }
        public int TotalCount { get; set; }
    }

    public class ProxyHostCollection : ProxyCollectionBase<ProxyHost>
    {
    }

    public class UserHostCollection : ProxyCollectionBase<UserHost>
    {
    }

    /// <summary>
    /// Filters and paging for the host grid. Null or empty filters apply no bound; Subscription
    /// limits hosted mode to the hosts of that tenant.
    /// </summary>
    public class UserHostSearchCriteria : ProxyWebBase
    {
        public Guid? GroupId { get; set; }
        public int TokenId { get; set; }
        public int IdentityId { get; set; }
        public UserCategoryEnum UserCategory { get; set; }
        public bool DisplayAllActiveRecording { get; set; }
        public int PageNumber { get; set; }
        public int RowsPerPage { get; set; }
        public string SortExpression { get; set; }
        public string StationName { get; set; }
        public string HostPIN { get; set; }
        public string MachineName { get; set; }
        public string HostVersion { get; set; }
        public string IpAddress { get; set; }
        public DateTime? ConnectStartTime { get; set; }
        public DateTime? ConnectEndTime { get; set; }
        public string LoggedInUser { get; set; }
        public string WorkstationId { get; set; }
        public int? FilterStatus { get; set; }
        public string Subscription { get; set; }
        public TimeSpan LocalTimeOffset { get; set; }
        public string DateTimeFormat { get; set; }
        public bool EncodeStationName { get; set; }
    }
}
