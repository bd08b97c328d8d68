/*
 * Describes one client connected through a gateway, for web display: identity, authentication,
 * machine, protocol and address, plus many string image fields and boolean flags that the UI
 * reads. Most members are plain properties. MachineNameDisplay and UserCategoryDisplay derive
 * display text from other fields, and the collection type adds a lookup by client key.
 */
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    public class ActiveClient : ProxyWebBase
    {
        public string ClientKey { get; set; }
        public Guid ProcessId { get; set; }
        public string TargetKey { get; set; }
        public string ClientTarget { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// Read-only alias of ClientName with no storage of its own, so setting ClientName is the
        /// only way to change it.
        /// </summary>
        public string Client => ClientName;
        public string ApplicationName { get; set; }
        public string ClientUser { get; set; }
        public string AuthenticatedUser { get; set; }
        public int IdentityId { get; set; }
        public string AuthenticationMethod { get; set; }
        public string MachineName { get; set; }

        // Strips any local domain name from machine name for display
        public String MachineNameDisplay
        {
            get
            {
                // Keeps the text before the first dot, so "ws01.corp.local" becomes "ws01"; a name
                // without a dot is returned unchanged.
                return MachineName.Contains(".") ? MachineName.Substring(0, MachineName.IndexOf(".", 0)) : MachineName;
            }
        }

        public String Protocol { get; set; }
        public String IpAddress { get; set; }

        public Boolean IGS { get; set; }
        public Boolean IC { get; set; }
        public String ServiceText { get; set; }
        public String ICImage { get; set; }
        public String RCImage { get; set; }
        public String CBImage { get; set; }
        public String FTImage { get; set; }
        public String RPImage { get; set; }
        public String RDImage { get; set; }
        public String CHImage { get; set; }
        public String SPImage { get; set; }
        public String TMImage { get; set; }
        public String RMImage { get; set; }
        public String SDImage { get; set; }
        public String StartTime { get; set; }
        public Boolean IRP { get; set; }
        public UserCategoryEnum UserCategory { get; set; }
        /// <summary>
        /// A method rather than a property because the text depends on a hosted flag the caller
        /// supplies; it passes UserCategory and that flag to GetUserCategoryDisplay.
        /// </summary>
        public String UserCategoryDisplay(bool IsOperationHosted) => GetUserCategoryDisplay(UserCategory, IsOperationHosted);
        public bool HostAllowsInputControl { get; set; }
        public Guid Id { get; set; }
        public Guid GatewayId { get; set; }
        public String GrantInputControl { get; set; }
        public String DisconnectClient { get; set; }
        public String Authority { get; set; }

        public String Subscription { get; set; }
    }

    public class ActiveClientCollection : ProxyCollectionBase<ActiveClient>
    {
        /// <summary>
        /// Linear scan comparing ClientKey with ordinal, case-sensitive string equality; it returns
        /// on the first match and returns false for an empty collection.
        /// </summary>
        public bool ClientExists(string clientKey)
        {
            foreach (ActiveClient client in this)
            {
                if (client.ClientKey.Equals(clientKey))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
