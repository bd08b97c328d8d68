/*
 * Bundles the user groups and host entries that a dashboard view shows together.
 */
using System.Collections.Generic;

namespace Proxy.Entity.Web
{
    public class DashboardData : ProxyBase
    {
        public IEnumerable<UserGroup> UserGroups { get; set; }
        public IEnumerable<DashboardUserHost> DashboardUserHosts { get; set; }
    }
}
