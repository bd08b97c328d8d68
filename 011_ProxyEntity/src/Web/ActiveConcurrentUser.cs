/*
 * Web view model for one active concurrent user session, used in lists. Identity, gateway, licence
 * and timing values are set from outside. The display properties compute their text from those
 * values on every read, through ProxyWebBase and ProxyUtils.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class ActiveConcurrentUser : ProxyWebBase
    {
        public string AuthenticatedUser { get; set; }
        public string Authority { get; set; }
        public string Subscription { get; set; }
        public int IdentityId { get; set; }
        public Guid ConcurrentId { get; set; }
        /// <summary>
        /// String form of ConcurrentId, usable as a key; Guid.ToString() gives the 36-character
        /// hyphenated form.
        /// </summary>
        public string ConcurrentIdKey { get { return this.ConcurrentId.ToString(); } }
        public Guid GatewayId { get; set; }
        public int LicenseCount { get; set; }
        public string IpAddress { get; set; }
        public int ConnectedHostCount { get; set; }
        public UserCategoryEnum UserCategory { get; set; }

        public bool IsOperationModeHosted { get; set; }

        /// <summary>
        /// Uses this object's own IsOperationModeHosted, so that flag must be set before this is
        /// read for the hosted text to apply.
        /// </summary>
        public string UserCategoryDisplay
        {
            get
            {
                return GetUserCategoryDisplay(this.UserCategory, this.IsOperationModeHosted);
            }
        }

        public Guid? WorkstationId { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        /// <summary>
        /// Formats StartTime with the per-object DateTimeFormat, so each row carries its own format
        /// string.
        /// </summary>
        public string StartTimeDisplay
        {
            get
            {
                return ProxyUtils.ToDateTimeString(this.StartTime, this.DateTimeFormat);
            }
        }

        /// <summary>
        /// Image values are plain strings set by the caller; nothing here derives them.
        /// </summary>
        public string OtherGWConnectionImage { get; set; }
        public string MasterGWConnectionImage { get; set; }
        public string RecordingPlaybackImage { get; set; }
        public string GatewayRCConnectionImage { get; set; }
        public string WCGatewayConnectionImage { get; set; }
        /// <summary>
        /// Set by the caller alongside the row, not computed from this collection.
        /// </summary>
        public int TotalCount { get; set; }

        //security permissions
        public bool ViewDetailPermission { get; set; }
    }

    /// <summary>
    ///A collection of ActiveConcurrentUser objects
    /// </summary>
    /// 
    public class ActiveConcurrentUserCollection : ProxyCollectionBase<ActiveConcurrentUser>
    {
    }
}
