using System;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// One account's access mask on a gateway, group or host, as stored (AccessMask) and as
    /// edited (ComputedAccessMask, CurrentState).
    /// </summary>
    public class SecurityRights : ProxyAccount
    {
        public SecurityRights()
        {
        }

        public SecurityRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority,
            ProxyAccountType accountType, bool isInherited, Guid? parentId, string parentName, PropagationType propagationType)
        {
            AccessMask = accessMask;
            IdentityId = identityId;
            AccountName = accountName;
            AccountId = accountId;
            AccountAuthority = accountAuthority;
            AccountType = accountType;
            IsInherited = isInherited;
            ParentId = parentId;
            ParentName = parentName;
            PropagationType = propagationType;
        }

        public int AccessMask { get; set; }
        public int ComputedAccessMask { get; set; }
        public DataState CurrentState { get; set; }
        public string GeneralRightsKey { get; set; }
        public bool IsInherited { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public PropagationType PropagationType { get; set; }
    }

    public class GatewayDataRights : SecurityRights { }
    public class GatewaySettingsRights : SecurityRights { }
    public class GatewayOperationRights : SecurityRights { }
    public class WksHostRights : SecurityRights { }
    public class WksSessionRights : SecurityRights { }

    public class GroupRights : SecurityRights
    {
        public GroupRights() { }

        public GroupRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority,
            ProxyAccountType accountType, bool isInherited, Guid? parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType, isInherited, parentId, parentName, propagationType) { }
    }

    public class HostRights : SecurityRights
    {
        public HostRights() { }

        public HostRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority,
            ProxyAccountType accountType, bool isInherited, Guid? parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType, isInherited, parentId, parentName, propagationType) { }
    }

    public class SessionRights : SecurityRights
    {
        public SessionRights() { }

        public SessionRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority,
            ProxyAccountType accountType, bool isInherited, Guid? parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType, isInherited, parentId, parentName, propagationType) { }
    }

    public class GroupRightsCollection : ProxyCollectionBase<GroupRights> { }
    public class HostRightsCollection : ProxyCollectionBase<HostRights> { }
    public class SessionRightsCollection : ProxyCollectionBase<SessionRights> { }
    public class WksHostRightsCollection : ProxyCollectionBase<WksHostRights> { }
    public class WksSessionRightsCollection : ProxyCollectionBase<WksSessionRights> { }

    /// <summary>
    /// The access entries of one group: rights on the group, on its hosts and on their sessions.
    /// </summary>
    public class GroupSecurity : ProxyWebBase
    {
        public GroupSecurity(Guid groupId)
        {
            GroupId = groupId;
        }

        public Guid GroupId { get; set; }
        public bool InheritPermissions { get; set; }
        public GroupRightsCollection GroupRights { get; set; }
        public HostRightsCollection HostRights { get; set; }
        public SessionRightsCollection SessionRights { get; set; }
    }

    /// <summary>
    /// The access entries of one host: rights on the host and on its sessions.
    /// </summary>
    public class HostSecurity : ProxyWebBase
    {
        public HostSecurity(Guid hostId)
        {
            HostId = hostId;
        }

        public Guid HostId { get; set; }
        public bool InheritPermissions { get; set; }
        public WksHostRightsCollection HostRights { get; set; }
        public WksSessionRightsCollection SessionRights { get; set; }
    }

    /// <summary>
    /// A stored access entry on the gateway: data, settings and operations masks of one account.
    /// </summary>
    public class GatewaySecurityAce : ProxyAccount
    {
        public int DataServicesAccessMask { get; set; }
        public int SettingsAccessMask { get; set; }
        public int OperationsAccessMask { get; set; }
    }

    /// <summary>
    /// A stored access entry on a group.
    /// </summary>
    public class GroupSecurityAce : ProxyAccount
    {
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public int GroupAccessMask { get; set; }
        public int HostAccessMask { get; set; }
        public int SessionAccessMask { get; set; }
        public bool InheritPermissions { get; set; }
        public bool IsInherited { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public PropagationType PropagatinType { get; set; }
    }

    /// <summary>
    /// A stored access entry on a host.
    /// </summary>
    public class HostSecurityAce : ProxyAccount
    {
        public Guid HostId { get; set; }
        public string HostName { get; set; }
        public int HostAccessMask { get; set; }
        public int SessionAccessMask { get; set; }
        public bool InheritPermissions { get; set; }
        public bool IsInherited { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
    }

    public class GatewaySecurityAceCollection : ProxyCollectionBase<GatewaySecurityAce> { }
    public class GroupSecurityAceCollection : ProxyCollectionBase<GroupSecurityAce> { }
    public class HostSecurityAceCollection : ProxyCollectionBase<HostSecurityAce> { }
}
