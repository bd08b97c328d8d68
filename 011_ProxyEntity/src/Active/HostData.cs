/*
 * Holds one host's details as public fields: key, address, protocol, optional port, encryption
 * flag, input-control id, service value, start time and station name.
 */
using Proxy.Entity.Version1;
using System;

namespace Proxy.Entity.Active
{
    public class HostData : ProxyBase
    {
		public Guid Id;
		public Guid GatewayId;
		public string HostKey;
		public string EncryptionDescription;
		public string IpAddress;
		public string Protocol;
		public Nullable<int> Port;
		public bool IsEncrypted;
		public Guid InputControlId;
		public int EnumService;
		public DateTime StartTime;
		public string IpAddressSortable;
		public string StationName;

	}
}
