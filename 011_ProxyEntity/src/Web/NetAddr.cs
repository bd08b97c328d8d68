/*
 * Holds one indexed network address entry with a custom text field, plus a collection type for a
 * list of them.
 */
using System;

namespace Proxy.Entity.Web
{
    public class NetAddr : ProxyWebBase
    {
        public int Index { get; set; }
        public String Addr { get; set; }
        public String Custom { get; set; }
    }

    public class NetAddrCollection : ProxyCollectionBase<NetAddr>
    {
    }
}
