using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Data.Tests;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Xunit;

namespace Proxy.Security.Tests
{
    public class ProxySecurityHelperTests
    {
        private readonly FakeDb db = new FakeDb();
        private readonly ProxySecurityHelper helper;
        private readonly Guid context = Guid.NewGuid();

        public ProxySecurityHelperTests()
        {
            // The rights a gateway defines, as GatewayManager.GatewayRightsList holds them.
            var rights = new Dictionary<string, Dictionary<int, string>>();
            foreach (string type in new[] { "sectypeGatewayDataServices", "sectypeGatewaySettings", "sectypeGatewayOperations", "sectypeGroupGroupAccess", "sectypeGroupHostAccess", "sectypeGroupSessionAccess" })
            {
                rights[type] = new Dictionary<int, string> { { 1, "Read" }, { 2, "Change" } };
                rights[type + "General"] = new Dictionary<int, string> { { 3, "Full control" } };
            }
            helper = new ProxySecurityHelper(new ProxySecurityParser(rights));
            ((ProxyDataManager)typeof(ProxySecurityHelper).GetField("m_DataMgr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper)).Db = db;
            db.OnCall = (name, p) => { if (name == "SaveAccount") p.Single(x => x.Name == "IdentityId").Value = 42; };
        }

        private string[] Calls => db.Calls.Select(c => c.Key).ToArray();

        private static T Rights<T>(int identityId, int mask, DataState state, string accountId = "S-9", bool inherited = false, PropagationType propagation = PropagationType.WithoutPermission) where T : SecurityRights, new()
        {
            return new T { IdentityId = identityId, AccountId = accountId, AccountName = "eve", ComputedAccessMask = mask, CurrentState = state, IsInherited = inherited, PropagationType = propagation };
        }

        [Fact]
        public void GatewayRights_AreReadWithTheirDisplayText()
        {
            db.Returns<GatewayPermissionView>("GetGatewayPermission", new { DataMaxAccess = 3, SettingMaxAccess = 1, OperationMaxAccess = 2 });
            db.Returns<GatewaySecurityAcesView>("GetGatewaySecurity", new { IdentityId = 7, AccountName = "bob", AccountId = "S-1", DataServicesAccessMask = 3, SettingsAccessMask = 1, OperationsAccessMask = 0, TotalCount = 12 });

            GatewayAccessPermission permission = helper.GetGatewayPermission("bob", "S-1", 1, 5, 7);
            Assert.Equal(new[] { 3, 1, 2 }, new[] { permission.DataMaxAccess, permission.SettingMaxAccess, permission.OperationMaxAccess });
            Assert.Equal(ProxyAccountType.Interactive, permission.AccountType);

            ProxyGatewaySecurity row = helper.GetGatewaySecurity(0, 10, null, null, null, true, "en-US", out int total).Single();
            Assert.Equal(12, total);
            Assert.Equal(new[] { "Full control", "Read", "" }, new[] { row.DataRightsDisplay, row.SettingRightsDisplay, row.OperationRightsDisplay });
            Assert.Equal(3, row.DataRights.ComputedAccessMask);
        }

        [Fact]
        public void GatewayRights_WithEditPermission_KeepOnlyAccountsHoldingTheBitsEverywhere()
        {
            db.Returns<GatewaySecurityAcesView>("GetGatewaySecurity",
                new { IdentityId = 1, DataServicesAccessMask = 3, SettingsAccessMask = 3, OperationsAccessMask = 2 },
                new { IdentityId = 2, DataServicesAccessMask = 3, SettingsAccessMask = 1, OperationsAccessMask = 3 },
                new { IdentityId = 3, DataServicesAccessMask = 3, SettingsAccessMask = 3, OperationsAccessMask = 3 });

            Assert.Equal(new[] { 1 }, helper.GetGatewaySecurityWithEditPermOnly(2, "en-US", 3).Select(r => r.IdentityId));
            Assert.Equal(99999, db.Args("GetGatewaySecurity")["RowsPerPage"]);
        }

        [Fact]
        public void GatewayRights_AreSavedForANewAccountOnceAndRemovedWhenCleared()
        {
            var security = new ProxyGatewaySecurity
            {
                DataRights = Rights<GatewayDataRights>(-1, 3, DataState.Add),
                SettingsRights = Rights<GatewaySettingsRights>(-1, 1, DataState.Edit),
                OperationRights = Rights<GatewayOperationRights>(7, 0, DataState.Edit),
            };
            helper.SetGatewaySecurity(security, true, true, true);

            Assert.Equal(new[] { "SaveAccount", "SetDataSecurity", "SetSettingSecurity", "RemoveSecurity" }, Calls);
            Assert.Equal(42, db.Args("SetSettingSecurity")["IdentityId"]);
            Assert.Equal(3, db.Args("SetDataSecurity")["AccessMask"]);
            Assert.Equal((byte)3, db.Args("RemoveSecurity")["RightTypeId"]);

            helper.RemoveGatewaySecurity(7, true, false, true);
            Assert.Equal(new object[] { (byte)3, (byte)1, (byte)3 }, db.Calls.Where(c => c.Key == "RemoveSecurity").Select(c => c.Value.Single(p => p.Name == "RightTypeId").Value));
        }

        [Fact]
        public void GroupRights_AreReadSplitForTheGroupAndForAUser()
        {
            Guid parent = Guid.NewGuid();
            db.Returns<GroupSecurityView>("GetGroupSecurity",
                new { IdentityId = 7, AccountName = "bob", GroupId = context, GroupName = "Sales", GroupAccessMask = 3, HostAccessMask = 1, SessionAccessMask = 0, Propagation = (byte)1, InheritPermissions = false, TotalCount = 2 },
                new { IdentityId = 8, AccountName = "ann", GroupId = context, Inherited = true, ParentId = parent, GroupAccessMask = 1, InheritPermissions = true });
            db.Returns<GroupPermissionView>("GetGroupPermission", new { GroupMaxAccess = 3, HostMaxAccess = 2, SessionMaxAccess = 1 });

            GroupSecurity group = helper.GetGroupSecurity(0, 10, null, context, "en-US", out int total);
            Assert.Equal(2, total);
            Assert.True(group.InheritPermissions);
            Assert.Equal(new[] { 3, 1 }, group.GroupRights.Select(r => r.AccessMask));
            Assert.Equal(PropagationType.WithPermission, group.GroupRights[0].PropagationType);
            Assert.Equal(parent, group.HostRights[1].ParentId);

            ProxyGroupSecurity row = helper.GetGroupSecurityForUser(0, 10, null, 7, null, "en-US", out total).First();
            Assert.Equal(new[] { "Sales", "Full control", "Read", "" }, new[] { row.GroupName, row.GroupRightsDisplay, row.HostRightsDisplay, row.SessionRightsDisplay });
            Assert.Equal(7, db.Args("GetGroupSecurity")["IdentityId"]);

            ProxyGroupSecurity mine = helper.GetGroupPermissionForUser(context, "bob", "S-1", 1, 5, 7, "DOMAIN");
            Assert.Equal(new[] { 3, 2, 1 }, new[] { mine.GroupRights.AccessMask, mine.HostRights.AccessMask, mine.SessionRights.AccessMask });
        }

        [Fact]
        public void GroupRights_RowsOfOneAccountAreSavedOnceWithMergedMasks_AndOnlyDirectRowsRemoved()
        {
            var security = new GroupSecurity(context)
            {
                GroupRights = new GroupRightsCollection
                {
                    Rights<GroupRights>(-1, 1, DataState.Add),
                    Rights<GroupRights>(-1, 2, DataState.Edit, propagation: PropagationType.WithPermission),
                    Rights<GroupRights>(8, 1, DataState.Delete),
                    Rights<GroupRights>(9, 1, DataState.Delete, "S-8", inherited: true),
                },
                HostRights = new HostRightsCollection { Rights<HostRights>(7, 2, DataState.Add, "S-7") },
                SessionRights = new SessionRightsCollection(),
            };
            helper.SetGroupSecurity(security, context, true, true, true, true);

            Assert.Equal(new[] { "SaveAccount", "RemoveSecurity", "SetGroupGroupSecurity", "SetGroupHostSecurity" }, Calls);
            Dictionary<string, object> saved = db.Args("SetGroupGroupSecurity");
            Assert.Equal(new object[] { 42, 3, context, (byte)1, true }, new[] { saved["IdentityId"], saved["AccessMask"], saved["GroupId"], saved["Propagation"], saved["InheritPermissions"] });
            Assert.Equal(new object[] { 8, (byte)4, context }, new[] { db.Args("RemoveSecurity")["IdentityId"], db.Args("RemoveSecurity")["RightTypeId"], db.Args("RemoveSecurity")["ContextId"] });
            Assert.Equal(7, db.Args("SetGroupHostSecurity")["IdentityId"]);
        }

        [Fact]
        public void HostRights_AreReadForTheHostAndAUser_AndSaved()
        {
            db.Returns<HostSecurityView>("GetHostSecurity", new { IdentityId = 7, AccountName = "bob", ObjectId = context, ObjectName = "FRONTDESK", HostAccessMask = 1, SessionAccessMask = 3, InheritPermissions = true, TotalCount = 1 });
            db.Returns<HostPermissionView>("GetHostPermission", new { HostMaxAccess = 2, SessionMaxAccess = 1 });

            HostSecurity host = helper.GetHostSecurity(0, 10, null, context, "en-US", out int total);
            Assert.True(host.InheritPermissions);
            Assert.Equal(new[] { 1, 3 }, new[] { host.HostRights.Single().AccessMask, host.SessionRights.Single().AccessMask });
            ProxyHostSecurity row = helper.GetHostSecurityForUser(0, 10, null, 7, false, "en-US", out total).Single();
            Assert.Equal(new[] { "w=" + context.ToString("B"), "FRONTDESK", "Read", "Full control" }, new[] { row.HostKey, row.StationName, row.HostRightsDisplay, row.SessionRightsDisplay });
            ProxyHostSecurity mine = helper.GetHostPermissionForUser(context, "bob", "S-1", 1, 5, 7, "DOMAIN");
            Assert.Equal(new[] { 2, 1 }, new[] { mine.HostRights.AccessMask, mine.SessionRights.AccessMask });

            var security = new HostSecurity(context)
            {
                HostRights = new WksHostRightsCollection { Rights<WksHostRights>(-1, 1, DataState.Add) },
                SessionRights = new WksSessionRightsCollection { Rights<WksSessionRights>(-1, 3, DataState.Add), Rights<WksSessionRights>(6, 0, DataState.Edit) },
            };
            db.Calls.Clear();
            helper.SetHostSecurity(security, context, false, true, true);
            Assert.Equal(new[] { "SaveAccount", "SetHostHostSecurity", "RemoveSecurity", "SetHostSessionSecurity" }, Calls);
            Assert.Equal(new object[] { 42, 3, context, false }, new[] { db.Args("SetHostSessionSecurity")["IdentityId"], db.Args("SetHostSessionSecurity")["AccessMask"], db.Args("SetHostSessionSecurity")["HostId"], db.Args("SetHostSessionSecurity")["InheritPermissions"] });
        }

        [Fact]
        public void AFailedRead_IsASecurityException()
        {
            db.OnCall = delegate { throw new InvalidOperationException("database down"); };
            var e = Assert.Throws<ProxySecurityException>(() => helper.GetGatewaySecurity(0, 10, null, null, null, true, "en-US", out int total));
            Assert.Equal("database down", e.InnerException.Message);
        }
    }
}
