/*
 * Pairs display text with a value for one option in a sort selection list.
 */
using System;

namespace Proxy.Entity.Web
{
    public class SortListItem : ProxyWebBase
    {
        public String Text { get; set; }
        public String Value { get; set; }
    }

    public class SortListItemCollection : ProxyCollectionBase<SortListItem> { }
}
