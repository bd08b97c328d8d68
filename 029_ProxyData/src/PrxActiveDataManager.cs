/*
 * Reads live session data through calls on Db and copies each returned row into display entities,
 * either for paged grids or for single-record detail views. Paged methods take a page number and
 * rows per page, read the overall total from the TotalCount column of the rows, shift start times
 * by the caller's local offset and attach or apply a date format. By-id methods keep the last row
 * read and return null when no row comes back. Several methods turn service flags into image keys
 * through ImageHelper, rename protocol "IP" to "UDP", and hide every service image for gateway and
 * recording-playback rows.
 */
#region References
#region System
using System;
using System.Data.Objects;
#endregion

#region Proxy
using Proxy.Common.Enums;
using Proxy.Entity.Active;
using Proxy.Entity.Web;
using Proxy.Common.Utils;
#endregion
#endregion

namespace Proxy.Data
{
    /// <summary>
    /// Declares no fields of its own. Every method calls a Db procedure, enumerates the
    /// ObjectResult once inside a using block and copies columns into new entity objects, so calls
    /// share no state apart from whatever Db keeps.
    /// </summary>
    public class PrxActiveDataManager : ProxyDataManager
    {
         /// <summary>
         /// Does no work of its own. Db, which every method here uses, is not declared in this
         /// class, so it comes from the ProxyDataManager base.
         /// </summary>
         public PrxActiveDataManager()
        {
        }
        #region "GetActiveConcurrentData"
        /// <summary>
        /// Gets all the active concurrent user details.
        /// </summary>
        /// <param name="pageNumber">Page number for pagination.</param>
        /// <param name="rowsPerPage">Total rows per page.</param>
        /// <param name="sortExpression">Sort expression for sorting.</param>
        /// <param name="totalCount">Total row count.</param>
        /// <param name="localTimeOffset">Local time offset.</param>
        /// <returns>A collection of Active Concurrent User entities.</returns>
        public ActiveConcurrentUserCollection GetActiveConcurrentData(int pageNumber,
                                                   int rowsPerPage,
                                                   string sortExpression,
                                                   out int totalCount,
                                                   TimeSpan localTimeOffset,
                                                   string dateTimeFormat)
        {
            // The collection is created before the query runs, so a result with no rows returns an
            // empty collection, never null.
            ActiveConcurrentUserCollection concurrentCollection = new ActiveConcurrentUserCollection();
            // The out parameter must be assigned on every path. It stays 0 when the result has no
            // rows.
            totalCount = 0;

            // The using block disposes the ObjectResult after the loop. An ObjectResult can be
            // enumerated only once, so every row must be copied during this single pass.
            using (ObjectResult<ConcurrentUserView> resultSet =
                Db.GetConcurrentUser(pageNumber,
                                     rowsPerPage,
                                     sortExpression))
            {
                // Rows arrive in the page and sort order that Db applies to pageNumber,
                // rowsPerPage and sortExpression. No further sorting or slicing happens here.
                foreach (ConcurrentUserView view in resultSet)
                {
                    // The total across all pages arrives as a column on each row, not as a
                    // separate result. The guard copies it from the first row that reports a
                    // non-zero value, and later rows are ignored. For example, rows reporting 60
                    // give totalCount 60 whether the page holds 25 rows or 10.
                    if (totalCount == 0)
                    {
                        totalCount = view.TotalCount;
                    }
                    ActiveConcurrentUser concurrentUser = new ActiveConcurrentUser();
                    // Each entity also keeps its own row's TotalCount, separate from the out
                    // value.
                    concurrentUser.TotalCount = view.TotalCount;
                    concurrentUser.ConcurrentId = view.ConcurrentId;
                    concurrentUser.GatewayId = view.GatewayId;
                    concurrentUser.LicenseCount = view.LicenseCount;
                    concurrentUser.AuthenticatedUser = view.AuthenticatedUser;
                    concurrentUser.Authority = view.Authority;
                    // The view's Tenant column is exposed as Subscription on the entity.
                    concurrentUser.Subscription = view.Tenant;
                    concurrentUser.IdentityId = view.IdentityId;
                    concurrentUser.IpAddress = view.IpAddress;
                    concurrentUser.ConnectedHostCount = view.HostCount;
                    // Each boolean connection flag becomes either an image key or an empty string.
                    // PGW true gives "pgw", false gives "". The detail method fills the same five
                    // properties with "nodisplay" instead of an empty string.
                    concurrentUser.OtherGWConnectionImage = view.PGW ? "pgw" : String.Empty;
                    concurrentUser.RecordingPlaybackImage = view.PRP ? "prp" : String.Empty;
                    concurrentUser.MasterGWConnectionImage = view.PMC ? "pmc" : String.Empty;
                    concurrentUser.WCGatewayConnectionImage = view.PWC ? "pwc" : String.Empty;
                    concurrentUser.GatewayRCConnectionImage = view.PRC ? "prc" : String.Empty;
                    // The cast succeeds for any integer. A value with no named UserCategoryEnum
                    // member still produces an enum value, just an unnamed one.
                    concurrentUser.UserCategory = (UserCategoryEnum)view.UserCategory;
                    concurrentUser.IpAddress = view.IpAddress;
                    concurrentUser.WorkstationId = view.WorkstationId;
                    // The stored start time is shifted by the caller's offset. For example, 14:00
                    // with an offset of -05:00 becomes 09:00. The format string is only attached
                    // here and is not applied.
                    concurrentUser.StartTime = view.StartTime.Add(localTimeOffset);
                    concurrentUser.DateTimeFormat = dateTimeFormat;
                    concurrentCollection.Add(concurrentUser);
                }
            }
            // Holds one entity per row read, in the order Db returned them.
            return concurrentCollection;
        }
        #endregion

        #region "GetActiveConcurrentDetailData"
        /// <summary>
        /// Gets all the active concurrent Details.
        /// </summary>
        /// <param name="pageNumber">Page number</param>
        /// <param name="rowsPerPage">Rows per page</param>
        /// <param name="sortExpression">Sort Expression</param>
        /// <param name="totalCount">Total rows in the grid</param>
        /// <returns>A collection of Concurrent User Detail entities.</returns>
        public ActiveConcurrentUserDetailCollection GetActiveConcurrentDetailData(int pageNumber,
                                                                                  int rowsPerPage,
                                                                                  out int totalCount,
                                                                                  TimeSpan localTimeOffset,
                                                                                  Guid concurrentId,
                                                                                  int identityId,
                                                                                  bool clientPerm,
                                                                                  bool masterPerm,
                                                                                  string dateTimeFormat)
        {
            // Created before the query, so a result with no rows returns an empty collection.
            ActiveConcurrentUserDetailCollection concurrentDetailCollection = new ActiveConcurrentUserDetailCollection();
            totalCount = 0;
            // Both are declared outside the loop and overwritten for each row before use.
            string connectionType;
            string applicationName;
            // This method takes no sort expression and always passes string.Empty. For each
            // identity argument, null is passed when the matching permission flag is true and
            // identityId is passed otherwise. For example, clientPerm true with masterPerm false
            // sends (null, identityId).
            using (ObjectResult<ConcurrentUserDetailView> resultSet =
            Db.GetConcurrentUserDetail(concurrentId,
                                       pageNumber,
                                       rowsPerPage,
                                       string.Empty,
                                       clientPerm ? (int?)null : identityId,
                                       masterPerm ? (int?)null : identityId))
            {
                // Yields the rows for the requested concurrentId and page, read once.
                foreach (ConcurrentUserDetailView view in resultSet)
                {
                    // Same total rule as the summary list: the first row with a non-zero
                    // TotalCount sets the out value, and it stays 0 for an empty result.
                    if (totalCount == 0)
                    {
                        totalCount = view.TotalCount;
                    }
                    // Equals and EndsWith are called on these two values below, so rows reaching
                    // this point need non-null ConnectionType and ApplicationName.
                    connectionType = view.ConnectionType;
                    applicationName = view.ApplicationName;
                    ActiveConcurrentUserDetail concurrentUser = new ActiveConcurrentUserDetail();
                    concurrentUser.ConcurrentId = view.ConcurrentId;
                    concurrentUser.GatewayId = view.GatewayId;
                    concurrentUser.LicenseCount = view.LicenseCount;
                    concurrentUser.AuthenticatedUser = view.AuthenticatedUser;
                    concurrentUser.Authority = view.Authority;
                    concurrentUser.Subscription = view.Tenant;
                    concurrentUser.IdentityId = view.IdentityId;
                    concurrentUser.IpAddress = view.IpAddress;
                    // Detail rows do not carry a host count, so it is fixed at 0.
                    concurrentUser.ConnectedHostCount = 0;
                    // Classifies client connections by application name. An "ActiveClient" row
                    // whose name ends in "Console" gets "pwc" here. One ending in "Master" gets
                    // "pmc" on the next line. Any other "ActiveClient" row gets "pgw". Rows of
                    // other types get "nodisplay" for all three properties. Equals is ordinal,
                    // while EndsWith(string) compares using the current culture.
                    concurrentUser.WCGatewayConnectionImage = connectionType.Equals("ActiveClient") && applicationName.EndsWith("Console") ? "pwc" : "nodisplay";
                    concurrentUser.MasterGWConnectionImage = connectionType.Equals("ActiveClient") && applicationName.EndsWith("Master") ? "pmc" : "nodisplay";
                    concurrentUser.OtherGWConnectionImage = connectionType.Equals("ActiveClient") && !applicationName.EndsWith("Console") && !applicationName.EndsWith("Master") ? "pgw" : "nodisplay";
                    // These two read view.ConnectionType directly, which holds the same value as
                    // connectionType. "RecordingPlayback" gives "prp" and "ActiveMaster" gives
                    // "prc". Anything else gives "nodisplay".
                    concurrentUser.RecordingPlaybackImage = view.ConnectionType.Equals("RecordingPlayback") ? "prp" : "nodisplay";
                    concurrentUser.GatewayRCConnectionImage = view.ConnectionType.Equals("ActiveMaster") ? "prc" : "nodisplay";

                    // Gateway rows are identified by an exact, case-sensitive match on the station
                    // name. They hide all eleven service images, show fixed service text and are
                    // the only rows that set IGS to true. This test runs first, so a row that also
                    // has IRP set is still treated as a gateway row.
                    if (view.StationName.Equals("Gateway: GWNAME"))
                    {
                        concurrentUser.CBImage = "nodisplay";
                        concurrentUser.CHImage = "nodisplay";
                        concurrentUser.FTImage = "nodisplay";
                        concurrentUser.RCImage = "nodisplay";
                        concurrentUser.RDImage = "nodisplay";
                        concurrentUser.RPImage = "nodisplay";
                        concurrentUser.SPImage = "nodisplay";
                        concurrentUser.TMImage = "nodisplay";
                        concurrentUser.RMImage = "nodisplay";
                        concurrentUser.SDImage = "nodisplay";
                        concurrentUser.ICImage = "nodisplay";                        
                        concurrentUser.ServiceText = "Gateway Data Services";
                        concurrentUser.IGS = true;
                        concurrentUser.StationName = view.StationName;
                    }
                    else if (view.IRP)
                    {
                        // Recording-playback rows, chosen by the IRP flag once the gateway test
                        // has failed, also hide all eleven images and show playback service text.
                        concurrentUser.CBImage = "nodisplay";
                        concurrentUser.CHImage = "nodisplay";
                        concurrentUser.FTImage = "nodisplay";
                        concurrentUser.RCImage = "nodisplay";
                        concurrentUser.RDImage = "nodisplay";
                        concurrentUser.RPImage = "nodisplay";
                        concurrentUser.SPImage = "nodisplay";
                        concurrentUser.TMImage = "nodisplay";
                        concurrentUser.RMImage = "nodisplay";
                        concurrentUser.SDImage = "nodisplay";
                        concurrentUser.ICImage = "nodisplay";
                        concurrentUser.ServiceText = "Playing Recording";
                        concurrentUser.IGS = false;
                        // When RecStartTime is present, the station name gets " @ " plus that
                        // time, shifted by the same offset and formatted with dateTimeFormat
                        // through ToDateTimeString. For example, "WS01" becomes "WS01 @ " followed
                        // by the formatted time. When RecStartTime is null, the name is left
                        // unchanged.
                        concurrentUser.StationName = view.StationName + (view.RecStartTime == null ? string.Empty : " @ " + view.RecStartTime.Value.Add(localTimeOffset).ToDateTimeString(dateTimeFormat));
                    }
                    else
                    {
                        // For ordinary rows, each image key comes from ImageHelper applied to one
                        // flag column. The column names do not always match the property names:
                        // CBImage reads CL and RDImage reads AD.
                        concurrentUser.CBImage = ImageHelper.CBImage(view.CL);
                        concurrentUser.CHImage = ImageHelper.CHImage(view.CH);
                        concurrentUser.FTImage = ImageHelper.FTImage(view.FT);
                        concurrentUser.RCImage = ImageHelper.RCImage(view.RC);
                        concurrentUser.RDImage = ImageHelper.RDImage(view.AD);
                        concurrentUser.RPImage = ImageHelper.RPImage(view.RP);
                        concurrentUser.SPImage = ImageHelper.SPImage(view.SP);
                        concurrentUser.TMImage = ImageHelper.TMImage(view.TM);
                        concurrentUser.RMImage = ImageHelper.RMImage(view.RM);
                        concurrentUser.SDImage = ImageHelper.SDImage(view.SD);
                        concurrentUser.ICImage = ImageHelper.ICImage(view.IC);
                        // Ordinary rows carry no service text, and IGS is false for them as for
                        // playback rows.
                        concurrentUser.ServiceText = string.Empty;
                        concurrentUser.IGS = false;
                        concurrentUser.StationName = view.StationName;
                    }
                    // IC is copied in every branch, including the two where ICImage is hidden.
                    concurrentUser.IC = view.IC;
                    concurrentUser.UserCategory = (UserCategoryEnum)view.UserCategory;
                    concurrentUser.IpAddress = view.IpAddress;
                    concurrentUser.ClientWorkstationId = view.ClientWorkstationId;
                    // Shifted by the same offset used for the playback suffix above, so both times
                    // on one row share a time base.
                    concurrentUser.StartTime = view.StartTime.Add(localTimeOffset);
                    concurrentUser.ApplicationName = view.ApplicationName;
                    concurrentUser.HostKey = view.HostKey;
                    concurrentUser.ProcessId = view.ProcessId;
                    concurrentUser.AppGroup = view.AppGroup;
                    concurrentUser.ClientKey = view.ClientKey;
                    concurrentUser.Id = view.Id;
                    // Calling Value requires both count columns to be non-null. On an empty
                    // Nullable, Value throws InvalidOperationException, which ends the loop and
                    // leaves the using block.
                    concurrentUser.TotalDataServiceCount = view.TotalDataServiceCount.Value;
                    concurrentUser.TotalInputControlCount = view.TotalInputControlCount.Value;
                    concurrentUser.IRP = view.IRP;
                    concurrentUser.DateTimeFormat = dateTimeFormat;
                    concurrentDetailCollection.Add(concurrentUser);
                }
            }
            // Holds one entity per row, in the order Db returned them.
            return concurrentDetailCollection;
        }
        #endregion

        #region "GetActiveConcurrentUserById"
        /// <summary>
        /// Gets active GetConcurrentUserById
        /// </summary>
        /// <returns>All of the Concurrent User by Id active rows.</returns>
        public ConcurrentUserData GetActiveConcurrentUserById(Guid concurrentId)
        {
            // Stays null when Db returns no row for concurrentId, and that null is what the caller
            // receives.
            ConcurrentUserData concurrentUserData = null;
            using (ObjectResult<ConcurrentUserByIdView> resultSet = Db.GetConcurrentUserById(concurrentId))
            {
                // A new object is built for each row and replaces the previous one, so if several
                // rows came back, the values of the last one are returned.
                foreach (ConcurrentUserByIdView view in resultSet)
                {
                    concurrentUserData = new ConcurrentUserData();
                    concurrentUserData.AuthenticatedUser = view.AuthenticatedUser;
                    concurrentUserData.Authority = view.Authority;
                    concurrentUserData.Subscription = view.Tenant;
                    concurrentUserData.ConcurrentId = view.ConcurrentId;
                    concurrentUserData.GatewayDataServices = view.GatewayDataServices;
                    concurrentUserData.GatewayId = view.GatewayId;
                    concurrentUserData.HasInputControl = view.HasInputControl;
                    concurrentUserData.IpAddress = view.IpAddress;
                    concurrentUserData.LicenseCount = view.LicenseCount;
                    concurrentUserData.MasterConnectionServices = view.MasterConnectionServices;
                    // Unlike the paged methods, no local offset is applied. StartTime is kept as
                    // stored.
                    concurrentUserData.StartTime = view.StartTime;
                    concurrentUserData.TokenId = view.TokenId;
                    // The integer column is cast to the enum here. GetActiveClientById and
                    // GetActiveMasterById copy UserCategory without a cast.
                    concurrentUserData.UserCategory = (UserCategoryEnum)view.UserCategory;
                    concurrentUserData.WorkstationId = view.WorkstationId;
                }
            }
            // Null when no row matched, otherwise the last row's values.
            return concurrentUserData;
        }
        #endregion

        #region "GetActiveHostData"
        /// <summary>
        /// Gets all the active hosts.
        /// </summary>
        /// <param name="pageNumber">Page number for pagination.</param>
        /// <param name="rowsPerPage">Total rows per page.</param>
        /// <param name="sortExpression">Sort expression for sorting.</param>
        /// <param name="totalCount">Total row count.</param>
        /// <param name="localTimeOffset">Local time offset.</param>
        /// <returns>A collection of Active Host entities.</returns>        
        public ActiveHostCollection GetActiveHostData(int tokenId,
                                              int pageNumber,
                                              int rowsPerPage,
                                              string sortExpression,
                                              out int totalCount,
                                              TimeSpan localTimeOffset,
                                              string dateTimeFormat,
                                              bool encodeStationName)
        {
            // Created up front, so an empty result returns an empty collection.
            ActiveHostCollection activeHostCollection = new ActiveHostCollection();
            // Stays 0 when no rows come back.
            totalCount = 0;

            // tokenId is passed ahead of the paging arguments. This query takes no identity or
            // permission filter.
            using (ObjectResult<ActiveHostView> resultSet = Db.GetActiveHostView(tokenId, pageNumber, rowsPerPage, sortExpression))
            {
                // Rows come back paged and sorted by Db and are read once.
                foreach (ActiveHostView view in resultSet)
                {
                    // The first row with a non-zero TotalCount supplies the overall total.
                    if (totalCount == 0)
                    {
                        totalCount = view.TotalCount;
                    }
                    ActiveHost host = new ActiveHost();
                    host.ApplicationName = view.ApplicationName;
                    host.MasterKey = view.Masterkey;
                    // The host key is lower-cased using the current culture, so the column must be
                    // non-null.
                    host.HostKey = view.Hostkey.ToLower();
                    host.AuthenticatedUser = view.AuthenticatedUser;
                    // Each service image comes from ImageHelper applied to one flag column, as in
                    // the detail and client methods, with CL feeding CBImage and AD feeding
                    // RDImage.
                    host.CBImage = ImageHelper.CBImage(view.CL);
                    host.CHImage = ImageHelper.CHImage(view.CH);
                    host.FTImage = ImageHelper.FTImage(view.FT);
                    host.RCImage = ImageHelper.RCImage(view.RC);
                    host.RDImage = ImageHelper.RDImage(view.AD);
                    host.RPImage = ImageHelper.RPImage(view.RP);
                    host.SPImage = ImageHelper.SPImage(view.SP);
                    host.TMImage = ImageHelper.TMImage(view.TM);
                    host.RMImage = ImageHelper.RMImage(view.RM);
                    host.SDImage = ImageHelper.SDImage(view.SD);
                    host.EncryptionDescription = view.EncryptionDescription;
                    // ICImage and IC both come from HasInputControl.Value, which requires the
                    // column to be non-null.
                    host.ICImage = ImageHelper.ICImage(view.HasInputControl.Value);
                    host.IC = view.HasInputControl.Value;
                    host.IpAddress = view.IpAddress;
                    // Only the HostName property is encoded here. StationName below is built from
                    // the raw view.HostName and encoded once at the end, so it is not encoded
                    // twice.
                    host.HostName = encodeStationName == true ? ProxyUtils.EncodeString(view.HostName) : view.HostName;
                    host.HostMachineName = view.HostMachineName;
                    host.HostIpAddress = view.HostIpAddress;
                    // The machine name is appended only when it differs from the host name,
                    // ignoring case under the current culture. For example, host "ws01" with
                    // machine "WS01" gives "ws01", while machine "box7" gives "ws01 (box7)".
                    host.StationName = view.HostName.Equals(view.HostMachineName, StringComparison.CurrentCultureIgnoreCase) ? view.HostName : view.HostName + " (" +
                    view.HostMachineName + ")";
                    // The " via … at …" suffix is added when either part is present.
                    // HostProtocol.Replace then runs even when only the address is set, and a null
                    // protocol is treated as empty. Replace changes every "IP" substring, not
                    // just a whole "IP" value.
                    if (!String.IsNullOrEmpty(view.HostProtocol) || !String.IsNullOrEmpty(view.HostIpAddress))
                    {
                        // For example, protocol "IP" with an address present turns "ws01 (box7)"
                        // into "ws01 (box7) via UDP at " followed by the address.
                        host.StationName = host.StationName + " via " +
                        (view.HostProtocol ?? String.Empty).Replace("IP", "UDP") + " at " + view.HostIpAddress;
                    }
                    // Encoding runs after the suffix is added, so the machine name, protocol and
                    // address are encoded along with the host name.
                    if (encodeStationName == true)
                    {
                        host.StationName = ProxyUtils.EncodeString(host.StationName);
                    }
                    // Every host row is marked encrypted regardless of any column, while
                    // EncryptionDescription above is still copied from the view.
                    host.IsEncrypted = true;
                    host.MasterName = view.MasterName;
                    host.MasterUser = view.MasterUser;
                    // Only an exact "IP" value is renamed here, unlike the substring Replace in
                    // the station name. A protocol such as "TCPIP" stays as it is.
                    host.Protocol = view.Protocol == "IP" ? "UDP" : view.Protocol;
                    // The start time is shifted and then turned into a string here, whereas the
                    // concurrent and recording lists keep a DateTime and attach the format for
                    // later.
                    host.StartTime = view.StartTime.Add(localTimeOffset).ToDateTimeString(dateTimeFormat);
                    // Each entity keeps its own row's TotalCount as well as the out value.
                    host.TotalCount = view.TotalCount;
                    host.UserCategory = (UserCategoryEnum)view.UserCategory;
                    host.Id = view.Id;
                    host.GatewayId = view.GatewayId;

                    // Entities are added in the order Db returned the rows.
                    activeHostCollection.Add(host);
                }
            }
            // Holds one entity per row read.
            return activeHostCollection;
        }
        #endregion

        #region "GetActiveClientById"
        /// <summary>
        /// Returns null when no row matches clientId. If several rows match, the values of the last
        /// one are returned.
        /// </summary>
        public ClientData GetActiveClientById(Guid clientId)
        {
            // Stays null when Db returns no row.
            ClientData clientData = null;
            // The using block disposes the result after the single pass below.
            using (ObjectResult<ActiveClientByIdView> resultSet = Db.GetActiveClientById(clientId))
            {
                // Each row overwrites the previous object, so only the last survives.
                foreach (ActiveClientByIdView view in resultSet)
                {
                    clientData = new ClientData();
                    clientData.Id = view.Id;
                    clientData.ApplicationName = view.ApplicationName;
                    clientData.AuthenticatedUser = view.AuthenticatedUser;
                    clientData.AuthenticationMethod = view.AuthenticationMethod;
                    clientData.Authority = view.Authority;
                    clientData.ClientKey = view.ClientKey;
                    clientData.ClientUser = view.ClientUser;
                    clientData.EncryptionDescription = view.EncryptionDescription;
                    clientData.GatewayId = view.GatewayId;
                    clientData.IdentityId = view.IdentityId;
                    clientData.IpAddress = view.IpAddress;
                    // The sortable form of the address is copied alongside the display form.
                    clientData.IpAddressSortable = view.IpAddressSortable;
                    clientData.IsEncrypted = view.IsEncrypted;
                    clientData.MachineName = view.MachineName;
                    clientData.Port = view.Port;
                    clientData.ProcessId = view.ProcessId;
                    clientData.Protocol = view.Protocol;
                    // No local offset is applied, so StartTime stays as stored.
                    clientData.StartTime = view.StartTime;
                    // Copied without the enum cast used by the paged client list.
                    clientData.UserCategory = view.UserCategory;
                    clientData.Subscription = view.Tenant;
                }
            }
            // Null when nothing matched.
            return clientData;
        }
        #endregion

        #region "GetActiveClientData"
        /// <summary>
        /// Gets all the active clients.
        /// </summary>
        /// <param name="identityId">Identity Id</param>
        /// <param name="clientPerm">Client permission</param>
        /// <param name="masterPerm">Master permission</param>
        /// <param name="pageNumber">Page number for pagination.</param>
        /// <param name="rowsPerPage">Total rows per page.</param>
        /// <param name="sortExpression">Sort expression for sorting.</param>
        /// <param name="totalCount">Total row count.</param>
        /// <param name="localTimeOffset">Local time offset.</param>
        /// <returns>A collection of Active Client entities.</returns>
        public ActiveClientCollection GetActiveClientData(int identityId,
                                                          bool clientPerm,
                                                          bool masterPerm,
                                                          int pageNumber,
                                                          int rowsPerPage,
                                                          string sortExpression,
                                                          out int totalCount,
                                                          TimeSpan localTimeOffset,
                                                          string dateTimeFormat)
        {
            // Created first, so an empty result yields an empty collection, not null.
            ActiveClientCollection activeClientCollection = new ActiveClientCollection();
            // Stays 0 for an empty result.
            totalCount = 0;

            // The identity arguments follow the same rule as the detail query: each is null when
            // its permission flag is true and identityId otherwise. For example, clientPerm false
            // with masterPerm true sends (identityId, null).
            using (ObjectResult<ActiveClientView> resultSet = Db.GetActiveClientView(pageNumber,
                                                                                          rowsPerPage,
                                                                                          sortExpression,
                                                                                          clientPerm ? (int?)null : identityId,
                                                                                          masterPerm ? (int?)null : identityId))
            {
                // Rows come back paged and sorted by Db and are read once.
                foreach (ActiveClientView view in resultSet)
                {
                    // The first row with a non-zero TotalCount supplies the overall total.
                    if (totalCount == 0)
                    {
                        totalCount = view.TotalCount;
                    }
                    ActiveClient client = new ActiveClient();
                    client.ClientKey = view.ClientKey;
                    client.TargetKey = view.TargetKey;
                    client.AuthenticatedUser = view.AuthenticatedUser;
                    client.Authority = view.Authority;
                    client.Subscription = view.Tenant;
                    client.IdentityId = view.IdentityId;
                    // The ternary yields the same boolean as the RC flag, so input control is
                    // reported as allowed exactly when RC is true.
                    client.HostAllowsInputControl = view.RC ? true : false;
                    // Gateway rows are matched exactly and case-sensitively on ClientTarget. They
                    // hide all eleven images, show fixed service text and are the only rows with
                    // IGS true. This test runs before the IRP check.
                    if (view.ClientTarget.Equals("Gateway: GWNAME"))
                    {
                        client.CBImage = "nodisplay";
                        client.CHImage = "nodisplay";
                        client.FTImage = "nodisplay";
                        client.RCImage = "nodisplay";
                        client.RDImage = "nodisplay";
                        client.RPImage = "nodisplay";
                        client.SPImage = "nodisplay";
                        client.TMImage = "nodisplay";
                        client.RMImage = "nodisplay";
                        client.SDImage = "nodisplay";
                        client.ICImage = "nodisplay";
                        client.ServiceText = "Gateway Data Services";
                        client.IGS = true;
                        client.ClientTarget = view.ClientTarget;
                    }
                    else if (view.IRP)
                    {
                        // Playback rows are chosen by IRP once the gateway test has failed. All
                        // images are hidden and playback service text is shown.
                        client.CBImage = "nodisplay";
                        client.CHImage = "nodisplay";
                        client.FTImage = "nodisplay";
                        client.RCImage = "nodisplay";
                        client.RDImage = "nodisplay";
                        client.RPImage = "nodisplay";
                        client.SPImage = "nodisplay";
                        client.TMImage = "nodisplay";
                        client.RMImage = "nodisplay";
                        client.SDImage = "nodisplay";
                        client.ICImage = "nodisplay";
                        client.ServiceText = "Playing Recording";
                        client.IGS = false;
                        // When RecStartTime is present, " @ " plus the shifted time formatted with
                        // dateTimeFormat is appended to the target. A null RecStartTime leaves the
                        // target unchanged.
                        client.ClientTarget = view.ClientTarget + (view.RecStartTime == null ? string.Empty : " @ " + view.RecStartTime.Value.Add(localTimeOffset).ToDateTimeString(dateTimeFormat));
                    }
                    else
                    {
                        // Ordinary rows get each image from ImageHelper and its flag column, with
                        // CL feeding CBImage and AD feeding RDImage.
                        client.CBImage = ImageHelper.CBImage(view.CL);
                        client.CHImage = ImageHelper.CHImage(view.CH);
                        client.FTImage = ImageHelper.FTImage(view.FT);
                        client.RCImage = ImageHelper.RCImage(view.RC);
                        client.RDImage = ImageHelper.RDImage(view.AD);
                        client.RPImage = ImageHelper.RPImage(view.RP);
                        client.SPImage = ImageHelper.SPImage(view.SP);
                        client.TMImage = ImageHelper.TMImage(view.TM);
                        client.RMImage = ImageHelper.RMImage(view.RM);
                        client.SDImage = ImageHelper.SDImage(view.SD);
                        client.ICImage = ImageHelper.ICImage(view.IC);
                        client.ServiceText = string.Empty;
                        client.IGS = false;
                        client.ClientTarget = view.ClientTarget;
                    }
                    // IC is copied in every branch, even where ICImage is hidden.
                    client.IC = view.IC;
                    client.IpAddress = view.IpAddress;
                    client.ProcessId = view.ProcessId;
                    client.ApplicationName = view.ApplicationName;
                    client.AuthenticationMethod = view.AuthenticationMethod;
                    client.ClientName = view.ClientName;
                    client.IpAddress = view.IpAddress;
                    client.MachineName = view.MachineName;
                    client.ClientUser = view.ClientUser;
                    // An exact "IP" becomes "UDP" and other values pass through unchanged. Equals
                    // is called on the column, so Protocol must be non-null.
                    client.Protocol = view.Protocol.Equals("IP") ? "UDP" : view.Protocol;
                    client.UserCategory = (UserCategoryEnum)view.UserCategory;
                    // The start time is shifted and then formatted into a string here, so the
                    // entity receives text rather than a DateTime.
                    client.StartTime = view.StartTime.Add(localTimeOffset).ToDateTimeString(dateTimeFormat);
                    client.Id = view.Id;
                    client.IRP = view.IRP;
                    // A null gateway id becomes Guid.Empty, so the entity never carries null here.
                    client.GatewayId = view.GatewayId ?? Guid.Empty;
                    activeClientCollection.Add(client);
                }
            }
            // Holds one entity per row read.
            return activeClientCollection;
        }
        #endregion

        #region "GetActiveRecordingById"
        /// <summary>
        /// Returns null when no row matches recordingId, otherwise the values of the last row read.
        /// The station name is encoded only when encodeStationName is true.
        /// </summary>
        public RecordingData GetActiveRecordingById(Guid recordingId, bool encodeStationName)
        {
            // Stays null when Db returns nothing.
            RecordingData recordingData = null;
            // The using block disposes the result after the loop.
            using (ObjectResult<ActiveRecordingByIdView> resultSet = Db.GetActiveRecordingById(recordingId))
            {
                // Each row replaces the previous object.
                foreach (ActiveRecordingByIdView view in resultSet)
                {
                    recordingData = new RecordingData();
                    recordingData.Id = view.Id;
                    recordingData.ApplicationName = view.ApplicationName;
                    recordingData.ClientIpAddress = view.ClientIpAddress;
                    recordingData.ClientIpAddressSortable = view.ClientIpAddressSortable;
                    recordingData.ExtensionTag = view.ExtensionTag;
                    recordingData.GatewayId = view.GatewayId;
                    recordingData.HostKey = view.HostKey;
                    recordingData.IdentityId = view.IdentityId;
                    recordingData.ProcessId = view.ProcessId;
                    recordingData.RecordingFile = view.RecordingFile;
                    recordingData.RecordingStatus = view.RecordingStatus;
                    // Only cast to int, with no division by 60. This by-id value therefore stays
                    // in the column's own scale, while GetActiveRecordings divides it.
                    recordingData.RelativeStopTime = (int)view.RelativeStopTime;
                    recordingData.SessionBased = view.SessionBased;
                    recordingData.SessionKey = view.SessionKey;
                    recordingData.StartedBy = view.StartedBy;
                    // No local offset is applied here.
                    recordingData.StartTime = view.StartTime;
                    recordingData.WorkstationId = view.WorkstationId;
                    recordingData.WorkstationUser = view.WorkstationUser;
                    // The name is encoded only on request and otherwise copied as-is.
                    recordingData.StationName = encodeStationName == true ? ProxyUtils.EncodeString(view.StationName) : view.StationName;
                }
            }
            // Null when nothing matched.
            return recordingData;
        }
        #endregion

        #region "GetActiveRecording"
        /// <summary>
        /// Gets all the active recordings.
        /// </summary>
        /// <param name="tokenId">token Id</param>
        /// <param name="pageNumber">Page number</param>
        /// <param name="rowsPerPage">Rows per page</param>
        /// <param name="sortExpression">Sort Expression</param>
        /// <param name="hostKey">Host Key</param>
        /// <param name="totalCount">Total rows in the grid</param>
        /// <returns>A collection of Proxy Active Recording entities.</returns>
        public ActiveRecordingCollection GetActiveRecordings(int identityId,
                                                             bool displayAll,
                                                             int pageNumber,
                                                             int rowsPerPage,
                                                             string sortExpression,
                                                             out int totalCount,
                                                             TimeSpan localTimeOffset,
                                                             int tokenId,
                                                             string hostKey,
                                                             string dateTimeFormat,
                                                             bool encodeStationName)
        {
            // Assigned before the query, so it is 0 when no rows come back.
            totalCount = 0;
            ActiveRecordingCollection activeRecordingCollection = new ActiveRecordingCollection();
            // When displayAll is true, null replaces identityId, and when it is false, identityId
            // is passed. tokenId, hostKey and the paging arguments are always passed through.
            using (ObjectResult<ActiveRecordingView> resultSet =
                     Db.GetActiveRecordingView(tokenId,
                                           pageNumber,
                                           rowsPerPage,
                                           sortExpression,
                                           hostKey,
                                           displayAll ? (int?)null : identityId))
            {
                // Rows are read once, in the order Db returns them.
                foreach (ActiveRecordingView view in resultSet)
                {
                    // The first row with a non-zero TotalCount supplies the overall total.
                    if (totalCount == 0)
                    {
                        totalCount = view.TotalCount;
                    }
                    ActiveRecording activeRecording = new ActiveRecording();
                    activeRecording.ApplicationName = view.ApplicationName;
                    activeRecording.ClientIpAddress = view.ClientIpAddress;
                    activeRecording.ExtensionTag = view.ExtensionTag;
                    activeRecording.HostIpAddress = view.HostIpAddress;
                    activeRecording.HostKey = view.HostKey;
                    activeRecording.Id = view.Id;
                    activeRecording.GatewayId = view.GatewayId;
                    activeRecording.RecordingFile = view.RecordingFile;
                    // The cast binds before the division, so integer division truncates toward
                    // zero. For example, 150 becomes 2, 179 also becomes 2, and -90 becomes -1.
                    activeRecording.RelativeStopTime = (int)view.RelativeStopTime / 60;
                    // Starts as a copy of the divided value just computed, so both properties hold
                    // the same number when the entity is built.
                    activeRecording.NewRelativeStopTime = activeRecording.RelativeStopTime;
                    activeRecording.SessionKey = view.SessionKey;
                    activeRecording.StartedBy = view.StartedBy;
                    activeRecording.IdentityId = view.IdentityId;
                    // Shifted by the caller's offset. Formatting is left to DateTimeFormat, which
                    // is attached below.
                    activeRecording.StartTime = view.StartTime.Add(localTimeOffset);
                    // Encoded only when encodeStationName is true.
                    activeRecording.StationName = encodeStationName == true ? ProxyUtils.EncodeString(view.StationName) : view.StationName;
                    activeRecording.WorkstationUser = view.WorkstationUser;
                    activeRecording.DateTimeFormat = dateTimeFormat;
                    activeRecordingCollection.Add(activeRecording);
                }
            }
            // Holds one entity per row read.
            return activeRecordingCollection;
        }
        #endregion

        #region "GetActiveMasterById"
        /// <summary>
        /// Returns null when no row matches masterId, otherwise the values of the last row read.
        /// </summary>
        public MasterData GetActiveMasterById(Guid masterId)
        {
            // Stays null for an empty result.
            MasterData masterData = null;
            // The using block disposes the result after the single pass.
            using (ObjectResult<ActiveMasterByIdView> resultSet = Db.GetActiveMasterById(masterId))
            {
                // Each row replaces the previous object.
                foreach (ActiveMasterByIdView view in resultSet)
                {
                    masterData = new MasterData();
                    masterData.Id = view.Id;
                    masterData.ApplicationName = view.ApplicationName;
                    masterData.AuthenticatedUser = view.AuthenticatedUser;
                    masterData.AuthPackageName = view.AuthPackageName;
                    masterData.EncryptionDescription = view.EncryptionDescription;
                    masterData.EnumService = view.EnumService;
                    masterData.GatewayId = view.GatewayId;
                    masterData.HasInputControl = view.HasInputControl;
                    masterData.HostKey = view.HostKey;
                    masterData.IdentityId = view.IdentityId;
                    masterData.IpAddress = view.IpAddress;
                    masterData.IpAddressSortable = view.IpAddressSortable;
                    masterData.IsEncrypted = view.IsEncrypted;
                    masterData.MachineName = view.MachineName;
                    masterData.MasterId = view.MasterId;
                    masterData.MasterKey = view.MasterKey;
                    masterData.MasterUser = view.MasterUser;
                    masterData.ProcessId = view.ProcessId;
                    masterData.Port = view.Port;
                    masterData.Protocol = view.Protocol;
                    masterData.SessionKey = view.SessionKey;
                    // No local offset is applied here.
                    masterData.StartTime = view.StartTime;
                    // Copied without an enum cast.
                    masterData.UserCategory = view.UserCategory;
                    masterData.StationName = view.StationName;
                    masterData.Authority = view.Authority;
                    masterData.Subscription = view.Tenant;
                }
            }
            // Null when nothing matched.
            return masterData;
        }
        #endregion

        #region "GetActiveHostById"
        /// <summary>
        /// Gets active HostById
        /// </summary>
        public HostData GetActiveHostById(Guid hostId)
        {
            // Reads the same ActiveHostServiceView row type that GetActiveHostServices uses, and
            // stays null when no row matches hostId.
            HostData hostData = null;
            using (ObjectResult<ActiveHostServiceView> resultSet = Db.GetActiveHostById(hostId))
            {
                // Each row replaces the previous object, so the last row wins.
                foreach (ActiveHostServiceView view in resultSet)
                {
                    hostData = new HostData();
                    hostData.Id = view.Id;
                    hostData.EncryptionDescription = view.EncryptionDescription;
                    hostData.EnumService = view.EnumService;
                    hostData.GatewayId = view.GatewayId;
                    hostData.HostKey = view.HostKey;
                    hostData.InputControlId = view.InputControlId;
                    hostData.IpAddress = view.IpAddress;
                    hostData.IpAddressSortable = view.IpAddressSortable;
                    hostData.IsEncrypted = view.IsEncrypted;
                    // Port is copied as-is, with none of the null-to-0 handling that
                    // GetActiveHostServices applies.
                    hostData.Port = view.Port;
                    hostData.Protocol = view.Protocol;
                    // No local offset is applied.
                    hostData.StartTime = view.StartTime;
                    hostData.StationName = view.StationName;
                }
            }
            // Null when nothing matched.
            return hostData;
        }
        #endregion

        #region "GetActiveHostServices"
        /// <summary>
        /// Gets all the active host services.
        /// </summary>
        /// <returns>A collection of Proxy Host Service entities.</returns>
        public ActiveHostServiceCollection GetActiveHostServices(string hostKey, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // This method does no paging and reports no total. Every row Db returns for hostKey
            // becomes one entity.
            ActiveHostServiceCollection hostServiceCollection = new ActiveHostServiceCollection();

            // Filtered only by hostKey and read once.
            using (ObjectResult<ActiveHostServiceView> resultSet = Db.GetActiveHostServices(hostKey))
            {
                foreach (ActiveHostServiceView view in resultSet)
                {
                    // The integer EnumService is cast to HostService, and a null Port becomes 0.
                    // Protocol must be non-null for Equals, and only an exact "IP" is renamed
                    // "UDP". The start time is shifted while the format is only attached.
                    hostServiceCollection.Add(new ActiveHostService()
                    {
                        EncryptionDescription = view.EncryptionDescription,
                        EnumService = (HostService)view.EnumService,
                        HostKey = view.HostKey,
                        Id = view.Id,
                        InputControlid = view.InputControlId,
                        IpAddress = view.IpAddress,
                        IsEncrypted = view.IsEncrypted,
                        Port = view.Port.HasValue ? view.Port.Value : 0,
                        Protocol = view.Protocol.Equals("IP") ? "UDP" : view.Protocol,
                        StartTime = view.StartTime.Add(localTimeOffset),
                        DateTimeFormat = dateTimeFormat,
                        GatewayId = view.GatewayId,
                        StationName = view.StationName
                    });
                }

            }
            // An empty collection when no services match.
            return hostServiceCollection;
        }
        #endregion

        #region "GetActiveMasterServices"
        /// <summary>
        /// Gets active Master services.
        /// </summary>
        /// <param name="tokenId">Token id.</param>
        /// <param name="clientKey">Client Key.</param>
        /// <param name="processId">Process Id.</param>
        /// <param name="hostKey">Host Key.</param>
        /// <returns>A collection of Active Master Services.</returns>
        public ActiveMasterServiceCollection GetActiveMasterServices(int tokenId,
                                                                     string clientKey,
                                                                     Guid processId,
                                                                     string hostKey,
                                                                     TimeSpan localTimeOffset,
                                                                     string dateTimeFormat)
        {
            // Created first, so no matches yield an empty collection.
            ActiveMasterServiceCollection activeMasterServiceCollection = new ActiveMasterServiceCollection();

            // All four filters are passed straight to Db, and the rows come back as
            // PrxActiveMaster objects.
            using (ObjectResult<PrxActiveMaster> resultSet = Db.GetActiveMasterServices(tokenId, clientKey, processId, hostKey))
            {
                // There is no paging here, so every returned row becomes one entity.
                foreach (PrxActiveMaster view in resultSet)
                {
                    // One entity is created per row.
                    ActiveMasterService masterService = new ActiveMasterService();
                    masterService.AuthenticatedUser = view.AuthenticatedUser;
                    masterService.Authority = view.Authority;
                    masterService.Subscription = view.Tenant;
                    masterService.EncryptionDescription = view.EncryptionDescription;
                    masterService.HasInputControl = view.HasInputControl;
                    masterService.HostKey = view.HostKey;
                    masterService.Id = view.Id;
                    masterService.IpAddress = view.IpAddress;
                    masterService.IsEncrypted = view.IsEncrypted;
                    masterService.MachineName = view.MachineName;
                    masterService.MasterUser = view.MasterUser;
                    masterService.MasterId = view.MasterId;
                    masterService.MasterKey = view.MasterKey;
                    // Value requires a non-null Port. Unlike GetActiveHostServices, no default of
                    // 0 is applied.
                    masterService.Port = view.Port.Value;
                    masterService.ProcessId = view.ProcessId;
                    // An exact "IP" becomes "UDP". Protocol must be non-null.
                    masterService.Protocol = view.Protocol.Equals("IP") ? "UDP" : view.Protocol;
                    // Shifted by the caller's offset, with the format attached below.
                    masterService.StartTime = view.StartTime.Add(localTimeOffset);
                    // The integer column is cast to HostService.
                    masterService.EnumService = (HostService)view.EnumService;
                    masterService.DateTimeFormat = dateTimeFormat;
                    activeMasterServiceCollection.Add(masterService);
                }
            }
            // Holds one entity per row read.
            return activeMasterServiceCollection;
        }
        #endregion

        #region "GetActiveHostConnectionById"
        /// <summary>
        /// Gets active HostById
        /// </summary>
        public HostConnectionData GetActiveHostConnectionById(Guid hostId, bool isControlConnection)
        {
            // Stays null when no row matches the host id and connection kind.
            HostConnectionData hostData = null;
            // isControlConnection is passed through as a filter alongside hostId.
            using (ObjectResult<PrxActiveHostConnection> resultSet = Db.GetActiveHostConnectionById(hostId, isControlConnection))
            {
                // Each row replaces the previous object, so the last row wins.
                foreach (PrxActiveHostConnection view in resultSet)
                {
                    hostData = new HostConnectionData();
                    hostData.Id = view.Id;
                    hostData.EncryptionDescription = view.EncryptionDescription;
                    hostData.GatewayId = view.GatewayId;
                    hostData.HostName = view.HostName;
                    // HostStatus is cast to int here, whereas the paged method copies it without a
                    // cast.
                    hostData.HostStatus = (int)view.HostStatus;
                    hostData.IpAddress = view.IpAddress;
                    hostData.IpAddressSortable = view.IpAddressSortable;
                    hostData.IsConnected = view.IsConnected;
                    hostData.IsControlConnection = view.IsControlConnection;
                    hostData.IsEncrypted = view.IsEncrypted;
                    hostData.IsInbound = view.IsInbound;
                    hostData.Port = view.Port;
                    hostData.Protocol = view.Protocol;
                    // No local offset is applied.
                    hostData.StartTime = view.StartTime;
                    // Value requires a non-null Transience column.
                    hostData.Transience = view.Transience.Value;
                    hostData.WorkstationId = view.WorkstationId;
                }
            }
            // Null when nothing matched.
            return hostData;
        }
        #endregion

        #region "GetActiveHostConnectionData"
        /// <summary>
        /// Gets all the active host connections.
        /// </summary>
        /// <param name="tokenId">token Id</param>
        /// <param name="pageNumber">Page number</param>
        /// <param name="rowsPerPage">Rows per page</param>
        /// <param name="sortExpression">Sort Expression</param>
        /// <param name="isControlConnection">Is Control Connection</param>
        /// <param name="totalCount">Total rows in the grid</param>
        /// <returns>A collection of Host Connection entities.</returns>
        public HostControlConnectionCollection GetActiveHostConnectionData(int tokenId,
                                                              int pageNumber,
                                                              int rowsPerPage,
                                                              string sortExpression,
                                                              out int totalCount,
                                                              TimeSpan localTimeOffset,
                                                              bool isControlConnection,
                                                              string dateTimeFormat)
        {
            // Created first, so an empty result returns an empty collection.
            HostControlConnectionCollection hostConnectionCollection = new HostControlConnectionCollection();
            // Stays 0 when no rows come back.
            totalCount = 0;


            // Db takes isControlConnection before the paging arguments, an order that differs from
            // this method's own parameter list.
            using (ObjectResult<ActiveHostConnectionView> resultSet =
            Db.GetActiveHostConnectionView(tokenId, isControlConnection, pageNumber, rowsPerPage, sortExpression))
            {
                // Rows are read once, paged and sorted by Db.
                foreach (ActiveHostConnectionView view in resultSet)
                {
                    // The first row with a non-zero TotalCount supplies the overall total.
                    if (totalCount == 0)
                    {
                        totalCount = view.TotalCount;
                    }

                    HostControlConnection hostConnection = new HostControlConnection();
                    hostConnection.HostName = view.HostName;
                    hostConnection.Subscription = view.Tenant;
                    hostConnection.IpAddress = view.IpAddress;
                    hostConnection.WorkstationId = view.WorkstationId;
                    hostConnection.IsConnected = view.IsConnected;
                    hostConnection.IsControlConnection = view.IsInbound;
                    hostConnection.IsInbound = view.IsInbound;
                    hostConnection.IsEncrypted = view.IsEncrypted;
                    // Copied without the int cast used by GetActiveHostConnectionById.
                    hostConnection.HostStatus = view.HostStatus;
                    hostConnection.Id = view.Id;
                    // An exact "IP" becomes "UDP". Protocol must be non-null.
                    hostConnection.Protocol = view.Protocol.Equals("IP") ? "UDP" : view.Protocol;
                    // Both Value reads require non-null Port and Transience columns.
                    hostConnection.Port = view.Port.Value;
                    hostConnection.Transience = view.Transience.Value;
                    hostConnection.DateTimeFormat = dateTimeFormat;
                    // The start time is shifted by the caller's offset, while the format is
                    // attached on the line above.
                    hostConnection.StartTime = view.StartTime.Add(localTimeOffset);
                    hostConnectionCollection.Add(hostConnection);
                }
            }

            // Holds one entity per row read.
            return hostConnectionCollection;
        }
        #endregion

    }
}
