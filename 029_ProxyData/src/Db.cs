using System;
using System.Data.EntityClient;
using System.Data.Objects;
using Proxy.Entity;

[assembly: System.Data.Objects.DataClasses.EdmSchema]

namespace Proxy.Data
{
    /// <summary>
    /// The gateway database's stored procedures as the function imports of the model
    /// Proxy.Data.Model (Proxy.Data.csdl, .ssdl and .msl, embedded in this assembly). Each import
    /// runs its procedure of the same name; the parameters are named after the arguments.
    /// </summary>
    public class Db : ObjectContext
    {
        public const string ContainerName = "Db";
        public const string Metadata = "res://*/Proxy.Data.csdl|res://*/Proxy.Data.ssdl|res://*/Proxy.Data.msl";

        /// <summary>
        /// The web console's database, as the gateway's database key in the registry names it.
        /// </summary>
        public Db()
            : this(PROXYDatabaseConfiguration.GetDatabaseConnectionString())
        {
        }

        /// <param name="providerConnectionString">A SQL Server connection string.</param>
        public Db(string providerConnectionString)
            : base(new EntityConnectionStringBuilder { Provider = "System.Data.SqlClient", Metadata = Metadata, ProviderConnectionString = providerConnectionString }.ConnectionString, ContainerName)
        {
        }

        /// <summary>
        /// Runs a procedure that returns rows; every function import with a result goes through
        /// here.
        /// </summary>
        protected virtual ObjectResult<T> Execute<T>(string functionName, params ObjectParameter[] parameters)
        {
            return ExecuteFunction<T>(functionName, parameters);
        }

        /// <summary>
        /// Runs a procedure without a result and returns the number of rows it changed.
        /// </summary>
        protected virtual int Execute(string functionName, params ObjectParameter[] parameters)
        {
            return ExecuteFunction(functionName, parameters);
        }

        private static ObjectParameter P<T>(string name, T? value) where T : struct
        {
            return value.HasValue ? new ObjectParameter(name, value.Value) : new ObjectParameter(name, typeof(T));
        }

        private static ObjectParameter P(string name, string value)
        {
            return value != null ? new ObjectParameter(name, value) : new ObjectParameter(name, typeof(string));
        }

        #region Gateway, accounts and rights

        public ObjectResult<LoginGatewayView> GetLoginGateway() => Execute<LoginGatewayView>("GetLoginGateway");

        public ObjectResult<GatewayStatsView> GetGatewayStats() => Execute<GatewayStatsView>("GetGatewayStats");

        public ObjectResult<GatewayView> GetGateway(Guid? gatewayId) => Execute<GatewayView>("GetGateway", P("GatewayId", gatewayId));

        public int AuditTransform() => Execute("AuditTransform");

        public int TranslateTokenSid(string accountIdList, ObjectParameter tokenId) => Execute("TranslateTokenSid", P("AccountIdList", accountIdList), tokenId);

        public int SaveAccount(ObjectParameter identityId, string accountName, string accountId, string accountAuthority, byte? accountType, string displayName, string emailAddress, DateTime? lastLogin) =>
            Execute("SaveAccount", identityId, P("AccountName", accountName), P("AccountId", accountId), P("AccountAuthority", accountAuthority), P("AccountType", accountType), P("DisplayName", displayName), P("EmailAddress", emailAddress), P("LastLogin", lastLogin));

        public ObjectResult<GatewayPermissionView> GetGatewayPermission(int? tokenId, int? userCategory) =>
            Execute<GatewayPermissionView>("GetGatewayPermission", P("TokenId", tokenId), P("UserCategory", userCategory));

        public ObjectResult<GroupPermissionView> GetGroupPermission(int? tokenId, int? userCategory, Guid? groupId) =>
            Execute<GroupPermissionView>("GetGroupPermission", P("TokenId", tokenId), P("UserCategory", userCategory), P("GroupId", groupId));

        public ObjectResult<HostPermissionView> GetHostPermission(int? tokenId, Guid? hostId, int? userCategory) =>
            Execute<HostPermissionView>("GetHostPermission", P("TokenId", tokenId), P("HostId", hostId), P("UserCategory", userCategory));

        public ObjectResult<GatewaySecurityAcesView> GetGatewaySecurity(int? pageNumber, int? rowsPerPage, string sortExpression, int? identityId, string accountId) =>
            Execute<GatewaySecurityAcesView>("GetGatewaySecurity", P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("IdentityId", identityId), P("AccountId", accountId));

        public ObjectResult<GroupSecurityView> GetGroupSecurity(int? pageNumber, int? rowsPerPage, string sortExpression, Guid? groupId, int? identityId, bool? isInherited) =>
            Execute<GroupSecurityView>("GetGroupSecurity", P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("GroupId", groupId), P("IdentityId", identityId), P("IsInherited", isInherited));

        public ObjectResult<HostSecurityView> GetHostSecurity(int? pageNumber, int? rowsPerPage, string sortExpression, Guid? hostId, int? identityId, bool? isInherited) =>
            Execute<HostSecurityView>("GetHostSecurity", P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("HostId", hostId), P("IdentityId", identityId), P("IsInherited", isInherited));

        public int SetDataSecurity(int? identityId, int? accessMask) => Execute("SetDataSecurity", P("IdentityId", identityId), P("AccessMask", accessMask));

        public int SetSettingSecurity(int? identityId, int? accessMask) => Execute("SetSettingSecurity", P("IdentityId", identityId), P("AccessMask", accessMask));

        public int SetOperationSecurity(int? identityId, int? accessMask) => Execute("SetOperationSecurity", P("IdentityId", identityId), P("AccessMask", accessMask));

        public int SetGroupGroupSecurity(int? identityId, int? accessMask, Guid? groupId, byte? propagation, bool? inheritPermissions) =>
            Execute("SetGroupGroupSecurity", P("IdentityId", identityId), P("AccessMask", accessMask), P("GroupId", groupId), P("Propagation", propagation), P("InheritPermissions", inheritPermissions));

        public int SetGroupHostSecurity(int? identityId, int? accessMask, Guid? groupId, byte? propagation, bool? inheritPermissions) =>
            Execute("SetGroupHostSecurity", P("IdentityId", identityId), P("AccessMask", accessMask), P("GroupId", groupId), P("Propagation", propagation), P("InheritPermissions", inheritPermissions));

        public int SetGroupSessionSecurity(int? identityId, int? accessMask, Guid? groupId, byte? propagation, bool? inheritPermissions) =>
            Execute("SetGroupSessionSecurity", P("IdentityId", identityId), P("AccessMask", accessMask), P("GroupId", groupId), P("Propagation", propagation), P("InheritPermissions", inheritPermissions));

        public int SetHostHostSecurity(int? identityId, int? accessMask, Guid? hostId, bool? inheritPermissions) =>
            Execute("SetHostHostSecurity", P("IdentityId", identityId), P("AccessMask", accessMask), P("HostId", hostId), P("InheritPermissions", inheritPermissions));

        public int SetHostSessionSecurity(int? identityId, int? accessMask, Guid? hostId, bool? inheritPermissions) =>
            Execute("SetHostSessionSecurity", P("IdentityId", identityId), P("AccessMask", accessMask), P("HostId", hostId), P("InheritPermissions", inheritPermissions));

        public int RemoveSecurity(int? identityId, byte? rightTypeId, Guid? contextId) =>
            Execute("RemoveSecurity", P("IdentityId", identityId), P("RightTypeId", rightTypeId), P("ContextId", contextId));

        public int ConvertGroupInheritenceAce(Guid? groupId, byte? rightTypeId) => Execute("ConvertGroupInheritenceAce", P("GroupId", groupId), P("RightTypeId", rightTypeId));

        public int ConvertHostInheritenceAce(Guid? hostId, byte? rightTypeId) => Execute("ConvertHostInheritenceAce", P("HostId", hostId), P("RightTypeId", rightTypeId));

        public int UpdateImportFlag(string rightTypeName, byte? target, byte? action, Guid? contextId) =>
            Execute("UpdateImportFlag", P("RightTypeName", rightTypeName), P("Target", target), P("Action", action), P("ContextId", contextId));

        #endregion

        #region Groups

        public ObjectResult<PrxGroupForUser> GetGroupForUser(int? tokenId, int? userCategory, string sortExpression, string groupName, long? groupType, Guid? groupId, int? maxLevel) =>
            Execute<PrxGroupForUser>("GetGroupForUser", P("TokenId", tokenId), P("UserCategory", userCategory), P("SortExpression", sortExpression), P("GroupName", groupName), P("GroupType", groupType), P("GroupId", groupId), P("MaxLevel", maxLevel));

        public ObjectResult<GroupView> GetGroup(int? tokenId, int? userCategory, Guid? groupId, string groupName, long? groupType, string sortExpression, int? pageNumber, int? rowsPerPage) =>
            Execute<GroupView>("GetGroup", P("TokenId", tokenId), P("UserCategory", userCategory), P("GroupId", groupId), P("GroupName", groupName), P("GroupType", groupType), P("SortExpression", sortExpression), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage));

        public ObjectResult<GroupView> GetUserGroup(int? tokenId) => Execute<GroupView>("GetUserGroup", P("TokenId", tokenId));

        public ObjectResult<PrxGroupForUser> GetGroupForHost(int? tokenId, Guid? hostId) => Execute<PrxGroupForUser>("GetGroupForHost", P("TokenId", tokenId), P("HostId", hostId));

        public ObjectResult<int?> GetGroupCount(int? tokenId) => Execute<int?>("GetGroupCount", P("TokenId", tokenId));

        public int UpdateGroup(Guid? groupId, Guid? parentGroupId, string groupName, string groupDescription, int? groupType, bool? inheritPermissions) =>
            Execute("UpdateGroup", P("GroupId", groupId), P("ParentGroupId", parentGroupId), P("GroupName", groupName), P("GroupDescription", groupDescription), P("GroupType", groupType), P("InheritPermissions", inheritPermissions));

        public int SetGroupInheritanceFlag(Guid? groupId, bool? inheritFlag) => Execute("SetGroupInheritanceFlag", P("GroupId", groupId), P("InheritFlag", inheritFlag));

        public int AddGroupMember(Guid? groupId, Guid? hostId, bool? isExplicit) => Execute("AddGroupMember", P("GroupId", groupId), P("HostId", hostId), P("IsExplicit", isExplicit));

        public int RemoveGroupMember(Guid? groupId, Guid? hostId, bool? isExplicit) => Execute("RemoveGroupMember", P("GroupId", groupId), P("HostId", hostId), P("IsExplicit", isExplicit));

        #endregion

        #region Hosts

        public ObjectResult<PrxHostByGroup> GetHostByGroup(Guid? groupId, int? tokenId, int? userCategory, int? pageNumber, int? rowsPerPage, string sortExpression, string stationName, string hostPIN, string machineName,
            string hostVersion, string ipAddress, string operatingSystem, string macAddress, DateTime? connectStartTime, DateTime? connectEndTime, string loggedInUser, Guid? workstationId, int? identityId, int? filterStatus) =>
            Execute<PrxHostByGroup>("GetHostByGroup", P("GroupId", groupId), P("TokenId", tokenId), P("UserCategory", userCategory), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression),
                P("StationName", stationName), P("HostPIN", hostPIN), P("MachineName", machineName), P("HostVersion", hostVersion), P("IpAddress", ipAddress), P("OperatingSystem", operatingSystem), P("MacAddress", macAddress),
                P("ConnectStartTime", connectStartTime), P("ConnectEndTime", connectEndTime), P("LoggedInUser", loggedInUser), P("WorkstationId", workstationId), P("IdentityId", identityId), P("FilterStatus", filterStatus));

        public ObjectResult<PrxHostByGroup> GetHost(int? tokenId, int? userCategory, Guid? hostId, string hostKey, string stationName, string hostPIN) =>
            Execute<PrxHostByGroup>("GetHost", P("TokenId", tokenId), P("UserCategory", userCategory), P("HostId", hostId), P("HostKey", hostKey), P("StationName", stationName), P("HostPIN", hostPIN));

        public ObjectResult<HostMembershipView> GetHostMembership(Guid? hostId) => Execute<HostMembershipView>("GetHostMembership", P("HostId", hostId));

        public int SetHostInheritanceFlag(Guid? hostId, bool? inheritFlag) => Execute("SetHostInheritanceFlag", P("HostId", hostId), P("InheritFlag", inheritFlag));

        #endregion

        #region Recorded sessions

        public ObjectResult<UserSessionView> GetUserSession(int? tokenId, int? userCategory, int? pageNumber, int? rowsPerPage, string sortExpression, string stationName, string machineName, DateTime? startTime, DateTime? endTime,
            int? startRecSpan, int? endRecSpan, string startedBy, string startedByAuthority, string workstationUser, string extensionTag, string workstationId, string tenant) =>
            Execute<UserSessionView>("GetUserSession", P("TokenId", tokenId), P("UserCategory", userCategory), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("StationName", stationName),
                P("MachineName", machineName), P("StartTime", startTime), P("EndTime", endTime), P("StartRecSpan", startRecSpan), P("EndRecSpan", endRecSpan), P("StartedBy", startedBy), P("StartedByAuthority", startedByAuthority),
                P("WorkstationUser", workstationUser), P("ExtensionTag", extensionTag), P("WorkstationId", workstationId), P("Tenant", tenant));

        public ObjectResult<UserSessionView> GetUserSessionById(Guid? sessionId) => Execute<UserSessionView>("GetUserSessionById", P("SessionId", sessionId));

        public ObjectResult<AllSessionIdView> GetAllSessionId(string workstationId) => Execute<AllSessionIdView>("GetAllSessionId", P("WorkstationId", workstationId));

        #endregion

        #region Live sessions

        public ObjectResult<ConcurrentUserView> GetConcurrentUser(int? pageNumber, int? rowsPerPage, string sortExpression) =>
            Execute<ConcurrentUserView>("GetConcurrentUser", P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression));

        public ObjectResult<ConcurrentUserDetailView> GetConcurrentUserDetail(Guid? concurrentId, int? pageNumber, int? rowsPerPage, string sortExpression, int? clientIdentityId, int? masterIdentityId) =>
            Execute<ConcurrentUserDetailView>("GetConcurrentUserDetail", P("ConcurrentId", concurrentId), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("ClientIdentityId", clientIdentityId), P("MasterIdentityId", masterIdentityId));

        public ObjectResult<ConcurrentUserByIdView> GetConcurrentUserById(Guid? concurrentId) => Execute<ConcurrentUserByIdView>("GetConcurrentUserById", P("ConcurrentId", concurrentId));

        public ObjectResult<ActiveHostView> GetActiveHostView(int? tokenId, int? pageNumber, int? rowsPerPage, string sortExpression) =>
            Execute<ActiveHostView>("GetActiveHostView", P("TokenId", tokenId), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression));

        public ObjectResult<ActiveHostServiceView> GetActiveHostById(Guid? hostId) => Execute<ActiveHostServiceView>("GetActiveHostById", P("HostId", hostId));

        public ObjectResult<ActiveHostServiceView> GetActiveHostServices(string hostKey) => Execute<ActiveHostServiceView>("GetActiveHostServices", P("HostKey", hostKey));

        public ObjectResult<ActiveClientView> GetActiveClientView(int? pageNumber, int? rowsPerPage, string sortExpression, int? clientIdentityId, int? masterIdentityId) =>
            Execute<ActiveClientView>("GetActiveClientView", P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("ClientIdentityId", clientIdentityId), P("MasterIdentityId", masterIdentityId));

        public ObjectResult<ActiveClientByIdView> GetActiveClientById(Guid? clientId) => Execute<ActiveClientByIdView>("GetActiveClientById", P("ClientId", clientId));

        public ObjectResult<ActiveMasterByIdView> GetActiveMasterById(Guid? masterId) => Execute<ActiveMasterByIdView>("GetActiveMasterById", P("MasterId", masterId));

        public ObjectResult<PrxActiveMaster> GetActiveMasterServices(int? tokenId, string clientKey, Guid? processId, string hostKey) =>
            Execute<PrxActiveMaster>("GetActiveMasterServices", P("TokenId", tokenId), P("ClientKey", clientKey), P("ProcessId", processId), P("HostKey", hostKey));

        public ObjectResult<ActiveRecordingView> GetActiveRecordingView(int? tokenId, int? pageNumber, int? rowsPerPage, string sortExpression, string hostKey, int? identityId) =>
            Execute<ActiveRecordingView>("GetActiveRecordingView", P("TokenId", tokenId), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression), P("HostKey", hostKey), P("IdentityId", identityId));

        public ObjectResult<ActiveRecordingByIdView> GetActiveRecordingById(Guid? recordingId) => Execute<ActiveRecordingByIdView>("GetActiveRecordingById", P("RecordingId", recordingId));

        public ObjectResult<ActiveHostConnectionView> GetActiveHostConnectionView(int? tokenId, bool? isControlConnection, int? pageNumber, int? rowsPerPage, string sortExpression) =>
            Execute<ActiveHostConnectionView>("GetActiveHostConnectionView", P("TokenId", tokenId), P("IsControlConnection", isControlConnection), P("PageNumber", pageNumber), P("RowsPerPage", rowsPerPage), P("SortExpression", sortExpression));

        public ObjectResult<PrxActiveHostConnection> GetActiveHostConnectionById(Guid? hostId, bool? isControlConnection) =>
            Execute<PrxActiveHostConnection>("GetActiveHostConnectionById", P("HostId", hostId), P("IsControlConnection", isControlConnection));

        #endregion
    }
}
