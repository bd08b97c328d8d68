using System;
using Proxy.Common.Enums;
using Proxy.Entity.Security;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// The signed-in account's maximum access to the gateway.
    /// </summary>
    public class GatewayAccessPermission : ProxyAccount
    {
        public int DataMaxAccess { get; set; }
        public int SettingMaxAccess { get; set; }
        public int OperationMaxAccess { get; set; }
    }

    /// <summary>
    /// One account's gateway rights with their display texts.
    /// </summary>
    public class ProxyGatewaySecurity : ProxyAccount
    {
        public GatewayDataRights DataRights { get; set; }
        public GatewaySettingsRights SettingsRights { get; set; }
        public GatewayOperationRights OperationRights { get; set; }
        public string DataRightsDisplay { get; set; }
        public string SettingRightsDisplay { get; set; }
        public string OperationRightsDisplay { get; set; }
    }

    public class ProxyGatewaySecurityCollection : ProxyCollectionBase<ProxyGatewaySecurity>
    {
    }

    /// <summary>
    /// One account's rights on a group, its hosts and their sessions.
    /// </summary>
    public class ProxyGroupSecurity : ProxyAccount
    {
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public bool IsInherited { get; set; }
        public PropagationType PropagationType { get; set; }
        public int GroupMaxAccess { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public GroupRights GroupRights { get; set; }
        public HostRights HostRights { get; set; }
        public SessionRights SessionRights { get; set; }
        public string GroupRightsDisplay { get; set; }
        public string HostRightsDisplay { get; set; }
        public string SessionRightsDisplay { get; set; }
    }

    public class ProxyGroupSecurityCollection : ProxyCollectionBase<ProxyGroupSecurity>
    {
    }

    /// <summary>
    /// One account's rights on a host and its sessions.
    /// </summary>
    public class ProxyHostSecurity : ProxyAccount
    {
        public string HostKey { get; set; }
        public string StationName { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public bool IsInherited { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public WksHostRights HostRights { get; set; }
        public WksSessionRights SessionRights { get; set; }
        public string HostRightsDisplay { get; set; }
        public string SessionRightsDisplay { get; set; }
    }

    public class ProxyHostSecurityCollection : ProxyCollectionBase<ProxyHostSecurity>
    {
    }
}
