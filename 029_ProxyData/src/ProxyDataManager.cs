/*
 * Wraps stored-procedure calls on the inherited Db context and maps their result rows into the
 * program's collection and entity types. Read methods open an ObjectResult, copy each row into a
 * new item and return the collection. The paged security queries also report the total row count
 * through an out parameter. Permission lookups fill out parameters that start at zero and stay
 * zero when the lookup fails, because those errors are logged and not rethrown, while GetTokenId
 * logs and rethrows. Save, remove and convert methods pass their arguments to the matching
 * procedure, casting enums to byte.
 */
using System;
using System.Data.Objects;
using System.Linq;
using Proxy.Cache;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Security;
using Proxy.Common.Utils;
using Proxy.Data.Databases;
using Proxy.Entity.Gateway;
using Proxy.Entity.Hosts;
using Proxy.Entity.Security;
using Proxy.Entity.Sessions;
using Proxy.Entity.Web;
using Proxy.Interfaces;
using static Proxy.Log.LogManager;
using Proxy.PrxException;

namespace Proxy.Data
{
    /// <summary>
    /// Declares no fields of its own; each data call goes through Db from the base class, and
    /// PrxGroupDataManager extends it with group queries.
    /// </summary>
    public class ProxyDataManager : ProxyBaseDataManager
    {
        #region Constructors

        public ProxyDataManager()
        {
        }

        #endregion

        #region Client

        public LoginGatewayCollection GetLoginGateway()
        {
            LoginGatewayCollection loginGateways = new LoginGatewayCollection();

            // The using block disposes the ObjectResult after the loop; an ObjectResult can be
            // enumerated only once, so rows are copied into loginGateways inside the block.
            using (ObjectResult<LoginGatewayView> servers = Db.GetLoginGateway())
            {
				foreach (LoginGatewayView server in servers)
				{
					// One gateway entry is added per row, in the order the procedure returns them;
					// the view column ProtcolOrder is copied into ProtocolOrder.
					loginGateways.Add(new LoginGateway
										  {
											  GatewayId = server.GatewayId,
											  IsEnabled = server.IsEnabled,
											  Port = server.Port,
											  ProtocolName = server.ProtocolName,
											  ProtocolOrder = server.ProtcolOrder,
											  ServerName = server.ServerName
										  });
				}
            }

            return loginGateways;
        }

        #endregion

        #region Sessions

        public int GetTokenId(string accountIdList)
        {
            try
            {
                // Declares an int output parameter; the procedure fills it, and its Value can be
                // read only after the call returns.
                ObjectParameter tokenId = new ObjectParameter("TokenId", typeof(int));
                Db.TranslateTokenSid(accountIdList, tokenId);
                // The cast unboxes the output value, so it throws if the procedure left no int
                // there, and that exception goes to the catch below.
                return (int)tokenId.Value;
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ProxyDataManager::GetTokenId");
                PrxLog.WriteException(ex);
                // Rethrows after logging, so callers still see the failure with its original stack
                // trace.
                throw;
            }
        }

        #endregion

        #region CWGateway

        public GatewayStatsItemCollection GetGatewayStatistics(bool isRecordingSupported)
        {
            GatewayStatsItemCollection gatewayStats = new GatewayStatsItemCollection();

            using (ObjectResult<GatewayStatsView> dbStats = Db.GetGatewayStats())
            {
				foreach (GatewayStatsView dbStat in dbStats)
				{
					// When recording is unsupported, the row whose description is exactly "Number
					// of active recordings" is dropped, using a case-sensitive comparison. For
					// example, isRecordingSupported false and five rows including that one gives
					// four items.
					if (isRecordingSupported || !dbStat.SettingDesc.Equals("Number of active recordings"))
					{
						gatewayStats.Add(new GatewayStatsItem
											 {
												 SettingDescription = dbStat.SettingDesc,
												 SettingValue = dbStat.SettingValue,
												 SettingSortOrder = dbStat.SortOrder
											 });
					}
				}
            }

            return gatewayStats;
        }

        public void AuditTransform()
        {
            // Calls the procedure of the same name with no arguments and returns nothing from it.
            Db.AuditTransform();
        }

        #endregion CWGateway

        #region Access Control

        public void GetGatewayPermission(int? tokenId, int userCategory, out int dataMaxAccess, out int settingMaxAccess, out int operationMaxAccess)
        {
            // The outputs start at zero, which is what callers get when the lookup below throws.
            dataMaxAccess = 0;
            settingMaxAccess = 0;
            operationMaxAccess = 0;

            try
            {
				// The category is cast to byte and back, keeping only its low 8 bits: 3 stays 3,
				// and 257 becomes 1. Only the first row is used. With no row, permission is null,
				// the reads below throw into the catch, and the outputs stay zero.
				GatewayPermissionView permission = Db.GetGatewayPermission(tokenId, (int)((byte)userCategory)).FirstOrDefault();
                {
                    dataMaxAccess = permission.DataMaxAccess;
                    settingMaxAccess = permission.SettingMaxAccess;
                    operationMaxAccess = permission.OperationMaxAccess;
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the error, so a failed lookup reaches the caller as zero
                // access, not as an exception.
                PrxLog.WriteWarning("ProxyDataManager::GetGatewayPermission");
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Failures leave all three outputs at zero, in the same way as GetGatewayPermission.
        /// </summary>
        public void GetGroupPermission(Guid groupId, int? tokenId, int userCategory, out int groupMaxAccess, out int hostMaxAccess, out int sessionMaxAccess)
        {
            groupMaxAccess = 0;
            hostMaxAccess = 0;
            sessionMaxAccess = 0;

            try
            {
				// Uses the same byte truncation and first-row rule as GetGatewayPermission; this
				// procedure takes the group id last.
				GroupPermissionView permission = Db.GetGroupPermission(tokenId, (int)((byte)userCategory), groupId).FirstOrDefault();
                {
                    groupMaxAccess = permission.GroupMaxAccess;
                    hostMaxAccess = permission.HostMaxAccess;
                    sessionMaxAccess = permission.SessionMaxAccess;
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ProxyDataManager::GetGroupPermission");
                PrxLog.WriteException(ex);
            }
        }

        public void GetHostPermission(Guid hostId, int userCategory, int? tokenId, out int hostMaxAccess, out int sessionMaxAccess)
        {
            hostMaxAccess = 0;
            sessionMaxAccess = 0;

            try
            {
                // The procedure takes token, host, category, which is not the order of this
                // method's own parameters.
                HostPermissionView permission = Db.GetHostPermission(tokenId, hostId, (int)((byte)userCategory)).FirstOrDefault();
                {
                    hostMaxAccess = permission.HostMaxAccess;
                    sessionMaxAccess = permission.SessionMaxAccess;
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ProxyDataManager::GetHostPermission");
                PrxLog.WriteException(ex);
            }
        }

        public GroupSecurityAceCollection GetGroupSecurity(int pageNumber, int rowsPerPage, string sortExpression, Guid? groupId, int? identityId, bool? isInherited, out int totalCount)
        {
            GroupSecurityAceCollection groupsSecurityAces = new GroupSecurityAceCollection();
            // Stays 0 when the requested page has no rows.
            totalCount = 0;

            // The page number, page size, sort expression and filters go to the procedure
            // unchanged; rows are streamed through AsEnumerable.
            foreach (GroupSecurityView groupSecurityView in Db.GetGroupSecurity(pageNumber, rowsPerPage, sortExpression, groupId, identityId, isInherited).AsEnumerable())
            {
                // Each row carries the full match count, so it is read from the first row. For
                // example, page 2 at 10 rows per page over 37 matches gives totalCount 37 with up
                // to 10 items.
                if (totalCount == 0)
                {
                    totalCount = groupSecurityView.TotalCount;
                }

                // AccountType and Propagation are cast through int to their enums, so any stored
                // number converts, even one the enum has no name for.
                groupsSecurityAces.Add(new GroupSecurityAce
                {
                    IdentityId = groupSecurityView.IdentityId,
                    AccountName = groupSecurityView.AccountName,
                    AccountId = groupSecurityView.AccountId,
                    AccountAuthority = groupSecurityView.AccountAuthority,
                    AccountType = (ProxyAccountType)(int)groupSecurityView.AccountType,
                    IsInherited = groupSecurityView.Inherited,
                    ParentId = groupSecurityView.ParentId,
                    ParentName = groupSecurityView.ParentName,
                    GroupId = groupSecurityView.GroupId,
                    GroupName = groupSecurityView.GroupName,
                    PropagatinType = (PropagationType)(int)groupSecurityView.Propagation,
                    InheritPermissions = groupSecurityView.InheritPermissions,
                    GroupAccessMask = groupSecurityView.GroupAccessMask,
                    HostAccessMask = groupSecurityView.HostAccessMask,
                    SessionAccessMask = groupSecurityView.SessionAccessMask,
                });
            }

            return groupsSecurityAces;
        }

        public HostSecurityAceCollection GetHostSecurity(int pageNumber, int rowsPerPage, string sortExpression, Guid? hostId, int? identityId, bool? isInherited, out int totalCount)
        {
            HostSecurityAceCollection hostSecurityAces = new HostSecurityAceCollection();
            totalCount = 0;

            // Follows the same paging and count rules as GetGroupSecurity; the view's ObjectId and
            // ObjectName become HostId and HostName.
            foreach (HostSecurityView hostSecurityView in Db.GetHostSecurity(pageNumber, rowsPerPage, sortExpression, hostId, identityId, isInherited).AsEnumerable())
            {
                if (totalCount == 0)
                {
                    totalCount = hostSecurityView.TotalCount;
                }

                hostSecurityAces.Add(new HostSecurityAce
                {
                    IdentityId = hostSecurityView.IdentityId,
                    AccountName = hostSecurityView.AccountName,
                    AccountId = hostSecurityView.AccountId,
                    AccountAuthority = hostSecurityView.AccountAuthority,
                    AccountType = (ProxyAccountType)(int)hostSecurityView.AccountType,
                    IsInherited = hostSecurityView.Inherited,
                    ParentId = hostSecurityView.ParentId,
                    ParentName = hostSecurityView.ParentName,
                    HostId = hostSecurityView.ObjectId,
                    HostName = hostSecurityView.ObjectName,
                    InheritPermissions = hostSecurityView.InheritPermissions,
                    HostAccessMask = hostSecurityView.HostAccessMask,
                    SessionAccessMask = hostSecurityView.SessionAccessMask,
                });
            }

            return hostSecurityAces;
        }

        public GatewaySecurityAceCollection GetGatewaySecurity(int pageNumber, int rowsPerPage, string sortExpression, int? identityId, string accountId, out int totalCount)
        {
            GatewaySecurityAceCollection gatewaySecurityAces = new GatewaySecurityAceCollection();
            totalCount = 0;

            // Gateway entries have no group or host context, so this query filters by identity id
            // and account id instead; the count is taken as above.
            foreach (GatewaySecurityAcesView gatewaySecurityView in Db.GetGatewaySecurity(pageNumber, rowsPerPage, sortExpression, identityId, accountId).AsEnumerable())
            {
                if (totalCount == 0)
                {
                    totalCount = gatewaySecurityView.TotalCount;
                }

                gatewaySecurityAces.Add(new GatewaySecurityAce
                {
                    IdentityId = gatewaySecurityView.IdentityId,
                    AccountName = gatewaySecurityView.AccountName,
                    AccountId = gatewaySecurityView.AccountId,
                    AccountAuthority = gatewaySecurityView.AccountAuthority,
                    AccountType = (ProxyAccountType)(int)gatewaySecurityView.AccountType,
                    DataServicesAccessMask = gatewaySecurityView.DataServicesAccessMask,
                    OperationsAccessMask = gatewaySecurityView.OperationsAccessMask,
                    SettingsAccessMask = gatewaySecurityView.SettingsAccessMask
                });
            }

            return gatewaySecurityAces;
        }

        public int SaveAccount(string AccountName, string accountId, string accountAuthority, ProxyAccountType accountType, DateTime? lastLogin = null)
        {
            // The initial value 0 makes the parameter typed int; the procedure writes the identity
            // id back into it, and it is read after the call.
            ObjectParameter identityId = new ObjectParameter("IdentityId", 0);
            // The account type is narrowed to byte; the two nulls fill procedure arguments this
            // method does not expose, and lastLogin defaults to null.
            Db.SaveAccount(identityId, AccountName, accountId, accountAuthority, (byte)accountType, null, null, lastLogin);

            return (int)identityId.Value;
        }

        public void SaveDataSecurity(int identityId, int accessMask)
        {
            // The three gateway-level masks are saved separately, one procedure each, keyed by
            // identity id.
            Db.SetDataSecurity(identityId, accessMask);
        }

        public void SaveSettingSecurity(int identityId, int accessMask)
        {
            Db.SetSettingSecurity(identityId, accessMask);
        }

        public void SaveOperationSecurity(int identityId, int accessMask)
        {
            Db.SetOperationSecurity(identityId, accessMask);
        }

        public void SaveGroupGroupSecurity(int identityId, int accessMask, Guid groupId, byte propagation, bool inheritPemmissions)
        {
            // Group-scoped saves pass the propagation byte and the inheritance flag along with the
            // mask.
            Db.SetGroupGroupSecurity(identityId, accessMask, groupId, propagation, inheritPemmissions);
        }

        public void SaveGroupHostSecurity(int identityId, int accessMask, Guid groupId, byte propagation, bool inheritPemmissions)
        {
            Db.SetGroupHostSecurity(identityId, accessMask, groupId, propagation, inheritPemmissions);
        }

        public void SaveGroupSessionSecurity(int identityId, int accessMask, Guid groupId, byte propagation, bool inheritPemmissions)
        {
            Db.SetGroupSessionSecurity(identityId, accessMask, groupId, propagation, inheritPemmissions);
        }

        public void SaveHostHostSecurity(int identityId, int accessMask, Guid hostId, bool inheritPemmissions)
        {
            // Host-scoped saves take only the inheritance flag, with no propagation argument.
            Db.SetHostHostSecurity(identityId, accessMask, hostId, inheritPemmissions);
        }

        public void SaveHostSessionSecurity(int identityId, int accessMask, Guid hostId, bool inheritPemmissions)
        {
            Db.SetHostSessionSecurity(identityId, accessMask, hostId, inheritPemmissions);
        }

        public void RemoveSecurity(int identityId, ProxySecurityType rightTypeId, Guid? contextId = null)
        {
            // The security type is narrowed to byte, and contextId defaults to null and is passed
            // through as it is.
            Db.RemoveSecurity(identityId, (byte)rightTypeId, contextId);
        }

        public void ConvertGroupInheritenceAce(Guid groupId, ProxySecurityType rightTypeId)
        {
            // Passes the group id and the security type as a byte; ConvertHostInheritenceAce below
            // does the same for a host id.
            Db.ConvertGroupInheritenceAce(groupId, (byte)rightTypeId);
        }

        public void ConvertHostInheritenceAce(Guid hostId, ProxySecurityType rightTypeId)
        {
            Db.ConvertHostInheritenceAce(hostId, (byte)rightTypeId);
        }

        public void UpdateImportFlag(string rightTypeName, byte action, byte target, Guid contextId)
        {
            Db.UpdateImportFlag(rightTypeName, target, action, contextId);
        }

        #endregion

        #region Audit Log

        public void AuditCleanup(long minTime)
        {
        }

        #endregion
    }
}
