/*
 * Holds a service user's account fields and derives an email and a phone from one pipe-separated
 * description; a typed collection of such users follows.
 */
using Proxy.Entity.Core;
using System.Linq;

namespace Proxy.Entity.Web
{
    public class ServiceUser : ProxyWebBase
    {
        public string ServiceUserSID { get; set; }

        public string ServiceUserSAMName { get; set; }

        public string ServiceUserDescription { get; set; }

        /// <summary>
        /// Text before the first '|', or the whole description when it has none; "x|y" gives "x",
        /// and "x" alone gives "x".
        /// </summary>
        public string ServiceUserEmailAddress
        {
            get
            {
                if (string.IsNullOrEmpty(ServiceUserDescription))
                    return string.Empty;

                return ServiceUserDescription.Contains('|') ? ServiceUserDescription.Split('|')[0] : ServiceUserDescription;
            }
        }

        /// <summary>
        /// Text between the first and second '|', or empty when there is no pipe; "x|y|z" gives
        /// "y".
        /// </summary>
        public string ServiceUserPhoneNumber
        {
            get
            {
                if (string.IsNullOrEmpty(ServiceUserDescription))
                    return string.Empty;

                return ServiceUserDescription.Contains('|') ? ServiceUserDescription.Split('|')[1] : string.Empty;
            }
        }

        public string ServiceUserDisplayName { get; set; }
        
        public bool ServiceUserAccountEnabled { get; set; }

        public bool IsNewUser { get; set; }
    }

    /// <summary>
    /// Declares no members of its own.
    /// </summary>
    public class ServiceUserCollection : ProxyCollectionBase<ServiceUser>
    {
        
    }
}
