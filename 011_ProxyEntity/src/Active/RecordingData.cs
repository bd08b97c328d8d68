/*
 * Holds one recording's details as public fields: host, workstation, file, start time, status, who
 * started it and the client address.
 */
using System;

namespace Proxy.Entity.Active
{
    public class RecordingData : ProxyBase
    {
		
		public Guid Id;
		public Guid GatewayId;
		public Guid ProcessId;
		public string HostKey;
		public Guid WorkstationId;
		public string WorkstationUser;
        /// <summary>
        /// SessionKey is nullable, so a recording may have no session key; SessionBased is a
        /// separate flag.
        /// </summary>
        public Guid? SessionKey;
		public bool SessionBased;
		public string RecordingFile;
		public DateTime StartTime;
		public int RelativeStopTime;
		public int RecordingStatus;
		public string StartedBy;
		public string ClientIpAddress;
		public string ApplicationName;
		public string ExtensionTag;
		public int IdentityId;
		public string ClientIpAddressSortable;
		public string StationName;
	}
}
