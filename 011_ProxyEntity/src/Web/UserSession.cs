/*
 * Describes one recorded session for the web recordings list, with many display properties
 * computed from its raw fields. RecordingGroup picks a grouping key according to
 * RecordingGrouping. The user, access-user and station keys pass through ProxyUtils.EncodeString,
 * while the machine key does not. DisplayName, DurationDisplay, ConnLabel, ConnIconImage and
 * DisplayModeDisplay turn stored numbers and ids into text. StartTimeDisplay and DisplayName rely
 * on DateTimeFormat being set.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Common.Resources;

namespace Proxy.Entity.Web
{
    public class UserSession : ProxyWebBase
    {
        public string HostKey { get; set; }
        public Guid WorkstationId { get; set; }
        public string StationName { get; set; }
        public string GroupStationName { get; set; }
        public int Transience { get; set; }

        public RecordingGroupBy RecordingGrouping { get; set; }
        /// <summary>
        /// User grouping uses the encoded workstation user or a placeholder, Machine uses the raw
        /// MachineName, AccessUser uses the encoded StartedBy, and any other value falls back to
        /// the station grouping.
        /// </summary>
        public string RecordingGroup
        {
            get
            {
                if (RecordingGrouping == RecordingGroupBy.User)
                {
                    return WorkstationUserGroup;
                }
                else if (RecordingGrouping == RecordingGroupBy.Machine)
                {
                    return MachineName;
                }
                else if (RecordingGrouping == RecordingGroupBy.AccessUser)
                {
                    return StartedByGroup;
                }
                return StationNameGroup;
            }
        }

        public string StationNameGroup
        {
            get
            {
                // Transience 0 groups by StationName; any other value, negative included, groups
                // by GroupStationName instead.
                if (Transience == 0)
                {
                    return ProxyUtils.EncodeString(StationName);
                }
                return ProxyUtils.EncodeString(GroupStationName);
            }
        }
        public string HostIpAddress { get; set; }

        public string WorkstationUser { get; set; }
        public string WorkstationUserGroup
        {
            get
            {
                if (!String.IsNullOrEmpty(WorkstationUser))
                {
                    return ProxyUtils.EncodeString(WorkstationUser);
                }
                // Sessions with no workstation user all share this literal group key, which is
                // returned without encoding.
                return "Not-Logged-In";
            }
        }

        public string StartedBy { get; set; }
        public string StartedByAuthority { get; set; }

        public string StartedByGroup
        {
            get
            {
                return ProxyUtils.EncodeString(StartedBy);
            }
        }
        public String Subscription { get; set; }

        public Guid SessionId { get; set; }
        public Guid? GatewayId { get; set; }
        public string RecordingFile { get; set; }
        public Int64 SizeBytes { get; set; }
        public String SizeBytesDisplay { get; set; }
        public DateTime StartTime { get; set; }
        public String DateTimeFormat { get; set; }
        public string StartTimeDisplay => ProxyUtils.ToDateTimeString(StartTime, DateTimeFormat); 
        public String DisplayName
        {
            get
            {
                // Uses SessionKey, the braced form of SessionId, when StationName is empty; for
                // station "pc1" the result reads "pc1 @ " followed by the formatted start time.
                if (StationName.Length > 0)
                {
                    return StationName + " @ " + StartTimeDisplay;
                }
                return SessionKey + " @ " + StartTimeDisplay;
            }
        }
        public double Duration { get; set; }

        public string DurationDisplay => PrxDurationToString();

        private string PrxDurationToString()
        {
            string zDuration;
            // Rounds to the nearest whole second by adding 0.5 before truncating, so 59.4 becomes
            // 59 and 59.5 becomes 60. Any duration under 1.5 seconds, zero included, reports "1
            // sec".
            int seconds = (int)(Duration + 0.5);
            if (seconds <= 1)
            {
                zDuration = "1 sec";
            }
            else if (seconds < 60)
            {
                zDuration = String.Format("{0} sec", seconds);
            }
            else if (seconds < 3600)
            {
                // Example: 125 seconds gives 2 minutes with a remainder of 5, shown as "2 min 5
                // sec"; 120 gives "2 min".
                int minutes = seconds / 60;
                int secPart = seconds - (seconds / 60 * 60);
                if (secPart > 0)
                {
                    zDuration = String.Format("{0} min {1} sec", minutes, secPart);
                }
                else
                {
                    zDuration = String.Format("{0} min", minutes);
                }
            }
            else
            {
                // Splits the total into hours, leftover minutes and seconds and omits zero parts:
                // 3725 gives "1 hr 2 min 5 sec", 3605 gives "1 hr 5 sec" and 7200 gives "2 hr".
                int hours = seconds / 3600;
                int minPart = (seconds - (hours * 3600)) / 60;
                int secPart = seconds - (hours * 3600 + (minPart * 60));
                if (secPart > 0)
                {
                    if (minPart > 0)
                    {
                        zDuration = String.Format("{0} hr {1} min {2} sec", hours, minPart, secPart);
                    }
                    else
                    {
                        zDuration = String.Format("{0} hr {1} sec", hours, secPart);
                    }
                }
                else if (minPart > 0)
                {
                    zDuration = String.Format("{0} hr {1} min", hours, minPart);
                }
                else
                {
                    zDuration = String.Format("{0} hr", hours);
                }
            }
            return zDuration;
        }

        public string ExtensionTag { get; set; }
        public Int64 FileTypeVersion { get; set; }
        public string MachineName { get; set; }
        public string IpAddress { get; set; }
        public int MaxExtentsHeight { get; set; }
        public int MaxExtentsWidth { get; set; }
        /// <summary>
        /// Uses the braced "B" GUID format; DisplayName falls back to this key.
        /// </summary>
        public string SessionKey => SessionId.ToString("B");
        public String ConnLabel
        {
            get
            {
                // Matches Transience against the TransienceTypes values. An unmatched negative
                // value gets a generic recordings label, and an unmatched zero or positive value
                // gets the plain "Host".
                switch (Transience)
                {
                    case (int)TransienceTypes.VdiRecording:
                        return "Host for Transient VDI Recordings";
                    case (int)TransienceTypes.HodRecording:
                        return "Host on Demand Recordings";
                    case (int)TransienceTypes.TsRecording:
                        return "Host for Terminal Service Recordings";

                    case (int)TransienceTypes.NotTransient:
                        return "Installed Host";
                    case (int)TransienceTypes.RdsHost:
                        return "Host for RDS";
                    case (int)TransienceTypes.HodHost:
                        return "Session Host on Demand";
                    case (int)TransienceTypes.VdiHost:
                        return "Host for Transient VDI";
                    case (int)TransienceTypes.PhodHost:
                        return "Pinned Host on Demand";
                    default:
                        return Transience < 0 ? "Transient Host Recordings" : "Host";
                }
            }
        }
        public String ConnIconImage
        {
            get
            {
                // The checks run in order and the first matching family wins; transience values
                // outside these three families get the default icon class.
                if (Transience == (int)TransienceTypes.HodHost || Transience == (int)TransienceTypes.PhodHost || Transience == (int)TransienceTypes.HodRecording)
                {
                    return "connection-icon-hod";
                }
                if (Transience == (int)TransienceTypes.VdiHost || Transience == (int)TransienceTypes.VdiRecording)
                {
                    return "connection-icon-vdi";
                }
                if (Transience == (int)TransienceTypes.TsRecording || Transience == (int)TransienceTypes.RdsHost)
                {
                    return "connection-icon-ts";
                }
                return "connection-icon";
            }
        }
        public bool DeleteSessionPermission { get; set; }
        public bool PlayRecordingPermission { get; set; }
        public bool DisplayClickOnceLink { get; set; }
        public bool DisplayWebRPLink { get; set; }
        public bool DisplayMasterLink { get; set; }
        public bool IsModEnabled { get; set; }
        public int SessionMaxAccess { get; set; }
        public int DisplayMode { get; set; }

        public string DisplayModeDisplay => PrxDisplayModeToString(DisplayMode);
        /// <summary>
        /// DisplayMode is read as bits 1, 2 and 4, whose names are joined with ", " in that order.
        /// So 6 gives "Graphics/JPEG, Video/H.264", and 0 or only other bits give "Unknown".
        /// </summary>
        private string PrxDisplayModeToString(int displayMode)
        {
            string text = "";
            if ((displayMode & 1) != 0)
            {
                text = "Text";
            }
            if ((displayMode & 2) != 0)
            {
                if (text.Length > 0)
                {
                    text += ", ";
                }
                text += "Graphics/JPEG";
            }
            if ((displayMode & 4) != 0)
            {
                if (text.Length > 0)
                {
                    text += ", ";
                }
                text += "Video/H.264";
            }
            if (text.Length == 0)
            {
                return "Unknown";
            }
            return text;
        }
    }

    public class UserSessionCollection : ProxyCollectionBase<UserSession>
    {
    }
}
