/*
 * Reads recorded-session rows through the inherited Db context and maps each one to a UserSession.
 * It can return a filtered page, a single session by id, or the ids of all sessions for a
 * workstation. All mapping goes through PopulateSession, which converts duration and size to
 * display units and shifts the start time by the caller's local offset.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using Proxy.Entity.Web;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Common.Extension;

namespace Proxy.Data
{
    public class PrxSessionDataManager : ProxyDataManager
    {
        public PrxSessionDataManager() { }

        /// <summary>
        /// Returns one page of sessions. totalCount comes from the first row's TotalCount, since
        /// every row carries the same value, and it stays 0 when the page is empty.
        /// </summary>
        public UserSessionCollection GetSessionForCriteria(UserSessionSearchCriteria sc, int tokenId, out int totalCount)
        {
            UserSessionCollection l = new UserSessionCollection();
            totalCount = 0;

            using (ObjectResult<UserSessionView> sessionsForCriteria = Db.GetUserSession(tokenId, (int)sc.UserCategory, sc.PageNumber, 
                                                                                                sc.RowsPerPage, sc.SortExpression, sc.StationName, 
                                                                                                sc.MachineName, sc.StartTime, sc.EndTime, 
                                                                                                sc.StartRecSpan, sc.EndRecSpan, sc.StartedBy, 
                                                                                                sc.StartedByAuthority, sc.WorkstationUser, null, sc.WorkstationId, sc.Subscription)) 
            {
                foreach (var session in sessionsForCriteria)
                {
                    if (totalCount == 0)
                    {
                        totalCount = session.TotalCount;
                    }
                    l.Add(PopulateSession(session, sc.LocalTimeOffset, sc.DateTimeFormat));
                }
            }

            return l;
        }

        /// <summary>
        /// Returns the first row for sessionId mapped to a UserSession, or null when none is found.
        /// </summary>
        public UserSession GetSessionById(Guid sessionId, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            UserSessionView session = Db.GetUserSessionById(sessionId).FirstOrDefault();

            if (session != null)
            {
                return PopulateSession(session, localTimeOffset, dateTimeFormat);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Nullable Guid ToString gives an empty string when workstationId is null and the GUID's
        /// hyphenated text otherwise. That string is what the query receives.
        /// </summary>
        public List<Guid> GetAllSessionId(Guid? workstationId)
        {
            List<Guid> sessionIdList = new List<Guid>();
            using (ObjectResult<AllSessionIdView> sessionsId = Db.GetAllSessionId(workstationId.ToString()))
            {
                foreach (var session in sessionsId)
                {
                    sessionIdList.Add(session.SessionId);
                }
            }
            return sessionIdList;
        }

        #region " Private Methods "
        /// <summary>
        /// Duration is divided by 1000 and parsed to a double through its string form.
        /// SizeBytesDisplay casts to uint and integer-divides by 1024, so 5000 bytes shows as "4
        /// KB". StartTime is shifted by the offset but not formatted; dateTimeFormat travels on the
        /// object instead. Only GroupStationName is encoded, and a null Transience becomes 0.
        /// </summary>
        private UserSession PopulateSession(UserSessionView sv, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            return new UserSession
            {
                Duration = Double.Parse((sv.Duration / 1000).ToString()),
                ExtensionTag = sv.ExtensionTag,
                HostIpAddress = sv.IpAddress,
                HostKey = sv.HostKey,
                RecordingFile = sv.RecordingFile,
                SessionId = sv.SessionId,
                SizeBytes = sv.SizeBytes,
                SizeBytesDisplay = ((uint)(sv.SizeBytes) / 1024).ToString() + " KB",
                StartedBy = sv.StartedBy,
                StartedByAuthority = sv.StartedByAuthority,
                StartTime = sv.StartTime.Add(localTimeOffset),
                GroupStationName = ProxyUtils.EncodeString(sv.GroupStationName),
                Transience = sv.Transience ?? 0,
                WorkstationId = sv.WorkstationId,
                WorkstationUser = sv.WorkstationUser,
                StationName = sv.StationName,
                MachineName = sv.MachineName,
                FileTypeVersion = sv.FileTypeVersion,
                MaxExtentsHeight = sv.MaxExtentsHeight,
                MaxExtentsWidth = sv.MaxExtentsWidth,
                IpAddress = sv.IpAddress,
                SessionMaxAccess = sv.SessionMaxAccess,
                DateTimeFormat = dateTimeFormat,
                GatewayId = sv.GatewayId,
                Subscription = sv.Tenant,
                DisplayMode=sv.DisplayMode,
            };
        }
        #endregion
    }
}
