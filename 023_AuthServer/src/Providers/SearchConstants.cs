/*
 * Holds MAX_LIMIT, the largest result count an account search accepts.
 */
using Proxy.Identity.PIMInterfaceAbstract;

namespace AuthServer.Providers
{
    public class SearchConstants
    {
        public SearchConstants() { }
        public static int MAX_LIMIT = 1000;
    }
}
