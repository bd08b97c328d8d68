using System;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// One listener of a gateway that clients may log in through.
    /// </summary>
    public class LoginGateway : ProxyWebBase
    {
        public Guid GatewayId { get; set; }
        public string ServerName { get; set; }
        public string ProtocolName { get; set; }
        public int ProtocolOrder { get; set; }
        public int Port { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class LoginGatewayCollection : ProxyCollectionBase<LoginGateway>
    {
    }
}
