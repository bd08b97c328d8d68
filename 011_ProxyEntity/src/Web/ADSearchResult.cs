/*
 * Carries one directory search hit as account name, display name, email, id, authority and account
 * type, plus a collection type that holds a list of such hits.
 */
using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class ADSearchResult : ProxyWebBase
    {
        public String AccountName { get; set; }
        public String DisplayName { get; set; }
        public String EmailAddress { get; set; }
        public String AccountId { get; set; }
        public String AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
    }

    public class ADSearchResultCollection : ProxyCollectionBase<ADSearchResult>
    {
    }
}
