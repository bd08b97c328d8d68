/*
 * Web view model for the detail of one concurrent user session. It holds the session's connection,
 * per-service image strings and application identity. TargetConnection and Group derive display
 * values from HostKey, the IGS and IRP flags and the service counts. Unlike ActiveConcurrentUser,
 * the user category text takes the hosting flag as an argument.
 */
using System;
using Proxy.Common.Resources;
using Proxy.Common.Constants;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class ActiveConcurrentUserDetail : ProxyWebBase
    {
        public string AuthenticatedUser { get; set; }
        public string Authority { get; set; }
        public string Subscription { get; set; }
        public int IdentityId { get; set; }
        public Guid ConcurrentId { get; set; }
        public Guid GatewayId { get; set; }
        public int LicenseCount { get; set; }
        public string IpAddress { get; set; }
        public int ConnectedHostCount { get; set; }
        public UserCategoryEnum UserCategory { get; set; }
        /// <summary>
        /// Takes the hosting flag as a parameter instead of reading a stored property, so callers
        /// decide it at render time.
        /// </summary>
        public string UserCategoryDisplay(bool IsOperationHosted)
        {
            return GetUserCategoryDisplay(this.UserCategory, IsOperationHosted);
        }
        public Guid? WorkstationId { get; set; }
        public string DateTimeFormat { get; set; }
        public DateTime StartTime { get; set; }
        public string StartTimeDisplay
        {
            get
            {
                return ProxyUtils.ToDateTimeString(this.StartTime, this.DateTimeFormat);
            }
        }
        public string OtherGWConnectionImage { get; set; }
        public string MasterGWConnectionImage { get; set; }
        public string RecordingPlaybackImage { get; set; }
        public string GatewayRCConnectionImage { get; set; }
        public string WCGatewayConnectionImage { get; set; }
        public string ICImage { get; set; }
        public string RCImage { get; set; }
        public string CBImage { get; set; }
        public string FTImage { get; set; }
        public string RPImage { get; set; }
        public string RDImage { get; set; }
        public string CHImage { get; set; }
        public string SPImage { get; set; }
        public string TMImage { get; set; }
        public string RMImage { get; set; }
        public string SDImage { get; set; }
        public Guid? ClientWorkstationId { get; set; }
        public string ApplicationName { get; set; }

        // APP Id
        public string HostKey { get; set; }
        public Guid ProcessId { get; set; }
        public string AppGroup { get; set; }
        public string ClientKey { get; set; }
        public string StationName { get; set; }
        public bool IGS { get; set; }
        public bool IC { get; set; }
        public string ServiceText { get; set; }
        public Guid Id { get; set; }
        public int TotalDataServiceCount { get; set; }
        public int TotalInputControlCount { get; set; }
        public string GrantInputControl { get; set; }
        /// <summary>
        /// "Master" whenever HostKey is non-empty, otherwise "Client", including when HostKey is
        /// null.
        /// </summary>
        public string TargetConnection { get {
            if (!string.IsNullOrEmpty(this.HostKey))
                return "Master";
            else
                return "Client";
        } }
        /// <summary>
        /// Returns ApplicationName when IGS or IRP is set. Otherwise it returns "Remote Desktop
        /// Services", with an HTML "License in use" marker appended only when TotalDataServiceCount
        /// is 0 and TotalInputControlCount is above 0. For example, counts 0 and 2 add the marker,
        /// while 1 and 2 do not. The returned value can therefore contain markup.
        /// </summary>
        public string Group
        {
            get
            {
                if (this.IGS || this.IRP)
                    return this.ApplicationName;
                else
                    return "Remote Desktop Services" + ((this.TotalDataServiceCount == 0) && (this.TotalInputControlCount > 0) ? "<p title=\"License in use\" style=\"float:right;\" class=\"appicon check\"><span></span></p>" : string.Empty);
            }
        }
        /// <summary>
        /// Read by Group together with IGS.
        /// </summary>
        public bool IRP { get; set; }

        // Proxy client application
        public string DisconnectClient { get; set; }
    }

    /// <summary>
    ///A collection of ActiveConcurrentUserDetail objects
    /// </summary>
    /// 
    public class ActiveConcurrentUserDetailCollection : ProxyCollectionBase<ActiveConcurrentUserDetail>
    {
    }
}
