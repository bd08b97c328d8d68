/*
 * Describes a per-object context menu and its links for the web console.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class ContextMenu : ProxyWebBase
    {
        public string ObjectId { get; set; }
        public string ObjectKey { get; set; }
        /// <summary>
        /// "m" plus ObjectId with its braces removed, so "{ab-12}" becomes "mab-12"; ObjectId must
        /// be set, or Replace throws.
        /// </summary>
        public string MenuId { get { return "m" + ObjectId.Replace("{", "").Replace("}", ""); } }
        public ContextMenuLinkCollection Items { get; set; }

    }

    public class ContextMenuLink : ProxyWebBase
    {
        public string LinkText { get; set; }
        public string LinkAction { get; set; }
        public ContextMenuLinkType LinkType { get; set; }
    }

    public class ContextMenuLinkCollection : ProxyCollectionBase<ContextMenuLink>
    {
    }
}
