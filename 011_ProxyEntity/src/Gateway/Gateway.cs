using System;

namespace Proxy.Entity.Gateway
{
    /// <summary>
    /// A gateway server as the database registers it.
    /// </summary>
    public class Gateway : ProxyBase
    {
        public Guid GatewayId { get; set; }
        public string DisplayName { get; set; }
        public string ServerName { get; set; }
        public string RunAs { get; set; }
        public string GatewayVersion { get; set; }
    }
}
