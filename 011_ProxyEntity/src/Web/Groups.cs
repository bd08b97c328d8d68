using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// A host group as the signed-in user sees it, with the user's maximum access to it.
    /// </summary>
    public class UserGroup : ProxyWebBase
    {
        public Guid GroupId { get; set; }
        public Guid? ParentGroupId { get; set; }
        public string GroupName { get; set; }
        public string ParentGroupName { get; set; }
        public string GroupDescription { get; set; }
        public GroupType GroupType { get; set; }
        public int Level { get; set; }
        public bool InheritPermissions { get; set; }
        public int GroupMaxAccess { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public bool IsGWAAccessAllowed { get; set; }
        public int HostCount { get; set; }
        public bool HasChildren { get; set; }
    }

    public class UserGroupCollection : ProxyCollectionBase<UserGroup>
    {
    }

    public class GroupsList : ProxyWebBase
    {
    }

    public class NewAce : ProxyWebBase
    {
    }

    public class DomainInfoCollection : ProxyWebBase
    {
    }
}
