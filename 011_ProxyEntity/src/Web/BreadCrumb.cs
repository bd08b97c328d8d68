/*
 * Holds the current page name and the trail of links leading to it, for a breadcrumb bar.
 */
namespace Proxy.Entity.Web
{
    public class BreadCrumb : ProxyWebBase
    {
        public string CurrentTarget { get; set; }
        public BreadCrumbLinkCollection Links { get; set; }
    }
}
