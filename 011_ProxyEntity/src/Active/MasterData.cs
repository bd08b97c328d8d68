/*
 * Holds one master's details as public fields: identifiers, process and application, keys, user
 * and authentication names, address, protocol, optional port, encryption, input-control flag and
 * start time.
 */
using Proxy.Entity.DeviceManagement;
using Proxy.Entity.Version1;
using System;

namespace Proxy.Entity.Active
{
    public class MasterData : ProxyBase
	{
		public Guid Id;
		public Guid GatewayId;
		public Guid ProcessId;
		public string ApplicationName;
		/// <summary>
		/// MasterId is a long kept beside the Guid Id, so one record carries two separate
		/// identifiers of different types.
		/// </summary>
		public long MasterId;
		public string HostKey;
		public string MasterKey;
		public string EncryptionDescription;
		public string MasterUser;
		public string IpAddress;
		public string MachineName;
		public string AuthenticatedUser;
		public string Protocol;
		public Nullable<int> Port;
		public bool IsEncrypted;
		public bool HasInputControl;
		public int EnumService;
		public DateTime StartTime;
		public int UserCategory;
		public string SessionKey;
		public string AuthPackageName;
		public int IdentityId;
		public string IpAddressSortable;
		public int Category;
		public string StationName;
		public string Authority;
		public string Subscription;
	}
}
