using System;

namespace Proxy.Mono.Utility.PrxPlatformInfo
{
#pragma warning disable CA1416 // macOS is not a supported platform for this class

    /// <summary>
    /// Reports no proxies and keeps no per-URL state, so every lookup returns empty or null.
    /// </summary>
    public class WebProxyConfiguration : IWebProxyConfiguration
	{
        public WebProxyConfiguration()
		{
		}
		
		#region IWebProxyConfiguration Members
        public ProxyServerDef[] GetWebProxiesForUrl(Uri Url, ProxyListCompleteHandler Callback)
		{
			return new ProxyServerDef[0];
		}

		public void SetLastConnectMethodForUrl(Uri TargetUrl, ProxyServerDef ProxyServer)
		{
		}

		public ProxyServerDef GetLastConnectMethodForUrl(Uri TargetUrl)
		{
			return null;
		}

		public void ClearConnectMethodCache()
		{
		}

		#endregion
	}
#pragma warning restore CA1416
}
