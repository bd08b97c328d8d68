/*
 * Permission-list entry that adds an auto-recording permission string to the account and ACE data
 * inherited from AccountPermissionText.
 */
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class AutoRecPermissionText : AccountPermissionText
    {
        public string AutoRecordingPermission { get; set; }
    }

    public class AutoRecPermissionTextCollection : ProxyCollectionBase<AutoRecPermissionText>
    {
    }
}
