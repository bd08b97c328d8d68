/*
 * Holds one concurrent user's record: gateway, address, user, category, license count and start
 * time. WorkstationId is nullable, so a record can exist without a workstation.
 */
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Active
{
    public class ConcurrentUserData : ProxyBase
    {
		public Guid ConcurrentId;
		public Guid GatewayId;
		public string IpAddress;
		public string AuthenticatedUser;
		public string Authority;
		public string Subscription;
		public UserCategoryEnum UserCategory;
		public int LicenseCount;
		public DateTime StartTime;
		public Guid? WorkstationId;
		public int TokenId;
		public int GatewayDataServices;
		public int MasterConnectionServices;
		public bool HasInputControl;
	}
}
