using System.Collections.Generic;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// One display row of the gateway or host settings views.
    /// </summary>
    public class SettingItem : ProxyWebBase
    {
        public string Description { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Null when the row carries no edit state at all.
        /// </summary>
        public bool? EditPermission { get; set; }
        public string SettingValue { get; set; }
        /// <summary>
        /// The group of the row: a SettingGroup on the gateway view, a group number on the host view.
        /// </summary>
        public object GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupPrefix { get; set; }
        public int SettingType { get; set; }
    }

    public class SettingItemCollection : ProxyCollectionBase<SettingItem>
    {
    }

    /// <summary>
    /// Kinds of setting rows; both views show display rows.
    /// </summary>
    public static class SettingType
    {
        public const int Display = 2;
    }
}
