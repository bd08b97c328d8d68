/*
 * Represents one host row on a dashboard, with feature flags and a connection count that drive
 * computed display properties. Each feature flag has a matching Image property that returns "on"
 * when the flag is set and an empty string otherwise. ConnStatusColor combines ConnectionCount and
 * LastStatus into one status color.
 */
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    public class DashboardUserHost : ProxyWebBase
    {
        public Guid HostId { get; set; }
        public DateTime LastConnect { get; set; }
        public LastHostStatus LastStatus { get; set; }
        public string DisplayName { get; set; }
        public string StationName { get; set; }
        public string IpAddress { get; set; }
        public bool Enc { get; set; }
        public bool RevC { get; set; }
        public bool Rec { get; set; }
        public bool RC { get; set; }
        public bool CB { get; set; }
        public bool FT { get; set; }
        public bool RP { get; set; }
        public bool RD { get; set; }
        public bool CH { get; set; }
        public int ConnectionCount { get; set; }
        /// <summary>
        /// Any positive count yields "on"; zero or a negative count yields an empty string.
        /// </summary>
        public String ConnStatusImage => ConnectionCount > 0 ? "on" : string.Empty;
        public String ConnStatusColor
        {
            get
            {
                if (ConnectionCount > 0)
                {
                    return "green";
                }
                // Reached only when there is no live connection: a host whose last status is
                // neverConnected shows yellow and any other status shows grey, so ConnectionCount
                // 0 with neverConnected gives "yellow".
                return LastStatus == LastHostStatus.neverConnected ? "yellow" : "grey";
            }
        }
        public String EncImage => Enc ? "on" : string.Empty;

        public String RevCImage => RevC ? "on" : string.Empty;

        public String RecImage => Rec ? "on" : string.Empty;
        public String RCImage => RC ? "on" : string.Empty;
        public String CBImage => CB ? "on" : string.Empty;
        public String FTImage => FT ? "on" : string.Empty;
        public String RPImage => RP ? "on" : string.Empty;
        public String RDImage => RD ? "on" : string.Empty;
        public String CHImage => CH ? "on" : string.Empty;
    }

    public class DashboardUserHostCollection : ProxyCollectionBase<DashboardUserHost>
    {
    }
}
