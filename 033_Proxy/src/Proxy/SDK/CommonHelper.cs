using Proxy.Common.Utils;

namespace Proxy.SDK
{
    /// <summary>
    /// The common functions the managers and helpers call through an instance; each is the one
    /// in Proxy.Common's ProxyUtils.
    /// </summary>
    public class CommonHelper
    {
        public string GetMd5Hash(string input)
        {
            return ProxyUtils.GetMd5Hash(input);
        }
    }
}
