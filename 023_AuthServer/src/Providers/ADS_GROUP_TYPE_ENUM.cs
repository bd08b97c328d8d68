/*
 * Active Directory group type flags; 0x80000000 needs unchecked because it overflows int.
 */
using Proxy.Identity;
using System.Net.Http;
using System.Net.Http.Headers;
using System.DirectoryServices;
using Proxy.Interface.Log;

namespace AuthServer.Providers
{
    public enum ADS_GROUP_TYPE_ENUM
    {
        ADS_GROUP_TYPE_SECURITY_ENABLED = unchecked((int)0x80000000),
        ADS_GROUP_TYPE_GLOBAL_GROUP = 0x2,
        ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP = 0x4,
        /// <summary>
        /// Shares 0x4 with the domain-local member, so both names are equal values.
        /// </summary>
        ADS_GROUP_TYPE_LOCAL_GROUP = 0x4,
        ADS_GROUP_TYPE_UNIVERSAL_GROUP = 0x8,
    }
}
