/*
 * Reads proxy host records through the inherited Db context and turns each row into a UserHost
 * entity for the web layer. It also wraps the calls that read host group membership and update the
 * inheritance flag. Each lookup (by group page, station name, PIN, id or host key) runs a host
 * query, may filter the rows, and passes each row to one of two private builders.
 * CreateHostInstance fills the basic fields, while CreateHostInstanceAllProperties also fills the
 * feature flags, status images and extension tags used by paged lists. In hosted operation mode,
 * GetHostForGroup makes a second pass with one membership query per host to set each host's
 * Subscription and filter by tenant.
 */
using System;
using System.Data.Objects;
using System.Linq;
using Proxy.Entity.Web;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.PrxException;

namespace Proxy.Data
{
    public class PrxHostDataManager : ProxyDataManager
    {
        public PrxHostDataManager() { }

        /// <summary>
        /// Returns one page of hosts for sc and sets totalCount from the query's Total column.
        /// isOperationModeHosted switches on the tenant pass below. In that mode the returned
        /// collection is a new, filtered one, while totalCount still holds the unfiltered Total
        /// read from the rows.
        /// </summary>
        public UserHostCollection GetHostForGroup(UserHostSearchCriteria sc, out int totalCount,bool isOperationModeHosted)
        {
             // l and tempList start as the same collection, so when hosted mode is off, the rows
             // added to tempList are exactly what l returns.
             UserHostCollection l = new UserHostCollection();
             UserHostCollection tempList = l;
            totalCount = 0;
            // Tenant is lowercased here and each host's first group name is lowercased below, so
            // the ordinal compare ignores case: a subscription "Acme" matches a group named
            // "ACME".
            string Tenant = sc.Subscription?.ToLower();
            Guid? ws=null;
            int? identityId = null; 


            // The caller's identity is sent to the query unless DisplayAllActiveRecording is set,
            // and the Workstation and Subscription categories always send it. For example,
            // DisplayAllActiveRecording true with any other category sends null.
            if (!sc.DisplayAllActiveRecording || sc.UserCategory == UserCategoryEnum.Workstation || sc.UserCategory == UserCategoryEnum.Subscription)
            {
                identityId = sc.IdentityId;
            }
            // An empty WorkstationId is sent as null. Any other value goes through new Guid, which
            // throws FormatException on text that is not a GUID.
            using (ObjectResult<PrxHostByGroup> hostsByGroup = Db.GetHostByGroup(sc.GroupId, sc.TokenId,(int)sc.UserCategory, sc.PageNumber,sc.RowsPerPage, sc.SortExpression, sc.StationName, sc.HostPIN, sc.MachineName, 
                                                                                            sc.HostVersion, sc.IpAddress, null, null, sc.ConnectStartTime, sc.ConnectEndTime, sc.LoggedInUser, string.IsNullOrEmpty(sc.WorkstationId) ? ws : new Guid(sc.WorkstationId), identityId,sc.FilterStatus)) 
            {
                foreach (var host in hostsByGroup)
                {
                    // Every row carries the same Total, so only the first one is read. With no
                    // rows, totalCount stays 0.
                    if (totalCount == 0)
                    {
                        totalCount = host.Total;
                    }

                    tempList.Add(CreateHostInstanceAllProperties(host, sc.LocalTimeOffset, sc.DateTimeFormat, sc.EncodeStationName,sc.UserCategory, isOperationModeHosted));
                }
            }
            if (isOperationModeHosted)
            {
                // A fresh collection replaces l, so only hosts passing the tenant test are
                // returned; tempList still holds every row.
                l = new UserHostCollection();

                foreach (UserHost host in tempList)
                {
                    string hostTenant = "";
                    // One membership query runs per host, and the using block disposes the result
                    // even after the early break.
                    using (ObjectResult<HostMembershipView> hostsByGroup = Memberships(host.HostId))
                    {
                        foreach (var prx in hostsByGroup)
                        {
                            // Only the first membership row is used. Its group name is stored on
                            // the host in its original case, even when no tenant filter is set.
                            host.Subscription = prx.GroupName;
                            hostTenant = host.Subscription?.ToLower();
                            break;
                        }
                    }
                    // Matching is by whole name. With tenant "acme", a host whose first group is
                    // "acme-east" is dropped, and a host with no membership is dropped whenever a
                    // tenant filter is set.
                    if (String.IsNullOrEmpty(Tenant) || (!string.IsNullOrEmpty(hostTenant) && string.Equals(hostTenant, Tenant, StringComparison.Ordinal)))
                         l.Add(host);
                }
            }

            return l;
        }

        /// <summary>
        /// Returns hosts matching the station name. With managedOnly, a row must have IsManaged
        /// true, Transience 0 and a protocol other than "internal". Without it, every row is kept,
        /// internal ones included. Names are not encoded here.
        /// </summary>
        public ProxyHostCollection GetHostByStationName(string stationName, UserCategoryEnum userCategory, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId, bool managedOnly, bool isOperationModeHosted)
        {
            ProxyHostCollection l = new ProxyHostCollection();
            using (ObjectResult<PrxHostByGroup> hostsByGroup = Db.GetHost(tokenId, (int)userCategory, null, null, stationName, null))
            {
                foreach (var host in hostsByGroup)
                {
                    
                    if (managedOnly)
                    {
                        if (host.IsManaged == true && host.Transience == 0 && host.Protocol != "internal")
                        {
                            l.Add(CreateHostInstance(host, localTimeOffset, dateTimeFormat, false, userCategory, isOperationModeHosted));
                        }
                    }
                    else
                    {
                        l.Add(CreateHostInstance(host, localTimeOffset, dateTimeFormat, false, userCategory, isOperationModeHosted));
                    }
                }

                // Returning inside the using block still disposes the query result, which has
                // already been read in full.
                return l;
            }
        }

        /// <summary>
        /// Returns hosts matching the PIN. Unlike the station-name search, rows with protocol
        /// "internal" are dropped in both modes, and managedOnly adds only the IsManaged test, not
        /// the Transience test.
        /// </summary>
        public ProxyHostCollection SearchHostByPin(string hostPIN, UserCategoryEnum userCategory, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId, bool managedOnly, bool isOperationModeHosted)
        {
            ProxyHostCollection l = new ProxyHostCollection();
            using (ObjectResult<PrxHostByGroup> hostsByGroup = Db.GetHost(tokenId, (int)userCategory, null, null, null, hostPIN))
            {
                foreach (var host in hostsByGroup)
                {
                    if (managedOnly)
                    {
                        if (host.IsManaged == true && host.Protocol != "internal")
                        {
                            l.Add(CreateHostInstance(host, localTimeOffset, dateTimeFormat, false, userCategory, isOperationModeHosted));
                        }
                    }
                    else
                    {
                        if (host.Protocol != "internal")
                        {
                            l.Add(CreateHostInstance(host, localTimeOffset, dateTimeFormat, false, userCategory, isOperationModeHosted));
                        }                        
                    }
                }

                return l;
            }
        }

        /// <summary>
        /// Returns the first row for hostId, or null when the query yields none. encodeName decides
        /// whether DisplayName and StationName pass through ProxyUtils.EncodeString.
        /// </summary>
        public ProxyHost GetHostById(Guid hostId, UserCategoryEnum userCategory, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId,bool encodeName, bool isOperationModeHosted)
        {
            PrxHostByGroup host = Db.GetHost(tokenId, (int)userCategory, hostId, null, null, null).FirstOrDefault();

            if (host != null)
            {
                return CreateHostInstance(host, localTimeOffset, dateTimeFormat, encodeName, userCategory, isOperationModeHosted);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Works like GetHostById but is keyed by hostKey, and it always encodes the names.
        /// </summary>
        public ProxyHost GetHostByHostKey(string hostKey, UserCategoryEnum userCategory, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId,bool isOperationModeHosted)
        {
            PrxHostByGroup host = Db.GetHost(tokenId, (int)userCategory, null, hostKey, null, null).FirstOrDefault();

            if (host != null)
            {
                return CreateHostInstance(host, localTimeOffset, dateTimeFormat, true, userCategory, isOperationModeHosted);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Count enumerates the whole membership result, so a host in three groups gives 3. Any
        /// failure is rethrown as ProxyDataException with the original as inner exception.
        /// </summary>
        public int MembershipCount(Guid hostId)
        {
            try
            {
                return Db.GetHostMembership(hostId).Count();
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error reading hosts membership count", ex);
            }
        }

        /// <summary>
        /// Returns the query result itself, so the caller must dispose it and can enumerate it only
        /// once, as GetHostForGroup does in a using block.
        /// </summary>
        public ObjectResult<HostMembershipView> Memberships(Guid hostId)
        {
            try
            {
                return Db.GetHostMembership(hostId);
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error reading host memberships", ex);
            }
        }

        /// <summary>
        /// Any error from the update is rethrown as ProxyDataException with the original as inner
        /// exception.
        /// </summary>
        public void SetHostInheritanceFlag(Guid hostId, bool inheritFlag)
        {
            try
            {
                this.Db.SetHostInheritanceFlag(hostId, inheritFlag);
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error updating host Inheritence Flag", ex);
            }
        }

        /// <summary>
        /// Builds the basic host view for the single-host and search lookups. A date whose year is
        /// 1901 or earlier counts as unset and becomes an empty string. A later date is shifted by
        /// localTimeOffset and formatted with dateTimeFormat; for example, a LastConnect of
        /// 1900-01-01 gives "".
        /// </summary>
        private ProxyHost CreateHostInstance(PrxHostByGroup pHL, TimeSpan localTimeOffset, string dateTimeFormat, bool encodeStationName,UserCategoryEnum userCategory, bool isOperationModeHosted)
        {
            // The object is a UserHost returned as its ProxyHost base. HostType is always
            // Physical, and Convert.ToBoolean turns a null IsManaged or IsRunning into false.
            ProxyHost p = new UserHost()
            {
                HostCRC = pHL.HostCRC,
                DisplayName = encodeStationName == true ? ProxyUtils.EncodeString(pHL.DisplayName) : pHL.DisplayName,
                DNSName = pHL.DNSName,
                HostPIN = pHL.HostPIN,
                GpxFlags = (uint)pHL.GpxFlags,
                HostKey = pHL.HostKey,
                HostVersion = pHL.HostVersion,
                HostId = pHL.HostId,
                HostType = Proxy.Common.Enums.HostType.Physical,
                IpAddress = pHL.IpAddress,
                IsKnownGateway = pHL.IsKnownGateway,
                IsManaged = Convert.ToBoolean(pHL.IsManaged),
                Transience = pHL.Transience,
                IsRunning = Convert.ToBoolean(pHL.IsRunning),
                IsSharedSecret = pHL.IsSharedSecret,
                LastConnect = (pHL.LastConnect.Year > 1901 ? ProxyUtils.ToDateTimeString(pHL.LastConnect.Add(localTimeOffset), dateTimeFormat) : string.Empty),
                LastKnownIpAddress = pHL.LastKnownIpAddress,
                LocalIPAddresses = pHL.LocalIPAddresses,
                LastStatus = (int)pHL.LastStatus,
                LastUpdate = (pHL.LastUpdate.Year > 1901 ? ProxyUtils.ToDateTimeString(pHL.LastUpdate.Add(localTimeOffset), dateTimeFormat) : string.Empty),
                MacAddress = pHL.MacAddress,
                HostCaps = pHL.HostCaps,
                MachineName = pHL.MachineName,
                OS = pHL.OperatingSystem,
                ProtocolValue = pHL.Protocol,
                SerialNumber = pHL.SerialNumber,
                StationName = encodeStationName == true ? ProxyUtils.EncodeString(pHL.StationName) : pHL.StationName,
                HostMaxAccess = pHL.HostMaxAccess,
                SessionMaxAccess = pHL.SessionMaxAccess,
                LastStatusIsControlConnection = pHL.LastStatusIsControlConnection,
                InheritPermissions = pHL.InheritPermissions
            };
            return p;
        }

        /// <summary>
        /// Builds the full row for the paged group list. Besides the basic fields, it copies each
        /// feature flag and asks ImageHelper for a matching image per flag. It also gets the
        /// connection image and color from ConnCount and LastStatus, and it flattens the extension
        /// tags into one string.
        /// </summary>
        private UserHost CreateHostInstanceAllProperties(PrxHostByGroup hBG, TimeSpan localTimeOffset, string dateTimeFormat, bool encodeStationName, UserCategoryEnum userCategory, bool isOperationModeHosted)
        {
            // Enc and EncImage are fixed to true, and PinImage is "on" only when Transience equals
            // PersistenceType.Changing. A null StartTime and a year up to 1901 both give an empty
            // string, the same cutoff as the other dates.
            UserHost h = new UserHost()
            {
                HostCRC = hBG.HostCRC,
                DisplayName = encodeStationName == true ? ProxyUtils.EncodeString(hBG.DisplayName) : hBG.DisplayName,
                DNSName = hBG.DNSName,
                HostPIN = hBG.HostPIN,
                FT = hBG.FileTransfer,
                GpxFlags = (uint)hBG.GpxFlags,
                HostKey = hBG.HostKey,
                HostVersion = hBG.HostVersion,
                HostId = hBG.HostId,
                HostType = Proxy.Common.Enums.HostType.Physical,
                IpAddress = hBG.IpAddress,
                Enc = true,
                IsKnownGateway = hBG.IsKnownGateway,
                IsManaged = Convert.ToBoolean(hBG.IsManaged),
                Rec = hBG.IsRec,
                RevC = hBG.IsRev,
                Transience = hBG.Transience,
                IsRunning = Convert.ToBoolean(hBG.IsRunning),
                IsSharedSecret = hBG.IsSharedSecret,
                LastConnect = (hBG.LastConnect.Year <= 1901 ? string.Empty : ProxyUtils.ToDateTimeString(hBG.LastConnect.Add(localTimeOffset), dateTimeFormat)),
                LastKnownIpAddress = hBG.LastKnownIpAddress,
                LocalIPAddresses = hBG.LocalIPAddresses,
                LastStatus = (int)hBG.LastStatus,
                LastUpdate = (hBG.LastUpdate.Year <= 1901 ? string.Empty : ProxyUtils.ToDateTimeString(hBG.LastUpdate.Add(localTimeOffset), dateTimeFormat)),
                MacAddress = hBG.MacAddress,
                HostCaps = hBG.HostCaps,
                LoggedInUser = hBG.LoggedInUser,
                MachineName = hBG.MachineName,
                OS = hBG.OperatingSystem,
                ProtocolValue = hBG.Protocol,
                RC = hBG.RemoteControl,
                RD = hBG.RemoteAdmin,
                RP = hBG.RemotePrinting,
                CB = hBG.Clipboard,
                CH = hBG.Chat,
                SP = hBG.Speaker,
                RM = hBG.RemoteManagement,
                TM = hBG.RemoteTerminal,
                SD = hBG.SoftwareDeployment,
                CBImage = ImageHelper.CBImage(hBG.Clipboard),
                CHImage = ImageHelper.CHImage(hBG.Chat),
                FTImage = ImageHelper.FTImage(hBG.FileTransfer),
                RCImage = ImageHelper.RCImage(hBG.RemoteControl),
                RDImage = ImageHelper.RDImage(hBG.RemoteAdmin),
                RPImage = ImageHelper.RPImage(hBG.RemotePrinting),
                SPImage = ImageHelper.SPImage(hBG.Speaker),
                TMImage = ImageHelper.TMImage(hBG.RemoteTerminal),
                RMImage = ImageHelper.RMImage(hBG.RemoteManagement),
                SDImage = ImageHelper.SDImage(hBG.SoftwareDeployment),
                ConnImage = ImageHelper.ConnStatusImage(hBG.ConnCount, (LastHostStatus)hBG.LastStatus),
                ConnColor = ImageHelper.ConnStatusColor(hBG.ConnCount, (LastHostStatus)hBG.LastStatus),
                EncImage = ImageHelper.EncImage(true),
                PinImage = (hBG.Transience == (int)PersistenceType.Changing ? "on" : string.Empty),
                RevCImage = ImageHelper.RevCImage(hBG.IsRev),
                RecImage = ImageHelper.RecImage(hBG.IsRec),
                ConnCount = hBG.ConnCount,
                SerialNumber = hBG.SerialNumber,
                StationName = encodeStationName == true ? ProxyUtils.EncodeString(hBG.StationName) : hBG.StationName,
                HostMaxAccess = hBG.HostMaxAccess,
                SessionMaxAccess = hBG.SessionMaxAccess,
                TotalCount = hBG.Total,
                StartTime = (hBG.StartTime == null ? string.Empty : (hBG.StartTime.Value.Year <= 1901 ? string.Empty : ProxyUtils.ToDateTimeString(hBG.StartTime.Value.Add(localTimeOffset), dateTimeFormat))),
                LastStatusIsControlConnection = hBG.LastStatusIsControlConnection,
                InheritPermissions = hBG.InheritPermissions
            };


            string extensionTag = "";

            // Without tags, ExtensionTags is set to an empty string rather than null.
            if (hBG.ExtensionTags != null)
            {
                // Fields are read in pairs: the even index holds the name and the next index holds
                // the value. So i advances by two per loop, and the loop stops at the first
                // missing even index.
                Record recExtensionTag = new Record(hBG.ExtensionTags);

                uint i = 0;
                while (recExtensionTag.IsFieldPresent(i))
                {
                    // A separator goes before every pair but the first, giving for example
                    // "dept=sales, site=north".
                    if (i > 0)
                        extensionTag = extensionTag + ", ";

                    string fieldName;
                    recExtensionTag.GetField(i++, out fieldName);
                    string fieldValue;
                    recExtensionTag.GetField(i++, out fieldValue);

                    // When encoding, both name and value are encoded, the name is wrapped in bold
                    // tags, and the value is cut to 200 characters with "..." appended. A
                    // 250-character value shows its first 200 characters plus "...". Unencoded
                    // output keeps the full value.
                    if (encodeStationName == true)
                        extensionTag = extensionTag + "<b>" + ProxyUtils.EncodeString(fieldName) + "=</b>" + ProxyUtils.EncodeString(fieldValue.Substring(0,Math.Min(fieldValue.Length, 200))) + (fieldValue.Length > 200 ? "..." : string.Empty);
                    else
                        extensionTag = extensionTag + fieldName + "=" + fieldValue;
                    
                }
            }
            h.ExtensionTags = extensionTag;

            return h;
        }

    }
}
