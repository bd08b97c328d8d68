/*
 * Describes one host control connection for a web grid, combining raw fields with derived display
 * strings. HostNameKey joins the host name, the protocol-and-port text and the address.
 * HostNameKeyExt wraps that key with a Disconnect link, and the remaining display properties
 * format booleans, status and start time.
 */
using Proxy.Common.Utils;
using System;
using System.Net;

namespace Proxy.Entity.Web
{
    public class HostControlConnection : ProxyWebBase
    {
        public Guid Id { get; set; }
        public Guid GatewayId { get; set; }
        public Guid WorkstationId { get; set; }
        public String HostNameKey => HostName + " via " + ProtocolDisplay + " at " + IpAddress;

        /// <summary>
        /// Builds markup that calls DisconnectService with the workstation id in braced "B" format.
        /// Host name and address are HTML-encoded before they go into the markup.
        /// </summary>
        public String HostNameKeyExt => WebUtility.HtmlEncode(HostNameKey) + " <a href=\"javascript:void(0)\" onclick=\"this.blur();DisconnectService('" + WorkstationId.ToString("B") + "');\" class=\"k-link\">Disconnect</a>";

        public String HostName { get; set; }
        public String Subscription { get; set; }
        public String IpAddress { get; set; }
        public String Protocol { get; set; }
        public int Port { get; set; }
        public String ProtocolDisplay => Protocol + "|" + Port.ToString();

        public bool IsEncrypted { get; set; }
        public bool IsControlConnection { get; set; }
        public String ControlConnectionDisplay => IsControlConnection ? "Yes" : "No";

        public bool IsConnected { get; set; }
        public String IsConnectedDisplay => IsConnected ? "Yes" : "No";

        public bool IsInbound { get; set; }
        public String IsInboundDisplay => IsInbound ? "Yes" : "No";

        public long HostStatus { get; set; }
        /// <summary>
        /// Lowercase hex with a 0x prefix and no padding, so a status of 255 shows as "0xff".
        /// </summary>
        public String HostStatusDisplay => "0x" + HostStatus.ToString("x");

        public int Transience { get; set; }
        public String TransienceType => ProxyUtils.GetTransienceDescriptionString(Transience);

        public DateTime StartTime { get; set; }
        public String DateTimeFormat { get; set; }
        /// <summary>
        /// Formats with the DateTimeFormat set on this object, so that property has to be filled
        /// before this value is read.
        /// </summary>
        public String StartTimeDisplay => ProxyUtils.ToDateTimeString(StartTime, DateTimeFormat);
        public String DisconnectConn { get; set; }
    }

    public class HostControlConnectionCollection : ProxyCollectionBase<HostControlConnection>
    {
    }
}
