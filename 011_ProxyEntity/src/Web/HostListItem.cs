/*
 * Pairs a host id with its station name for a host picker list, with a collection type to hold the
 * list.
 */
using System;

namespace Proxy.Entity.Web
{
    public class HostListItem : ProxyWebBase
    {
        public Guid HostId { get; set; }
        public String StationName { get; set; }
    }

    public class HostListItemCollection : ProxyCollectionBase<HostListItem>
    {
    }
}
