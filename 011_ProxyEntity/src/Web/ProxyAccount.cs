/*
 * Describes an account for the web UI with identity, authority, type and contact fields, and a
 * last-login time that discards very early dates.
 */
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    public class ProxyAccount : ProxyWebBase
    {
        public int IdentityId { get; set; }
        public String AccountId { get; set; }
        public String AccountName { get; set; }
        public String AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
        private DateTime? _lastlogin = null;
        public DateTime? LastLogin
        {
            get
            {
                return _lastlogin;
            }
            set
            {
                // Any value dated before the year 1602, such as DateTime.MinValue, is stored as
                // null, so readers see either a date from 1602 on or no date at all.
                if (value.HasValue && value.Value.Year >= 1602)
                    _lastlogin = value;
                else
                    _lastlogin = null;
            }
        }
        public String EmailAddress { get; set; }
        public String DisplayName { get; set; }
        public String AccountImage { get; set; }
    }

    public class ProxyAccountCollection : ProxyCollectionBase<ProxyAccount>
    {
    }
}
