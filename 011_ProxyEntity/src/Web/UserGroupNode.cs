/*
 * Describes one node of the user group tree with its id, parent, name, permissions and GroupType
 * flags. The IsGroupType properties test GroupType in two ways: kind checks compare a masked value
 * for equality, and flag checks test single flags.
 */
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    public class UserGroupNode : ProxyWebBase
    {
        public Guid GroupId { get; set; }
        public string DisplayGroupId { get; set; }
        public string ParentGroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
        public bool InheritPermissions { get; set; }
        public GroupType GroupType { get; set; }
        public bool ModifyPermission { get; set; }

        /// <summary>
        /// ANDing with 0xFF00FFFF clears bits 16 through 23 of GroupType before the equality test;
        /// the next six kind checks use the same mask.
        /// </summary>
        public bool IsGroupTypeNormal => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.Normal;
        public bool IsGroupTypeAllHosts => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.AllHosts;
        public bool IsGroupTypeTransient => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.TransientHosts;
        public bool IsGroupTypeTerminalServices => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.TerminalServices;
        public bool IsGroupTypeMyHosts => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.MyHosts;
        public bool IsGroupTypeUnmanaged => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.UnmanagedHosts;
        public bool IsGroupTypeSystemInfo => (GroupType & unchecked((GroupType)0xFF00FFFF)) == GroupType.SystemInfo;
        /// <summary>
        /// These three checks require every bit of the named flag to be set, whatever the other
        /// bits of GroupType hold.
        /// </summary>
        public bool IsGroupTypeSystem => (GroupType & GroupType.System) == GroupType.System;
        public bool IsGroupTypeSticky => (GroupType & GroupType.Sticky) == GroupType.Sticky;
        public bool IsGroupTypeAD => (GroupType & GroupType.AD) == GroupType.AD;
    }
}
