/*
 * Describes one breadcrumb entry as text plus a controller and action pair, with IsLink telling
 * whether it is rendered as a link; the collection holds the trail.
 */
namespace Proxy.Entity.Web
{
    public class BreadCrumbLink : ProxyWebBase
    {
        public bool IsLink { get; set; }
        public string LinkText { get; set; }
        public string LinkController { get; set; }
        public string LinkAction { get; set; }
    }

    public class BreadCrumbLinkCollection : ProxyCollectionBase<BreadCrumbLink>
    {
    }
}
