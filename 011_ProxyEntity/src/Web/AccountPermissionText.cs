/*
 * Web view model for one account entry in a permission list, turning its ACE type into display
 * text.
 */
using System.Security.AccessControl;

using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class AccountPermissionText : ProxyWebBase
    {
        public string AccountFullName { get; set; }

        public string AccountSid { get; set; }

        public AceType AceType { get; set; }

        /// <summary>
        /// AccessAllowed gives "Allow" and AccessDenied gives "Deny"; any other AceType, such as an
        /// audit entry, gives an empty string.
        /// </summary>
        public string AceTypeText
        {
            get 
            { 
                switch (AceType) 
                {
                    case AceType.AccessAllowed:
                        return "Allow";
                    case AceType.AccessDenied:
                        return "Deny";
                    default:
                        return string.Empty;
                }
            }
        }
    }

    public class AccountPermissionTextCollection : ProxyCollectionBase<AccountPermissionText>
    {
    }
}
