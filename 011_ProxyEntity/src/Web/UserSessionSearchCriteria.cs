/*
 * Collects the filters, paging and sort settings for a search of recorded sessions: station,
 * machine, user and authority filters, optional time bounds and span limits, page number and size,
 * and the caller's time offset and date format. The nullable time and span fields can stay unset
 * instead of carrying a default value.
 */
using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class UserSessionSearchCriteria : ProxyWebBase
    {
        public String StationName { get; set; }
        public String MachineName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string StartedBy { get; set; }
        public string Subscription { get; set; }
        public string StartedByAuthority { get; set; }
        public Nullable<int> StartRecSpan { get; set; }
        public Nullable<int> EndRecSpan { get; set; }
        public int PageNumber { get; set; }
        public int RowsPerPage { get; set; }
        public String SortExpression { get; set; }

        public String WorkstationUser { get; set; }

        public TimeSpan LocalTimeOffset { get; set; }
        public String DateTimeFormat { get; set; }
        
        public UserCategoryEnum UserCategory { get; set; }
        public String WorkstationId { get; set; }
    }
}
