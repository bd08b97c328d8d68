using System;
using System.Collections.Generic;
using System.Linq;

using Proxy.Common.Enums;
using Proxy.Entity.Security;
using ProxySecurityType = ProxySDKv10.ProxySecurityType;

namespace Proxy.Security
{
    /// <summary>
    /// Turns stored access masks into rights objects and their display text, using the rights the
    /// gateway defines for each security type (GatewayManager.GatewayRightsList: by type name the
    /// specific rights, by type name + "General" the general ones). A rights object's
    /// GeneralRightsKey names its general rights. Host rights on a host are the host rights of a
    /// group, and so are session rights.
    /// </summary>
    public class ProxySecurityParser
    {
        private const string General = "General";
        private readonly Dictionary<string, Dictionary<int, string>> m_RightsList;

        public ProxySecurityParser(Dictionary<string, Dictionary<int, string>> rightsList)
        {
            m_RightsList = rightsList;
        }

        public GatewayDataRights ParseGatewayDataRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool parseAccessMask, string locale)
        {
            return Parse<GatewayDataRights>(ProxySecurityType.sectypeGatewayDataServices, accessMask, identityId, accountName, accountId, accountAuthority, accountType, parseAccessMask);
        }

        public GatewaySettingsRights ParseGatewaySettingsRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool parseAccessMask, string locale)
        {
            return Parse<GatewaySettingsRights>(ProxySecurityType.sectypeGatewaySettings, accessMask, identityId, accountName, accountId, accountAuthority, accountType, parseAccessMask);
        }

        public GatewayOperationRights ParseGatewayOperationRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool parseAccessMask, string locale)
        {
            return Parse<GatewayOperationRights>(ProxySecurityType.sectypeGatewayOperations, accessMask, identityId, accountName, accountId, accountAuthority, accountType, parseAccessMask);
        }

        public GroupRights ParseGroupRights(GroupSecurityAce ace, bool parseAccessMask, string locale)
        {
            return Parse<GroupRights>(ProxySecurityType.sectypeGroupGroupAccess, ace.GroupAccessMask, ace, parseAccessMask);
        }

        public HostRights ParseHostRights(GroupSecurityAce ace, bool parseAccessMask, string locale)
        {
            return Parse<HostRights>(ProxySecurityType.sectypeGroupHostAccess, ace.HostAccessMask, ace, parseAccessMask);
        }

        public SessionRights ParseSessionRights(GroupSecurityAce ace, bool parseAccessMask, string locale)
        {
            return Parse<SessionRights>(ProxySecurityType.sectypeGroupSessionAccess, ace.SessionAccessMask, ace, parseAccessMask);
        }

        public GroupRights ParseGroupRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority)
        {
            return Parse<GroupRights>(ProxySecurityType.sectypeGroupGroupAccess, accessMask, identityId, accountName, accountId, accountAuthority, ProxyAccountType.Interactive, false);
        }

        public HostRights ParseHostRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority)
        {
            return Parse<HostRights>(ProxySecurityType.sectypeGroupHostAccess, accessMask, identityId, accountName, accountId, accountAuthority, ProxyAccountType.Interactive, false);
        }

        public SessionRights ParseSessionRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority)
        {
            return Parse<SessionRights>(ProxySecurityType.sectypeGroupSessionAccess, accessMask, identityId, accountName, accountId, accountAuthority, ProxyAccountType.Interactive, false);
        }

        public WksHostRights ParseWksHostRights(HostSecurityAce ace, bool parseAccessMask, string locale)
        {
            WksHostRights rights = Parse<WksHostRights>(ProxySecurityType.sectypeGroupHostAccess, ace.HostAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, parseAccessMask);
            return Inherit(rights, ace.IsInherited, ace.ParentId, ace.ParentName);
        }

        public WksSessionRights ParseWksSessionRights(HostSecurityAce ace, bool parseAccessMask, string locale)
        {
            WksSessionRights rights = Parse<WksSessionRights>(ProxySecurityType.sectypeGroupSessionAccess, ace.SessionAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, parseAccessMask);
            return Inherit(rights, ace.IsInherited, ace.ParentId, ace.ParentName);
        }

        public WksHostRights ParseWksHostRights(string accountName, string accountId, int accessMask, int identityId, string accountAuthority)
        {
            return Parse<WksHostRights>(ProxySecurityType.sectypeGroupHostAccess, accessMask, identityId, accountName, accountId, accountAuthority, ProxyAccountType.Interactive, false);
        }

        public WksSessionRights ParseWksSessionRights(string accountName, string accountId, int accessMask, int identityId, string accountAuthority)
        {
            return Parse<WksSessionRights>(ProxySecurityType.sectypeGroupSessionAccess, accessMask, identityId, accountName, accountId, accountAuthority, ProxyAccountType.Interactive, false);
        }

        /// <summary>
        /// The name of the general right that the mask is, else the names of the specific rights
        /// it holds, comma separated.
        /// </summary>
        public string GetPermissionText(int accessMask, string generalRightsKey, string locale)
        {
            string name;
            if (Rights(generalRightsKey).TryGetValue(accessMask, out name))
            {
                return name;
            }
            string specificKey = generalRightsKey.Substring(0, generalRightsKey.Length - General.Length);
            return string.Join(", ", Rights(specificKey).Where(r => r.Key != 0 && (accessMask & r.Key) == r.Key).Select(r => r.Value));
        }

        private Dictionary<int, string> Rights(string key)
        {
            Dictionary<int, string> rights;
            return m_RightsList.TryGetValue(key, out rights) ? rights : new Dictionary<int, string>();
        }

        /// <summary>
        /// A rights object for the mask; parsed for editing, its computed mask starts as the
        /// stored one.
        /// </summary>
        private static T Parse<T>(ProxySecurityType securityType, int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool parseAccessMask)
            where T : SecurityRights, new()
        {
            return new T
            {
                AccessMask = accessMask,
                ComputedAccessMask = parseAccessMask ? accessMask : 0,
                IdentityId = identityId,
                AccountName = accountName,
                AccountId = accountId,
                AccountAuthority = accountAuthority,
                AccountType = accountType,
                GeneralRightsKey = securityType + General
            };
        }

        private static T Parse<T>(ProxySecurityType securityType, int accessMask, GroupSecurityAce ace, bool parseAccessMask)
            where T : SecurityRights, new()
        {
            T rights = Parse<T>(securityType, accessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, parseAccessMask);
            rights.PropagationType = ace.PropagatinType;
            return Inherit(rights, ace.IsInherited, ace.ParentId, ace.ParentName);
        }

        private static T Inherit<T>(T rights, bool isInherited, Guid? parentId, string parentName) where T : SecurityRights
        {
            rights.IsInherited = isInherited;
            rights.ParentId = parentId;
            rights.ParentName = parentName;
            return rights;
        }
    }
}
