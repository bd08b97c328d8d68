/*
 * Translates between the stored security entries behind ProxyDataManager and web-facing permission
 * objects for three scopes: the gateway, groups and hosts. Read methods fetch access-control
 * entries from the data manager and pass each entry's raw integer masks through the shared
 * ProxySecurityParser to build rights objects. They add localized display text only when a mask is
 * nonzero. Write methods walk edited rights objects, remove entries flagged for removal, resolve
 * or create account identities through CheckAccount, merge several rows for the same identity by
 * OR-ing their masks, and then save one entry per identity. The data manager is created per
 * helper, while the parser comes from the caller.
 */
using System;
using System.Collections.Generic;

using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Security;
using Proxy.PrxException;
using Proxy.SDK;


namespace Proxy.Security
{
    /// <summary>
    /// Holds one data manager and one parser for its lifetime, and the public methods work through
    /// them. The account-id map used by the write methods is created fresh inside each call, so no
    /// account state is kept between calls.
    /// </summary>
    public class ProxySecurityHelper : HelperBase
    {
        /// <summary>
        /// Created by the constructor and never replaced; all reads and writes of security entries,
        /// account records and permission lookups go through it.
        /// </summary>
        private ProxyDataManager m_DataMgr;
        /// <summary>
        /// Supplied by the caller and stored as given; it turns the raw integer access masks into
        /// typed rights objects and produces the localized permission text shown beside them.
        /// </summary>
        private ProxySecurityParser m_SecurityParser;


        // constructor
        public ProxySecurityHelper(ProxySecurityParser securityParser)
        {
            m_DataMgr = new ProxyDataManager();
            m_SecurityParser = securityParser;
        }


        #region --- Public Methods ---


        #region --Gateway

        /// <summary>
        /// Asks the data manager for the three gateway maximum-access masks that apply to the given
        /// token and user category, and packs them with the caller's account details into one
        /// permission object. Account type is always set to Interactive here. Any exception from
        /// the lookup or from building the object is rethrown as a ProxySecurityException with the
        /// original as its inner exception.
        /// </summary>
        public Entity.Web.GatewayAccessPermission GetGatewayPermission(string accountName
                                          , string accountId
                                          , int userCategory
                                          , int? tokenId
                                          , int identityId)
        {

            try
            {
                int dataPerm, operationPerm, settingsPerm;
                // The three masks arrive as out parameters; tokenId may be null and is passed
                // through unchanged.
                m_DataMgr.GetGatewayPermission(tokenId, userCategory, out dataPerm, out operationPerm, out settingsPerm);

                Entity.Web.GatewayAccessPermission gwyPerm;
                gwyPerm = new Entity.Web.GatewayAccessPermission();

                gwyPerm.IdentityId = identityId;
                gwyPerm.AccountName = accountName;
                gwyPerm.AccountType = ProxyAccountType.Interactive;
                gwyPerm.AccountId = accountId;

                gwyPerm.DataMaxAccess = dataPerm;
                gwyPerm.SettingMaxAccess = operationPerm;
                gwyPerm.OperationMaxAccess = settingsPerm;

                return gwyPerm;
            }
            catch (Exception e)
            {
                throw new ProxySecurityException("", e);
            }
        }


        /// <summary>
        /// Returns one page of gateway access-control entries, optionally filtered by identity and
        /// account, with each entry's data, settings and operation masks parsed into rights
        /// objects. Paging, sorting and filtering are done by the data manager, which also reports
        /// the total count through totalCount. parseAccessMask and locale are handed to every parse
        /// call unchanged, and failures are wrapped in a ProxySecurityException.
        /// </summary>
        public Entity.Web.ProxyGatewaySecurityCollection GetGatewaySecurity(int pageNumber
                                                                       , int rowsPerPage
                                                                       , string sortExpression
                                                                       , int? identityId
                                                                       , string accountId
                                                                       , bool parseAccessMask
                                                                       , string locale
                                                                       , out int totalCount)
        {
            try
            {
                Entity.Web.ProxyGatewaySecurityCollection result = new Entity.Web.ProxyGatewaySecurityCollection();

                GatewaySecurityAceCollection gwySecurityColl = m_DataMgr.GetGatewaySecurity(pageNumber, rowsPerPage, sortExpression, identityId, accountId, out totalCount);

                // Declared outside the loop and overwritten per entry; each new result row takes
                // the values assigned in the same iteration.
                GatewayDataRights dataRights = null;
                GatewaySettingsRights settingsRights = null;
                GatewayOperationRights operationRights = null;

                foreach (GatewaySecurityAce ace in gwySecurityColl)
                {
                    // Each mask is parsed with the entry's own account details, so every rights
                    // object carries the identity it belongs to.
                    dataRights = m_SecurityParser.ParseGatewayDataRights(ace.DataServicesAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, parseAccessMask, locale);
                    settingsRights = m_SecurityParser.ParseGatewaySettingsRights(ace.SettingsAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, parseAccessMask, locale);
                    operationRights = m_SecurityParser.ParseGatewayOperationRights(ace.OperationsAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, parseAccessMask, locale);

                    // Display text is built only when the raw mask on the entry is nonzero; a zero
                    // mask gives an empty string instead of calling GetPermissionText. Example: an
                    // entry with data mask 0 and settings mask 3 yields an empty DataRightsDisplay
                    // and a settings text computed from the parsed settings rights.
                    result.Add(new Entity.Web.ProxyGatewaySecurity()
                    {

                        IdentityId = ace.IdentityId,
                        AccountId = ace.AccountId,
                        AccountName = ace.AccountName,
                        AccountAuthority = ace.AccountAuthority,
                        AccountType = ace.AccountType,
                        DataRights = dataRights,
                        SettingsRights = settingsRights,
                        OperationRights = operationRights,
                        DataRightsDisplay = (ace.DataServicesAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(dataRights.AccessMask, dataRights.GeneralRightsKey, locale),
                        SettingRightsDisplay = (ace.SettingsAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(settingsRights.AccessMask, settingsRights.GeneralRightsKey, locale),
                        OperationRightsDisplay = (ace.OperationsAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(operationRights.AccessMask, operationRights.GeneralRightsKey, locale)
                    });

                }

                return result;

            }
            catch (Exception e)
            {
                throw new ProxySecurityException("", e);
            }
        }


        /// <summary>
        /// Lists gateway entries whose data, settings and operation masks each contain every bit of
        /// editPermMask, leaving out the entry for notIdentityId. All entries are requested at
        /// once, up to 99999 rows with no sort or filter, and then filtered here, so entries beyond
        /// that row count are not examined. Masks are parsed with parseAccessMask set to false, and
        /// failures are wrapped in a ProxySecurityException.
        /// </summary>
        public Entity.Web.ProxyGatewaySecurityCollection GetGatewaySecurityWithEditPermOnly(int editPermMask, string locale, int notIdentityId)
        {
            try
            {
                Entity.Web.ProxyGatewaySecurityCollection result = new Entity.Web.ProxyGatewaySecurityCollection();

                int totalCount;
                // Page 0 with 99999 rows and null sort, identity and account asks for the whole
                // table in one request.
                GatewaySecurityAceCollection gwySecurityColl = m_DataMgr.GetGatewaySecurity(0, 99999, null, null, null, out totalCount);


                GatewayDataRights dataRights = null;
                GatewaySettingsRights settingsRights = null;
                GatewayOperationRights operationRights = null;

                foreach (GatewaySecurityAce ace in gwySecurityColl)
                {
                    dataRights = m_SecurityParser.ParseGatewayDataRights(ace.DataServicesAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, false, locale);
                    settingsRights = m_SecurityParser.ParseGatewaySettingsRights(ace.SettingsAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, false, locale);
                    operationRights = m_SecurityParser.ParseGatewayOperationRights(ace.OperationsAccessMask, ace.IdentityId, ace.AccountName, ace.AccountId, ace.AccountAuthority, ace.AccountType, false, locale);

                    // A mask passes when AND-ing it with editPermMask leaves editPermMask intact.
                    // Example with editPermMask 6: a mask of 7 gives 7 & 6 = 6 and passes, while 5
                    // gives 5 & 6 = 4 and fails. All three rights must pass. If editPermMask is 0,
                    // every mask passes and only the identity check filters.
                    if (((dataRights.AccessMask & editPermMask) == editPermMask)
                     && ((settingsRights.AccessMask & editPermMask) == editPermMask)
                     && ((operationRights.AccessMask & editPermMask) == editPermMask)
                     && (notIdentityId != ace.IdentityId)
                       )
                    {
                        // Rows are built the same way as in GetGatewaySecurity, including empty
                        // display text for zero raw masks.
                        result.Add(new Entity.Web.ProxyGatewaySecurity()
                        {

                            IdentityId = ace.IdentityId,
                            AccountId = ace.AccountId,
                            AccountName = ace.AccountName,
                            AccountAuthority = ace.AccountAuthority,
                            AccountType = ace.AccountType,
                            DataRights = dataRights,
                            SettingsRights = settingsRights,
                            OperationRights = operationRights,
                            DataRightsDisplay = (ace.DataServicesAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(dataRights.AccessMask, dataRights.GeneralRightsKey, locale),
                            SettingRightsDisplay = (ace.SettingsAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(settingsRights.AccessMask, settingsRights.GeneralRightsKey, locale),
                            OperationRightsDisplay = (ace.OperationsAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(operationRights.AccessMask, operationRights.GeneralRightsKey, locale)
                        });
                    }

                }

                return result;

            }
            catch (Exception e)
            {
                throw new ProxySecurityException("", e);
            }
        }


        /// <summary>
        /// Writes the chosen parts of one gateway security row; each edit flag decides whether the
        /// data, settings or operation rights are touched at all. A positive computed mask is saved
        /// only when the rights are in the Add or Edit state, after the identity is resolved
        /// through CheckAccount. The three parts share one account map, so an account without an
        /// identity yet is created at most once even when several parts are saved. Exceptions are
        /// not wrapped here.
        /// </summary>
        public void SetGatewaySecurity(Entity.Web.ProxyGatewaySecurity gwySecurity, bool editDataSecurity, bool editSettingSecurity, bool editOperationSecurity)
        {

            // Maps AccountId to the identity id resolved during this call; shared by all three
            // branches below.
            Dictionary<string, int> accountIdMap = new Dictionary<string, int>();

            if (editDataSecurity)
            {

                // A mask of zero or below means no data permission remains for this account.
                if (gwySecurity.DataRights.ComputedAccessMask > 0)
                {

                    if (gwySecurity.DataRights.CurrentState == DataState.Edit || gwySecurity.DataRights.CurrentState == DataState.Add)
                    {
                        // CheckAccount runs before the save so that a new account gets its
                        // identity id first.
                        m_DataMgr.SaveDataSecurity(CheckAccount(gwySecurity.DataRights, ref accountIdMap), gwySecurity.DataRights.ComputedAccessMask);
                    }
                }
                else if ((gwySecurity.DataRights.CurrentState == DataState.Edit))
                {
                    m_DataMgr.RemoveSecurity(gwySecurity.DataRights.IdentityId, ProxySecurityType.GwyDataReports);
                }
            }

            if (editSettingSecurity)
            {
                if (gwySecurity.SettingsRights.ComputedAccessMask > 0)
                {
                    if (gwySecurity.SettingsRights.CurrentState == DataState.Edit || gwySecurity.SettingsRights.CurrentState == DataState.Add)
                    {
                        m_DataMgr.SaveSettingSecurity(CheckAccount(gwySecurity.SettingsRights, ref accountIdMap), gwySecurity.SettingsRights.ComputedAccessMask);
                    }
                }
                else 
                {
                    // With no positive settings mask, the settings entry for the identity is
                    // removed whatever the rights' state.
                    m_DataMgr.RemoveSecurity(gwySecurity.SettingsRights.IdentityId, ProxySecurityType.GwySettings);
                }
            }

            if (editOperationSecurity)
            {
                if (gwySecurity.OperationRights.ComputedAccessMask > 0)
                {
                    if (gwySecurity.OperationRights.CurrentState == DataState.Edit || gwySecurity.OperationRights.CurrentState == DataState.Add)
                    {
                        m_DataMgr.SaveOperationSecurity(CheckAccount(gwySecurity.OperationRights, ref accountIdMap), gwySecurity.OperationRights.ComputedAccessMask);
                    }
                }
                else
                {
                    // With no positive operations mask, the operations entry for the identity is
                    // removed whatever the rights' state.
                    m_DataMgr.RemoveSecurity(gwySecurity.OperationRights.IdentityId, ProxySecurityType.GwyOperations);
                }

            }
        }


        /// <summary>
        /// Deletes the selected gateway entries for one identity; each flag removes one of the
        /// data, settings and operation entries independently, and with all flags false no call is
        /// made.
        /// </summary>
        public void RemoveGatewaySecurity(int identityId, bool editDataSecurity, bool editSettingSecurity, bool editOperationSecurity)
        {
            if (editDataSecurity)
            {
                m_DataMgr.RemoveSecurity(identityId, ProxySecurityType.GwyDataReports);
            }


            if (editSettingSecurity)
            {
                m_DataMgr.RemoveSecurity(identityId, ProxySecurityType.GwySettings);
            }


            if (editOperationSecurity)
            {
                m_DataMgr.RemoveSecurity(identityId, ProxySecurityType.GwyOperations);
            }
        }


        /// <summary>
        /// Resolves the identity id under which a rights entry is saved, creating the account when
        /// the rights carry identity -1 and the AccountId has not been seen in this call. The first
        /// id resolved for an AccountId is cached in accountIdMap and returned for every later
        /// rights object with the same AccountId, even one carrying a different identity. Example:
        /// two rows for AccountId A, both with identity -1: the first calls SaveAccount and gets,
        /// say, 42, which is stored; the second finds A in the map, skips SaveAccount and also
        /// returns 42.
        /// </summary>
        private int CheckAccount(SecurityRights secRights, ref Dictionary<string, int> accountIdMap)
        {
            int identityId = secRights.IdentityId;
            
            // The map check keeps SaveAccount from running twice for the same new account within
            // one save call.
            if (identityId == -1 && !accountIdMap.ContainsKey(secRights.AccountId))
            {
                identityId = m_DataMgr.SaveAccount(secRights.AccountName, secRights.AccountId, secRights.AccountAuthority, secRights.AccountType);
            }

            if (!accountIdMap.ContainsKey(secRights.AccountId))
            {
                accountIdMap.Add(secRights.AccountId, identityId);
            }


            // Reading from the map rather than the local variable is what makes later rows reuse
            // the first resolved id.
            return accountIdMap[secRights.AccountId];
        }


        #endregion

        #region --Group

        /// <summary>
        /// Builds the security view of one group from one page of its entries: each entry is parsed
        /// three times, into group, host and session rights, with parseAccessMask true. The three
        /// collections line up by position, one item per entry. InheritPermissions is copied from
        /// each entry in turn, so the last entry on the page decides it; an empty page leaves the
        /// value set by the GroupSecurity constructor. Exceptions are not wrapped.
        /// </summary>
        public GroupSecurity GetGroupSecurity(int pageNumber
                                               , int rowsPerPage
                                               , string sortExpression
                                               , Guid groupId
                                               , string locale
                                               , out int totalCount)
        {
            GroupSecurity result = new GroupSecurity(groupId);
            GroupRightsCollection grpRights = new GroupRightsCollection();
            HostRightsCollection hostRights = new HostRightsCollection();
            SessionRightsCollection sessionRights = new SessionRightsCollection();

            // Filtered by group only; the identity and inheritance filters are null.
            GroupSecurityAceCollection grpSecurityColl = m_DataMgr.GetGroupSecurity(pageNumber, rowsPerPage, sortExpression, groupId, null, null, out totalCount);


            foreach (GroupSecurityAce ace in grpSecurityColl)
            {
                result.InheritPermissions = ace.InheritPermissions;
                grpRights.Add(m_SecurityParser.ParseGroupRights(ace, true, locale));
                hostRights.Add(m_SecurityParser.ParseHostRights(ace, true, locale));
                sessionRights.Add(m_SecurityParser.ParseSessionRights(ace, true, locale));
            }

            result.GroupRights = grpRights;
            result.HostRights = hostRights;
            result.SessionRights = sessionRights;
            return result;

        }

        /// <summary>
        /// Lists, for one identity, the group entries on the requested page, optionally filtered on
        /// whether the entry is inherited; a null isInherited applies no such filter. Each entry
        /// becomes one row carrying group, parent and propagation details plus rights parsed with
        /// parseAccessMask false. Display text is empty for any raw mask of zero.
        /// </summary>
        public Entity.Web.ProxyGroupSecurityCollection GetGroupSecurityForUser(int pageNumber
                                               , int rowsPerPage
                                               , string sortExpression
                                               , int identityId
                                               , bool? isInherited
                                               , string locale
                                               , out int totalCount)
        {
            GroupRights grpRights = null;
            HostRights hostRights = null;
            SessionRights sessionRights = null;
            Entity.Web.ProxyGroupSecurityCollection result = new Entity.Web.ProxyGroupSecurityCollection();

            // Group id is null here, so entries from all groups are returned for the identity.
            GroupSecurityAceCollection grpSecurityColl = m_DataMgr.GetGroupSecurity(pageNumber, rowsPerPage, sortExpression, null, (int?)identityId, isInherited, out totalCount);
            foreach (GroupSecurityAce ace in grpSecurityColl)
            {
                grpRights = m_SecurityParser.ParseGroupRights(ace, false, locale);
                hostRights = m_SecurityParser.ParseHostRights(ace, false, locale);
                sessionRights = m_SecurityParser.ParseSessionRights(ace, false, locale);
                result.Add(new Entity.Web.ProxyGroupSecurity()
                {
                    GroupId = ace.GroupId,
                    GroupName = ace.GroupName,
                    AccountName = ace.AccountName,
                    AccountId = ace.AccountId,
                    AccountAuthority = ace.AccountAuthority,
                    AccountType = ace.AccountType,
                    ParentId = ace.ParentId,
                    ParentName = ace.ParentName,
                    IsInherited = ace.IsInherited,
                    PropagationType = ace.PropagatinType,
                    GroupRights = grpRights,
                    HostRights = hostRights,
                    SessionRights = sessionRights,
                    GroupRightsDisplay = (ace.GroupAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(grpRights.AccessMask, grpRights.GeneralRightsKey, locale),
                    HostRightsDisplay = (ace.HostAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(hostRights.AccessMask, hostRights.GeneralRightsKey, locale),
                    SessionRightsDisplay = (ace.SessionAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(sessionRights.AccessMask, sessionRights.GeneralRightsKey, locale),
                });

            }

            return result;

        }

        /// <summary>
        /// Fetches the effective group, host and session masks for one group, token and user
        /// category, and returns them both as maximum-access values and as rights objects parsed
        /// for the caller's account. Account type is always Interactive, and identityId goes only
        /// into the parsed rights, not onto the result itself. Failures are wrapped in a
        /// ProxySecurityException.
        /// </summary>
        public Entity.Web.ProxyGroupSecurity GetGroupPermissionForUser(Guid groupId
                                          , string accountName
                                          , string accountId
                                          , int userCategory
                                          , int? tokenId
                                          , int identityId
                                          , string accountAuthority)
        {
            try
            {
                int groupPerm, hostPerm, sessionPerm;
                m_DataMgr.GetGroupPermission(groupId, tokenId, userCategory, out groupPerm, out hostPerm, out sessionPerm);

                Entity.Web.ProxyGroupSecurity grpPerm;
                grpPerm = new Entity.Web.ProxyGroupSecurity();
                grpPerm.AccountName = accountName;
                grpPerm.AccountType = ProxyAccountType.Interactive;
                grpPerm.AccountId = accountId;

                grpPerm.GroupMaxAccess = groupPerm;
                grpPerm.HostMaxAccess = hostPerm;
                grpPerm.SessionMaxAccess = sessionPerm;

                // These parser overloads take the mask and account details directly instead of an
                // entry object.
                grpPerm.GroupRights = m_SecurityParser.ParseGroupRights(groupPerm, identityId, accountName, accountId, accountAuthority);
                grpPerm.HostRights = m_SecurityParser.ParseHostRights(hostPerm, identityId, accountName, accountId, accountAuthority);
                grpPerm.SessionRights = m_SecurityParser.ParseSessionRights(sessionPerm, identityId, accountName, accountId, accountAuthority);

                return grpPerm;
            }
            catch (Exception e)
            {
                throw new ProxySecurityException("", e);
            }
        }

        /// <summary>
        /// Saves the edited group, host and session permissions of one group, each part only when
        /// its edit flag is set. For each part, rights in Add or Edit state with a positive mask
        /// are merged per resolved identity. Edit rights with a zero mask and Delete rights are
        /// removed unless inherited, and the merged entries are saved after the loop. All three
        /// parts share one account map, so a new account is created only once. inheritPermissions
        /// is passed to every save call, and exceptions propagate unchanged.
        /// </summary>
        public void SetGroupSecurity(GroupSecurity groupSecurity
                                      , Guid groupId
                                      , bool inheritPermissions
                                      , bool editGroupSecurity
                                      , bool editHostSecurity
                                      , bool editSessionSecurity
                                      )
        {
            try
            {

                // Shared across the three parts so the same AccountId resolves to the same
                // identity in each.
                Dictionary<string, int> accountIdMap = new Dictionary<string, int>();

                if (editGroupSecurity)
                {

                    // Keyed by resolved identity id, so several rows for the same account collapse
                    // into a single save.
                    Dictionary<int, GroupRights> gropsToSave = new Dictionary<int, GroupRights>();
                    foreach (GroupRights gr in groupSecurity.GroupRights)
                    {
                        // Rights in the Add state with a zero mask match neither branch and are
                        // ignored.
                        if ((gr.CurrentState == DataState.Add || gr.CurrentState == DataState.Edit) && gr.ComputedAccessMask > 0)
                        {
                            int id = CheckAccount(gr, ref accountIdMap);

                            int mask = gr.ComputedAccessMask;
                            bool propagate = gr.PropagationType == PropagationType.WithPermission;
                            // Merging ORs the masks and keeps WithPermission if any row had it.
                            // Example: rows for identity 42 with masks 1 and 4, the second marked
                            // WithPermission, end as one entry with mask 5 and WithPermission.
                            if (gropsToSave.ContainsKey(id))
                            {
                                mask |= gropsToSave[id].AccessMask;
                                propagate |= (gropsToSave[id].PropagationType == PropagationType.WithPermission);
                            }

                            // The merged rights are rebuilt with the resolved id, so the save
                            // below uses that id and not the identity the row arrived with.
                            gropsToSave[id] = new GroupRights(
                                mask
                                , id
                                , gr.AccountName
                                , gr.AccountId
                                , gr.AccountAuthority
                                , gr.AccountType
                                , false
                                , gr.ParentId
                                , gr.ParentName
                                , propagate ? PropagationType.WithPermission :PropagationType.WithoutPermission
                                );

                        }
                        else if ((gr.CurrentState == DataState.Edit && gr.ComputedAccessMask == 0) || (gr.CurrentState == DataState.Delete))
                        {
                            // Inherited entries are never removed here; only entries set directly
                            // on this group are deleted.
                            if (!gr.IsInherited)
                            {
                                // Removal uses the identity id on the row as given, not one
                                // resolved through CheckAccount.
                                m_DataMgr.RemoveSecurity(gr.IdentityId, ProxySecurityType.GroupGroupSecurity, groupId);
                            }
                        }

                    }

                    // Saves run after all removals for this part, one call per identity; the
                    // propagation type is passed as its byte value.
                    foreach (KeyValuePair<int, GroupRights> gr in gropsToSave)
                    {
                        m_DataMgr.SaveGroupGroupSecurity(gr.Value.IdentityId
                                                        , gr.Value.AccessMask
                                                        , groupId
                                                        , (byte) gr.Value.PropagationType
                                                        , inheritPermissions);
                    }

                }


                // Host rights follow the same merge, remove and save steps as group rights,
                // against the group host security type.
                if (editHostSecurity)
                {
                    Dictionary<int, HostRights> hostsToSave = new Dictionary<int, HostRights>();
                    foreach (HostRights gr in groupSecurity.HostRights)
                    {
                        if ((gr.CurrentState == DataState.Add || gr.CurrentState == DataState.Edit) && gr.ComputedAccessMask > 0)
                        {
                            int id = CheckAccount(gr, ref accountIdMap);

                            int mask = gr.ComputedAccessMask;
                            bool propagate = gr.PropagationType == PropagationType.WithPermission;
                            if (hostsToSave.ContainsKey(id))
                            {
                                mask |= hostsToSave[id].AccessMask;
                                propagate |= (hostsToSave[id].PropagationType == PropagationType.WithPermission);
                            }
                            
                            
                            hostsToSave[id] = new HostRights(
                                mask
                                , id
                                , gr.AccountName
                                , gr.AccountId
                                , gr.AccountAuthority
                                , gr.AccountType
                                , false
                                , gr.ParentId
                                , gr.ParentName
                                , propagate ? PropagationType.WithPermission : PropagationType.WithoutPermission
                                );

                        }
                        else if ((gr.CurrentState == DataState.Edit && gr.ComputedAccessMask == 0) || (gr.CurrentState == DataState.Delete))
                        {
                            if (!gr.IsInherited)
                            {
                                m_DataMgr.RemoveSecurity(gr.IdentityId, ProxySecurityType.GroupHostSecurity, groupId);
                            }
                        }

                    }

                    foreach (KeyValuePair<int, HostRights> gr in hostsToSave)
                    {
                        // Each merged host entry is saved with the group id, its propagation type
                        // as a byte and the inherit flag.
                        m_DataMgr.SaveGroupHostSecurity(gr.Value.IdentityId
                                                        , gr.Value.AccessMask
                                                        , groupId
                                                        , (byte)gr.Value.PropagationType
                                                        , inheritPermissions);
                    }

                }


                // Session rights repeat the same steps, against the group session security type.
                if (editSessionSecurity)
                {

                    Dictionary<int, SessionRights> sessionToSave = new Dictionary<int, SessionRights>();
                    foreach (SessionRights gr in groupSecurity.SessionRights)
                    {
                        if ((gr.CurrentState == DataState.Add || gr.CurrentState == DataState.Edit) && gr.ComputedAccessMask > 0)
                        {
                            int id = CheckAccount(gr, ref accountIdMap);

                            int mask = gr.ComputedAccessMask;
                            bool propagate = gr.PropagationType == PropagationType.WithPermission;
                            if (sessionToSave.ContainsKey(id))
                            {
                                mask |= sessionToSave[id].AccessMask;
                                propagate |= (sessionToSave[id].PropagationType == PropagationType.WithPermission);
                            }


                            sessionToSave[id] = new SessionRights(
                                mask
                                , id
                                , gr.AccountName
                                , gr.AccountId
                                , gr.AccountAuthority
                                , gr.AccountType
                                , false
                                , gr.ParentId
                                , gr.ParentName
                                , propagate ? PropagationType.WithPermission : PropagationType.WithoutPermission
                                );

                        }
                        else if ((gr.CurrentState == DataState.Edit && gr.ComputedAccessMask == 0) || (gr.CurrentState == DataState.Delete))
                        {
                            if (!gr.IsInherited)
                            {
                                m_DataMgr.RemoveSecurity(gr.IdentityId, ProxySecurityType.GroupSessionSecurity, groupId);
                            }
                        }

                    }

                    foreach (KeyValuePair<int, SessionRights> gr in sessionToSave)
                    {
                        m_DataMgr.SaveGroupSessionSecurity(gr.Value.IdentityId
                                                        , gr.Value.AccessMask
                                                        , groupId
                                                        , (byte)gr.Value.PropagationType
                                                        , inheritPermissions);

                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        #endregion

        #region --Host

        /// <summary>
        /// Builds the security view of one host from one page of its entries, parsing each entry
        /// into host and session rights with parseAccessMask true; the two collections line up by
        /// position. As with groups, the last entry on the page sets InheritPermissions, and an
        /// empty page leaves the constructor's value.
        /// </summary>
        public HostSecurity GetHostSecurity(int pageNumber
                                               , int rowsPerPage
                                               , string sortExpression
                                               , Guid HostId
                                               , string locale
                                               , out int totalCount)
        {
            HostSecurity result = new HostSecurity(HostId);
            WksHostRightsCollection hostRights = new WksHostRightsCollection();
            WksSessionRightsCollection sessionRights = new WksSessionRightsCollection();

            // Filtered by host only; the identity and inheritance filters are null.
            HostSecurityAceCollection hostSecurityColl = m_DataMgr.GetHostSecurity(pageNumber, rowsPerPage, sortExpression, HostId, null, null, out totalCount);


            foreach (HostSecurityAce ace in hostSecurityColl)
            {
                result.InheritPermissions = ace.InheritPermissions;
                hostRights.Add(m_SecurityParser.ParseWksHostRights(ace, true, locale));
                sessionRights.Add(m_SecurityParser.ParseWksSessionRights(ace, true, locale));
            }

            result.HostRights = hostRights;
            result.SessionRights = sessionRights;
            return result;

        }

        /// <summary>
        /// Lists one identity's host entries on the requested page, optionally filtered by
        /// inheritance, each with parsed host and session rights and display text that is empty for
        /// a zero raw mask.
        /// </summary>
        public Entity.Web.ProxyHostSecurityCollection GetHostSecurityForUser(int pageNumber
                                               , int rowsPerPage
                                               , string sortExpression
                                               , int identityId
                                               , bool? isInherited
                                               , string locale
                                               , out int totalCount)
        {
            Entity.Web.ProxyHostSecurityCollection result = new Entity.Web.ProxyHostSecurityCollection();
            WksSessionRights sessionRights = null;
            WksHostRights hostRights = null;



            HostSecurityAceCollection hostSecurityColl = m_DataMgr.GetHostSecurity(pageNumber, rowsPerPage, sortExpression, null, (int?)identityId, isInherited, out totalCount);
            foreach (HostSecurityAce ace in hostSecurityColl)
            {
                hostRights = m_SecurityParser.ParseWksHostRights(ace, false, locale);
                sessionRights = m_SecurityParser.ParseWksSessionRights(ace, false, locale);
                // HostKey is "w=" followed by the host Guid in the "B" format, which is 32 hex
                // digits in hyphenated groups inside braces, as in
                // w={xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                result.Add(new Entity.Web.ProxyHostSecurity()
                {
                    HostKey = "w="+ace.HostId.ToString("B"),
                    StationName = ace.HostName,
                    AccountName = ace.AccountName,
                    AccountId = ace.AccountId,
                    AccountAuthority = ace.AccountAuthority,
                    AccountType = ace.AccountType,
                    ParentId = ace.ParentId,
                    ParentName = ace.ParentName,
                    IsInherited = ace.IsInherited,
                    HostRights = hostRights,
                    SessionRights = sessionRights,
                    HostRightsDisplay = (ace.HostAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(hostRights.AccessMask, hostRights.GeneralRightsKey, locale),
                    SessionRightsDisplay = (ace.SessionAccessMask == 0) ? string.Empty : m_SecurityParser.GetPermissionText(sessionRights.AccessMask, sessionRights.GeneralRightsKey, locale),
                });

            }

            return result;

        }

        /// <summary>
        /// Fetches the effective host and session masks for one host and returns them as
        /// maximum-access values and as rights parsed for the caller's account; account type is
        /// always Interactive. Failures are wrapped in a ProxySecurityException.
        /// </summary>
        public Entity.Web.ProxyHostSecurity GetHostPermissionForUser(Guid HostId
                                          , string accountName
                                          , string accountId
                                          , int userCategory
                                          , int? tokenId
                                          , int identityId
                                          , string accountAuthority)
        {
            try
            {
                int hostPerm, sessionPerm;
                m_DataMgr.GetHostPermission(HostId, userCategory, tokenId, out hostPerm, out sessionPerm);

                Entity.Web.ProxyHostSecurity hostPermRights;
                hostPermRights = new Entity.Web.ProxyHostSecurity();
                hostPermRights.AccountName = accountName;
                hostPermRights.AccountType = ProxyAccountType.Interactive;
                hostPermRights.AccountId = accountId;

                hostPermRights.HostMaxAccess = hostPerm;
                hostPermRights.SessionMaxAccess = sessionPerm;

                // These parser overloads take the account name and id before the mask.
                hostPermRights.HostRights = m_SecurityParser.ParseWksHostRights(accountName, accountId, hostPerm, identityId, accountAuthority);
                hostPermRights.SessionRights = m_SecurityParser.ParseWksSessionRights(accountName, accountId, sessionPerm, identityId, accountAuthority);

                return hostPermRights;
            }
            catch (Exception e)
            {
                throw new ProxySecurityException("", e);
            }
        }

        /// <summary>
        /// Saves the edited host and session permissions of one host with the same steps as
        /// SetGroupSecurity. Add or Edit rights with positive masks are merged per resolved
        /// identity, Edit rights with zero masks and Delete rights are removed unless inherited,
        /// and each merged entry is then saved with the inherit flag. The save calls here take no
        /// propagation type, and exceptions are not caught.
        /// </summary>
        public void SetHostSecurity(HostSecurity hostSecurity
                                      , Guid hostId
                                      , bool inheritPermissions
                                      , bool editHostSecurity
                                      , bool editSessionSecurity
                                      )
        {

            // One map for both parts, so a new account is created once across host and session
            // rights.
            Dictionary<string, int> accountIdMap = new Dictionary<string, int>();

            if (editHostSecurity)
            {
                Dictionary<int, HostRights> hostsToSave = new Dictionary<int, HostRights>();
                foreach (WksHostRights gr in hostSecurity.HostRights)
                {
                    if ((gr.CurrentState == DataState.Add || gr.CurrentState == DataState.Edit) && gr.ComputedAccessMask > 0)
                    {
                        int id = CheckAccount(gr, ref accountIdMap);
                        int mask = gr.ComputedAccessMask;
                        bool propagate = gr.PropagationType == PropagationType.WithPermission;
                        // Masks for the same identity are ORed together; for example 2 and 8
                        // become 10.
                        if (hostsToSave.ContainsKey(id))
                        {
                            mask |= hostsToSave[id].AccessMask;
                            propagate |= (hostsToSave[id].PropagationType == PropagationType.WithPermission);
                        }


                        hostsToSave[id] = new HostRights(
                            mask
                            , id
                            , gr.AccountName
                            , gr.AccountId
                            , gr.AccountAuthority
                            , gr.AccountType
                            , false
                            , gr.ParentId
                            , gr.ParentName
                            , propagate ? PropagationType.WithPermission : PropagationType.WithoutPermission
                            );

                    }
                    else if ((gr.CurrentState == DataState.Edit && gr.ComputedAccessMask == 0) || (gr.CurrentState == DataState.Delete))
                    {
                        // Inherited entries are left in place; only entries set directly on this
                        // host are deleted.
                        if (!gr.IsInherited)
                        {
                            m_DataMgr.RemoveSecurity(gr.IdentityId, ProxySecurityType.HostHostSecurity, hostId);
                        }
                    }

                }


                // One save per identity, after every removal for host rights has run.
                foreach (KeyValuePair<int, HostRights> gr in hostsToSave)
                {
                    m_DataMgr.SaveHostHostSecurity(gr.Value.IdentityId
                                                    , gr.Value.AccessMask
                                                    , hostId
                                                    , inheritPermissions);
                }

            }


            // Session rights of the host follow the same steps, against the host session security
            // type.
            if (editSessionSecurity)
            {
                Dictionary<int, SessionRights> sessionToSave = new Dictionary<int, SessionRights>();
                foreach (WksSessionRights gr in hostSecurity.SessionRights)
                {
                    if ((gr.CurrentState == DataState.Add || gr.CurrentState == DataState.Edit) && gr.ComputedAccessMask > 0)
                    {
                        int id = CheckAccount(gr, ref accountIdMap);
                        int mask = gr.ComputedAccessMask;
                        bool propagate = gr.PropagationType == PropagationType.WithPermission;
                        if (sessionToSave.ContainsKey(id))
                        {
                            mask |= sessionToSave[id].AccessMask;
                            propagate |= (sessionToSave[id].PropagationType == PropagationType.WithPermission);
                        }


                        sessionToSave[id] = new SessionRights(
                            mask
                            , id
                            , gr.AccountName
                            , gr.AccountId
                            , gr.AccountAuthority
                            , gr.AccountType
                            , false
                            , gr.ParentId
                            , gr.ParentName
                            , propagate ? PropagationType.WithPermission : PropagationType.WithoutPermission
                            );

                    }
                    else if ((gr.CurrentState == DataState.Edit && gr.ComputedAccessMask == 0) || (gr.CurrentState == DataState.Delete))
                    {
                        if (!gr.IsInherited)
                        {
                            m_DataMgr.RemoveSecurity(gr.IdentityId, ProxySecurityType.HostSessionSecurity, hostId);
                        }
                    }

                }

                // Saved with the host id and inherit flag, one call per resolved identity.
                foreach (KeyValuePair<int, SessionRights> gr in sessionToSave)
                {
                    m_DataMgr.SaveHostSessionSecurity(gr.Value.IdentityId
                                                    , gr.Value.AccessMask
                                                    , hostId
                                                    , inheritPermissions);

                }

            }

        }


        #endregion
        #endregion
    }
}
