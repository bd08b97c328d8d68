/*
 * Records one audit event for a host, pairing the event type and time with identifying details of
 * the host and user. EventTypeDisplay is a plain property set by the caller rather than derived
 * from EventType. EventTimeDisplay formats EventTime with this object's own DateTimeFormat, so
 * that format has to be set before the display value is read.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;

namespace Proxy.Entity.Web
{
    public class UserAudit : ProxyWebBase
    {
        public Guid HostId { get; set; }

        public EventType EventType { get; set; }
        public String EventTypeDisplay { get; set; }
        public DateTime EventTime { get; set; }
        public String DateTimeFormat { get; set; }
        public String EventTimeDisplay => ProxyUtils.ToDateTimeString(EventTime, DateTimeFormat);
        public string HostKey { get; set; }

        public String UserName { get; set; }
        public String StationName { get; set; }
        public String MachineName { get; set; }
        public String DNSName { get; set; }
        public String HostPIN { get; set; }
        public String IpAddress { get; set; }
        public String LastKnownIpAddress { get; set; }
        public String Protocol { get; set; }
        public int Port { get; set; }
        public String SerialNumber { get; set; }
        public int HostCRC { get; set; }
        public String HostVersion { get; set; }
        public String OperatingSystem { get; set; }
        public String MacAddress { get; set; }
    }
}
