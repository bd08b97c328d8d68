/*
 * Extends the account model with what a user category editor needs: group membership, host
 * assignment, permissions and wizard step state. Group ids arrive either as one comma-separated
 * string or as a saved array, and each form becomes a fresh HashSet on every read. AssignedTo and
 * AssignedToExp pick the group name or a station name according to UserCategory.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Proxy.Entity.Web
{
    public class UserCategoryData : ProxyAccount
    {
        #region ProxyAccount Properties

        /// <summary>
        /// Maps the account type to fixed English text; All and any value outside the enum both
        /// show "Unknown".
        /// </summary>
        public string AccountTypeDislay
        {
            get
            {
                switch (AccountType)
                {
                    case ProxyAccountType.Invalid:
                        return "Invalid";
                    case ProxyAccountType.User:
                        return "User";
                    case ProxyAccountType.Group:
                        return "Group";
                    case ProxyAccountType.All:
                    default:
                        return "Unknown";
                }
            }
        }


        #endregion ProxyAccount Properties

        public GroupsList GroupsList { get; set; }
        public string GroupIds { get; set; }

        public HashSet<string> GroupIdsHash
        {
            get
            {
                // Built anew on each access, so changes made to the returned set are not kept and
                // each read splits GroupIds again.
                HashSet<string> groupIdsHash = new HashSet<string>();

                if (GroupIds != null && GroupIds.Length > 0)
                {
                    // The parts are not trimmed: "a,b,a" gives two ids, while "a, b" keeps the
                    // leading space in " b".
                    foreach (string groupId in GroupIds.Split(','))
                    {
                        groupIdsHash.Add(groupId);
                    }
                }

                return groupIdsHash;
            }
        }

        public string[] SavedGroupIds { get; set; }

        public HashSet<string> SavedGroupIdsHash
        {
            get
            {
                // Null or empty SavedGroupIds give an empty set; duplicate entries in the array
                // collapse to one.
                HashSet<string> groupIdsHash = new HashSet<string>();

                if (SavedGroupIds != null && SavedGroupIds.Length > 0)
                {
                    foreach (string groupId in SavedGroupIds)
                    {
                        groupIdsHash.Add(groupId);
                    }
                }

                return groupIdsHash;
            }
        }

        public string WorkstationId { get; set; }
        public string StationName { get; set; }
        public string StationNameExp { get; set; }
        public string IpAddress { get; set; }
        public UserCategoryEnum UserCategory { get; set; }
        public bool IsOperationModeHosted { get; set; }
        public string UserCategoryDisplay => GetUserCategoryDisplay(UserCategory, IsOperationModeHosted);

        /// <summary>
        /// True only when GroupIds names at least two distinct ids, so "a,b" gives true and "a,a"
        /// gives false.
        /// </summary>
        public bool IsLinkDisplay => GroupIdsHash.Count > 1;

        public string AssignedTo
        {
            get
            {
                // Group-based, create-group and edit-group categories show the group name;
                // host-based shows the station, or a fixed placeholder when none is set; every
                // other category shows an empty string.
                if (UserCategory == UserCategoryEnum.GroupBased || UserCategory == UserCategoryEnum.CreateGroup || UserCategory == UserCategoryEnum.EditGroup)
                {
                    return GroupName;
                }
                else if (UserCategory == UserCategoryEnum.HostBased)
                {
                    if (!String.IsNullOrEmpty(StationName))
                    {
                        return StationName;
                    }
                    return "[No Host Assigned]";
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string AssignedToExp
        {
            get
            {
                if (UserCategory == UserCategoryEnum.GroupBased || UserCategory == UserCategoryEnum.CreateGroup || UserCategory == UserCategoryEnum.EditGroup)
                {
                    return GroupName;
                }
                else if (UserCategory == UserCategoryEnum.HostBased)
                {
                    // Unlike AssignedTo, no placeholder is substituted here, so a host-based
                    // record without StationNameExp returns whatever that property holds, null or
                    // empty included.
                    return StationNameExp;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Defaults to "Group(s)", so AssignedTo shows that text for group categories until a real
        /// name is set.
        /// </summary>
        private string groupName_ = "Group(s)";
        public string GroupName { get => groupName_; set => groupName_ = value; }

        public bool EditPermission { get; set; }
        public bool DeletePermission { get; set; }
        public string AccountStatus { get; set; }
        public string DateTimeFormat { get; set; }
        public int StepNumber { get; set; }
        public bool IsNewRecord { get; set; }
        public NewAce NewAceObject { get; set; }

        public string Previous { get; set; }
        public string Next { get; set; }
        public string NextButtonText { get; set; }
    }

    public class UserCategoryDataCollection : ProxyCollectionBase<UserCategoryData>
    {
    }
}
