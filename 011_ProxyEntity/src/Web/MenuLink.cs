/*
 * Describes one menu entry as text plus a controller and action target, with enabled and hide
 * flags and an id and parent id; SubMenuLinks nests child entries, so a menu forms a tree.
 */
namespace Proxy.Entity.Web
{
    public class MenuLink : ProxyWebBase
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public bool IsEnabled { get; set; }
        public string LinkText { get; set; }
        public string LinkController { get; set; }
        public string LinkAction { get; set; }
        public bool HideWhenDisabled { get; set; }
        public string Class { get; set; }

        public MenuLinkCollection SubMenuLinks { get; set; }
    }

    public class MenuLinkCollection : ProxyCollectionBase<MenuLink>
    {
    }
}
