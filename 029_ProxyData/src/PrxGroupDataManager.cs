/*
 * Provides group-tree queries and group maintenance on top of ProxyDataManager's Db context. Each
 * query reads rows from a stored procedure into a UserGroupCollection. Depending on the method, it
 * may encode names or, in hosted operation mode, filter group types and replace per-row access
 * limits with fixed values. After loading, a query clears any ParentGroupId that points outside
 * the returned set, so groups with a null parent act as tree roots; GetGroup does this only when
 * no single group id was given. The write methods pass their arguments to procedures and wrap any
 * failure in a ProxyDataException with a short message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Linq;
using System.ServiceModel;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Config.DataManager.Entities;
using Proxy.Config.DataManager.Interfaces;
using Proxy.Data.Databases;
using Proxy.Entity;
using Proxy.Entity.Hosts;
using Proxy.Entity.Resolutions;
using Proxy.Entity.Sessions;
using Proxy.Entity.Web;
using Proxy.Interfaces;
using static Proxy.Log.LogManager;
using Proxy.PrxException;

namespace Proxy.Data
{
    /// <summary>
    /// Adds group calls to the account and permission methods it inherits; its only fields are the
    /// constants below.
    /// </summary>
    public class PrxGroupDataManager : ProxyDataManager
    {
        #region Constructors
        public PrxGroupDataManager()
        {
        }

        #endregion

        #region Group Menagement

        /// <summary>
        /// Single-bit access-right flags in the upper half of a 32-bit mask, so they can be
        /// combined with OR.
        /// </summary>
        private const uint DELETE = 0x00010000;
        private const uint READ_CONTROL = 0x00020000;        //    "Read Access Control"
        private const uint WRITE_DAC = 0x00040000;        //    "Write DAC"
        private const uint WRITE_OWNER = 0x00080000;
        public UserGroupCollection GetGroupForUser(int tokenId, int userCategory, string sortExpression, 
            string groupName, long? groupType, Guid? groupId, int? maxLevel, bool encodeGroupName, bool isAdmin, bool isOperationModeHosted)
        {
            UserGroupCollection deviceGroups = new UserGroupCollection();

            // The sort expression, name, type, group id and depth filters go to the procedure
            // unchanged; null values are passed as they are.
            using (ObjectResult<PrxGroupForUser> dbItems = Db.GetGroupForUser(tokenId, userCategory, sortExpression, groupName, groupType, groupId, maxLevel))
            {
                foreach (PrxGroupForUser dbItem in dbItems)
                {
                    // In hosted mode, a group whose GroupType has a nonzero top byte is skipped
                    // unless the type equals one of three exact values. Example: 0x00000010 is
                    // kept because its top byte is 0, 0x40000001 is kept by exact match, and
                    // 0x40000003 is skipped.
                    if (isOperationModeHosted && ((dbItem.GroupType & 0xFF000000) > 0) && (dbItem.GroupType != 0x40000001) && 
                        (dbItem.GroupType != 0x40000020) && (dbItem.GroupType != 0x40000002)) continue;

                    // In hosted mode the stored limits are ignored: group access is Read, and
                    // fixed host and session flag sets are granted only to the Administrator, User
                    // and Web categories, with None for any other category. EncodeString is
                    // applied to both names when encodeGroupName is set.
                    deviceGroups.Add(new UserGroup
                                         {
                                             GroupDescription = dbItem.GroupDescription,
                                             GroupMaxAccess = isOperationModeHosted ? (int)GroupAccess.Read : dbItem.GroupMaxAccess,
                                             HostMaxAccess = isOperationModeHosted
                                                 ? (userCategory == (int)IdentityCategories.Administrator ||
                                                    userCategory == (int)IdentityCategories.User ||
                                                    userCategory == (int)IdentityCategories.Web)
                                                       ? (int)(GroupHostAccess.ResolveHost | GroupHostAccess.HostKeys | GroupHostAccess.VncConnect)
                                                       : (int)GroupHostAccess.None
                                                 : dbItem.HostMaxAccess,
                                             GroupId = dbItem.GroupId,
                                             ParentGroupId = dbItem.ParentGroupId,
                                             GroupName =
                                                 encodeGroupName
                                                     ? ProxyUtils.EncodeString(dbItem.GroupName)
                                                     : dbItem.GroupName,
                                             ParentGroupName =
                                                 encodeGroupName
                                                     ? ProxyUtils.EncodeString(dbItem.ParentGroupName)
                                                     : dbItem.ParentGroupName,
                                             InheritPermissions = dbItem.InheritPermissions,
                                             Level = dbItem.Level,
                                             SessionMaxAccess = isOperationModeHosted
                                                 ? (userCategory == (int)IdentityCategories.Administrator ||
                                                    userCategory == (int)IdentityCategories.User ||
                                                    userCategory == (int)IdentityCategories.Web)
                                                       ? (int)(GroupSessionAccess.Control | GroupSessionAccess.Key)
                                                       : (int)GroupSessionAccess.None
                                                 : dbItem.SessionMaxAccess,
                                             GroupType = (GroupType)dbItem.GroupType,
                                             IsGWAAccessAllowed = isAdmin,
                                             HostCount = dbItem.HostCount,
                                             HasChildren = dbItem.HasChildren
                                         });
                }
            }

            // A parent that is not in this result, whether filtered out above or never returned,
            // is cleared to null so that group becomes a root. Example: if A has parent X and B
            // has parent A, and X is missing, A ends with a null parent and B keeps A.
            var setOfGroupIds = new HashSet<Guid>(deviceGroups.Select(g => g.GroupId));
            foreach (UserGroup deviceGroup in deviceGroups)
            {
                if (deviceGroup.ParentGroupId != null && !setOfGroupIds.Contains(deviceGroup.ParentGroupId.Value))
                    deviceGroup.ParentGroupId = null;
            }

            return deviceGroups;
        }

        public UserGroupCollection GetGroup(int tokenId, UserCategoryEnum userCategory, Guid? groupId, bool isAdmin, bool encodeGroupName)
        {
            UserGroupCollection deviceGroups = new UserGroupCollection();

            // The three nulls, 0 and -1 fill procedure arguments this method does not expose;
            // Level, HostCount and HasChildren get fixed defaults below instead of values from the
            // view.
            using (ObjectResult<GroupView> dbItems = Db.GetGroup(tokenId, (int) userCategory, groupId, null, null, null, 0, -1))
            {
                foreach (GroupView dbItem in dbItems)
                {
                    deviceGroups.Add(new UserGroup
                                         {
                                             GroupDescription = dbItem.GroupDescription,
                                             GroupMaxAccess = dbItem.GroupMaxAccess,
                                             HostMaxAccess = dbItem.HostMaxAccess,
                                             GroupId = dbItem.GroupId,
                                             ParentGroupId = dbItem.ParentGroupId,
                                             GroupName =
                                                 encodeGroupName ? ProxyUtils.EncodeString(dbItem.GroupName) : dbItem.GroupName,
                                             ParentGroupName = string.Empty,
                                             InheritPermissions = dbItem.InheritPermissions,
                                             Level = 0,
                                             SessionMaxAccess = dbItem.SessionMaxAccess,
                                             GroupType = (GroupType) dbItem.GroupType,
                                             IsGWAAccessAllowed = isAdmin,
                                             HostCount = 0,
                                             HasChildren = false
                                         });
                }
            }
            // Dangling parent ids are cleared only in a full listing; a single-group lookup keeps
            // its ParentGroupId even though the parent is not in the result.
            if (groupId == null)
            {
                var setOfGroupIds = new HashSet<Guid>(deviceGroups.Select(g => g.GroupId));
                foreach (UserGroup deviceGroup in deviceGroups)
                {
                    if (deviceGroup.ParentGroupId != null && !setOfGroupIds.Contains(deviceGroup.ParentGroupId.Value))
                        deviceGroup.ParentGroupId = null;
                }
            }
            
            return deviceGroups;
        }

        /// <summary>
        /// Takes no category or group filter; group types are filtered here in code instead.
        /// </summary>
        public UserGroupCollection GetUserGroup(int tokenId, bool isAdmin)
        {
            UserGroupCollection deviceGroups = new UserGroupCollection();

            using (ObjectResult<GroupView> dbItems = Db.GetUserGroup(tokenId))
            {
                foreach (GroupView dbItem in dbItems)
                {
                    // The mask 0xFF00FFFF ignores bits 16 to 23, so a row is kept when the rest is
                    // zero or exactly 0x40000001. Example: 0x00120000 gives 0 and is kept,
                    // 0x40050001 gives 0x40000001 and is kept, and 0x40000002 is skipped.
                    if ((dbItem.GroupType & 0xFF00FFFF) == 0 ||
                        (dbItem.GroupType & 0xFF00FFFF) == 0x40000001)
                    {
                        deviceGroups.Add(new UserGroup
                        {
                            GroupDescription = dbItem.GroupDescription,
                            GroupMaxAccess = dbItem.GroupMaxAccess,
                            HostMaxAccess = dbItem.HostMaxAccess,
                            GroupId = dbItem.GroupId,
                            ParentGroupId = dbItem.ParentGroupId,
                            GroupName = dbItem.GroupName,
                            ParentGroupName = string.Empty,
                            InheritPermissions = dbItem.InheritPermissions,
                            Level = 0,
                            SessionMaxAccess = dbItem.SessionMaxAccess,
                            GroupType = (GroupType)dbItem.GroupType,
                            IsGWAAccessAllowed = isAdmin,
                            HostCount = 0,
                            HasChildren = false
                        });
                    }
                }
            }

            // Clears dangling parents as GetGroupForUser does, after the type filter has run.
            var setOfGroupIds = new HashSet<Guid>(deviceGroups.Select(g => g.GroupId));
            foreach (UserGroup deviceGroup in deviceGroups)
            {
                if (deviceGroup.ParentGroupId != null && !setOfGroupIds.Contains(deviceGroup.ParentGroupId.Value))
                    deviceGroup.ParentGroupId = null;
            }
                       
            return deviceGroups;
        }

        public UserGroupCollection GetGroupForHost(int tokenId, Guid hostId, bool isAdmin)
        {
            UserGroupCollection deviceGroups = new UserGroupCollection();

            // Rows have the same PrxGroupForUser shape as in GetGroupForUser but are copied with
            // no encoding or hosted-mode changes; HostCount and HasChildren keep their defaults.
            using (ObjectResult<PrxGroupForUser> dbItems = Db.GetGroupForHost(tokenId, hostId))
            {
                foreach (PrxGroupForUser dbItem in dbItems)
                {
                    deviceGroups.Add(new UserGroup
                                         {
                                             GroupDescription = dbItem.GroupDescription,
                                             GroupMaxAccess = dbItem.GroupMaxAccess,
                                             HostMaxAccess = dbItem.HostMaxAccess,
                                             GroupId = dbItem.GroupId,
                                             GroupName = dbItem.GroupName,
                                             ParentGroupId = dbItem.ParentGroupId,
                                             ParentGroupName = dbItem.ParentGroupName,
                                             InheritPermissions = dbItem.InheritPermissions,
                                             Level = dbItem.Level,
                                             SessionMaxAccess = dbItem.SessionMaxAccess,
                                             GroupType = (GroupType)dbItem.GroupType,
                                             IsGWAAccessAllowed = isAdmin
                                         });
                }
            }
            // Clears parents that are not in the returned set, as the other group queries do.
            var setOfGroupIds = new HashSet<Guid>(deviceGroups.Select(g => g.GroupId));
            foreach (UserGroup deviceGroup in deviceGroups)
            {
                if (deviceGroup.ParentGroupId != null && !setOfGroupIds.Contains(deviceGroup.ParentGroupId.Value))
                    deviceGroup.ParentGroupId = null;
            }

            return deviceGroups;
        }

        public int GetGroupCountForUser(int tokenId)
        {
            // Takes the first value the count procedure returns; First throws
            // InvalidOperationException if no value comes back.
            return (from int groupCount in Db.GetGroupCount(tokenId) select groupCount).First();
        }

        public void InsertGroup(Guid groupId, Guid parentGroupId, string groupName, string groupDescription, int groupType, bool inheritPermissions)
        {
            try
            {
                // Calls the same UpdateGroup procedure as UpdateGroup below; the two methods
                // differ only in their error message.
                Db.UpdateGroup(groupId, parentGroupId, groupName, groupDescription, groupType, inheritPermissions);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, here and in each write
                // method below.
                throw new ProxyDataException("Error inserting group", ex);
            }
        }

        public void UpdateGroup(Guid groupId, Guid parentGroupId, string groupName, string groupDescription, int groupType, bool inheritPermissions)
        {
            try
            {
                Db.UpdateGroup(groupId, parentGroupId, groupName, groupDescription, groupType, inheritPermissions);
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error updating group", ex);
            }
        }

        public void SetGroupInheritanceFlag(Guid groupId, bool inheritFlag)
        {
            try
            {
                Db.SetGroupInheritanceFlag(groupId, inheritFlag);
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error updating group Inheritence Flag", ex);
            }
        }

        public void AddGroupMember(Guid? groupId, Guid? hostId)
        {
            try
            {
                // The third argument is always true here and in RemoveGroupMember; both nullable
                // ids are passed through as given.
                Db.AddGroupMember(groupId, hostId, true);
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error adding group member", ex);
            }
        }

        public void RemoveGroupMember(Guid? groupId, Guid? hostId)
        {
            try
            {
                Db.RemoveGroupMember(groupId, hostId, true);
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error removing group member", ex);
            }
        }

        #endregion
    }
}
