/*
 * Web view models for a hosted subscription: one holds its configured limits and permissions, the
 * other pairs each limit with its current usage.
 */
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class HostedSubscription : ProxyWebBase
    {
        public string SubscriptionName { get; set; }
        public int AdminUserLimit { get; set; }
        public int ConcurrentUserLimit { get; set; }
        public int ManagedHostLimit { get; set; }
        public bool LogoUploaded { get; set; }
        public string Licenses { get; set; }
        public bool EditPermission { get; set; }
        public bool DeletePermission { get; set; }
        public DataState DataState { get; set; }

    }

    /// <summary>
    /// Each InUse value corresponds to the limit of the same name.
    /// </summary>
    public class HostedSubscriptionUsage : ProxyWebBase
    {
        public string SubscriptionName { get; set; }
        public int AdminUserLimit { get; set; }
        public int ConcurrentUserLimit { get; set; }
        public int ManagedHostLimit { get; set; }
        public int AdminUserInUse { get; set; }
        public int ConcurrentUserInUse { get; set; }
        public int ManagedHostInUse { get; set; }


    }
}
