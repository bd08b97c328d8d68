using System;

namespace Proxy.Mono.Utility.PrxPlatformInfo
{
    /// <summary>
    /// What the platform tells the product about the machine, its user and its network. Each
    /// platform (the .NET web apps, the Mac agent) implements it and sets Global.Handler.
    /// </summary>
    public interface IPrxPlatformInfoHandler
    {
        string CurrentUsername { get; }
        string MachineName { get; }
        string PlatformName { get; }
        Version PlatformVersion { get; }
        string PlatformVersionAsString { get; set; }
        ushort PlatformID { get; }
        string PlatformVersionName { get; }
        string FullyQualifiedDomainName { get; }
        string MACAddresses { get; }
        int SessionId { get; }
        bool IsDCReachable { get; }
        IWebProxyConfiguration WebProxyConfiguration { get; }
        string IPv4Address { get; }
        void GetConnectionNegotiatorEncryptionKeyLengths(out uint Min, out uint Max, out uint Desired);
        string ClientUniqueCode { get; }
        string SystemUserName { get; }
    }

    /// <summary>
    /// The web proxies to use for a URL, and the connect method that last worked for it.
    /// </summary>
    public interface IWebProxyConfiguration
    {
        ProxyServerDef[] GetWebProxiesForUrl(Uri Url, ProxyListCompleteHandler Callback);
        void SetLastConnectMethodForUrl(Uri TargetUrl, ProxyServerDef ProxyServer);
        ProxyServerDef GetLastConnectMethodForUrl(Uri TargetUrl);
        void ClearConnectMethodCache();
    }

    /// <summary>
    /// One web proxy server.
    /// </summary>
    public class ProxyServerDef
    {
    }

    /// <summary>
    /// Called when a proxy list that was looked up asynchronously is complete.
    /// </summary>
    public delegate void ProxyListCompleteHandler(Uri Url, ProxyServerDef[] ProxyServers);

    /// <summary>
    /// The process's platform information handler.
    /// </summary>
    public static class Global
    {
        public static IPrxPlatformInfoHandler Handler { get; set; }
    }
}
