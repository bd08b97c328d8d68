using System;
using System.Data;
using System.Data.Objects;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.PrxException;
using Xunit;

namespace Proxy.Data.Tests
{
    public class ProxyDataManagerTests
    {
        private readonly FakeDb db = new FakeDb();

        [Fact]
        public void LoginGateways_AreMappedRowByRow()
        {
            Guid gw = Guid.NewGuid();
            db.Returns<LoginGatewayView>("GetLoginGateway", new { GatewayId = gw, ServerName = "gw1", ProtocolName = "TCP", ProtcolOrder = 2, Port = 2303, IsEnabled = true });

            var login = new ProxyDataManager { Db = db }.GetLoginGateway().Single();

            Assert.Equal(gw, login.GatewayId);
            Assert.Equal("gw1", login.ServerName);
            Assert.Equal("TCP", login.ProtocolName);
            Assert.Equal(2, login.ProtocolOrder);
            Assert.Equal(2303, login.Port);
            Assert.True(login.IsEnabled);
        }

        [Fact]
        public void TokenId_ComesBackThroughTheOutputParameter_AndANullOutputThrows()
        {
            var manager = new ProxyDataManager { Db = db };
            db.OnCall = (name, p) => p.Single(x => x.Name == "TokenId").Value = 42;

            Assert.Equal(42, manager.GetTokenId("S-1-5-21-1;S-1-5-32-544"));
            Assert.Equal("S-1-5-21-1;S-1-5-32-544", db.Args("TranslateTokenSid")["AccountIdList"]);

            db.OnCall = delegate { };
            Assert.Throws<NullReferenceException>(() => manager.GetTokenId("S-1-5-21-1"));
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void GatewayStatistics_DropTheRecordingRowWithoutRecordingSupport(bool recording, int rows)
        {
            db.Returns<GatewayStatsView>("GetGatewayStats",
                new { SettingDesc = "Number of hosts", SettingValue = "7", SortOrder = 1 },
                new { SettingDesc = "Number of active recordings", SettingValue = "3", SortOrder = 2 });

            var stats = new ProxyDataManager { Db = db }.GetGatewayStatistics(recording);

            Assert.Equal(rows, stats.Count);
            Assert.Equal("7", stats[0].SettingValue);
            Assert.Equal(1, stats[0].SettingSortOrder);
        }

        [Fact]
        public void Permissions_NarrowTheCategoryToAByte_AndAMissingRowGivesNoRights()
        {
            var manager = new ProxyDataManager { Db = db };
            Guid group = Guid.NewGuid(), host = Guid.NewGuid();
            db.Returns<GatewayPermissionView>("GetGatewayPermission", new { DataMaxAccess = 1, SettingMaxAccess = 2, OperationMaxAccess = 4 });
            db.Returns<GroupPermissionView>("GetGroupPermission", new { GroupMaxAccess = 8, HostMaxAccess = 16, SessionMaxAccess = 32 });
            db.Returns<HostPermissionView>("GetHostPermission");

            manager.GetGatewayPermission(5, 257, out int data, out int setting, out int operation);
            manager.GetGroupPermission(group, 5, 1, out int groupAccess, out int hostAccess, out int sessionAccess);
            manager.GetHostPermission(host, 1, 5, out int hostMax, out int sessionMax);

            Assert.Equal(new[] { 1, 2, 4, 8, 16, 32, 0, 0 }, new[] { data, setting, operation, groupAccess, hostAccess, sessionAccess, hostMax, sessionMax });
            Assert.Equal(1, db.Args("GetGatewayPermission")["UserCategory"]);
            Assert.Equal(group, db.Args("GetGroupPermission")["GroupId"]);
            Assert.Equal(host, db.Args("GetHostPermission")["HostId"]);
            Assert.Equal(5, db.Args("GetHostPermission")["TokenId"]);
        }

        [Fact]
        public void GroupSecurity_IsOnePageWithTheTotalOfTheFirstRow()
        {
            Guid group = Guid.NewGuid(), parent = Guid.NewGuid();
            db.Returns<GroupSecurityView>("GetGroupSecurity",
                new { IdentityId = 3, AccountName = "ops", AccountType = (byte)1, GroupId = group, GroupName = "Sales", Inherited = true, ParentId = (Guid?)parent, Propagation = (byte)1, GroupAccessMask = 5, TotalCount = 12 },
                new { IdentityId = 4, AccountName = "ann", AccountType = (byte)0, GroupId = group, TotalCount = 12 });

            var aces = new ProxyDataManager { Db = db }.GetGroupSecurity(2, 10, "AccountName", group, null, null, out int total);

            Assert.Equal(12, total);
            Assert.Equal(2, aces.Count);
            Assert.Equal(ProxyAccountType.Group, aces[0].AccountType);
            Assert.Equal(PropagationType.WithPermission, aces[0].PropagatinType);
            Assert.Equal(parent, aces[0].ParentId);
            Assert.True(aces[0].IsInherited);
            Assert.Equal(5, aces[0].GroupAccessMask);
            Assert.Null(aces[1].ParentId);
            Assert.Equal(2, db.Args("GetGroupSecurity")["PageNumber"]);
            Assert.Null(db.Args("GetGroupSecurity")["IsInherited"]);
        }

        [Fact]
        public void HostAndGatewaySecurity_MapTheirRows_AndAnEmptyPageHasNoTotal()
        {
            Guid host = Guid.NewGuid();
            db.Returns<HostSecurityView>("GetHostSecurity", new { IdentityId = 3, ObjectId = host, ObjectName = "PC1", HostAccessMask = 6, SessionAccessMask = 1, TotalCount = 1 });
            db.Returns<GatewaySecurityAcesView>("GetGatewaySecurity");
            var manager = new ProxyDataManager { Db = db };

            var hostAce = manager.GetHostSecurity(1, 10, null, host, null, false, out int hostTotal).Single();
            var gatewayAces = manager.GetGatewaySecurity(1, 10, null, null, "S-1-5-21-1", out int gatewayTotal);

            Assert.Equal(host, hostAce.HostId);
            Assert.Equal("PC1", hostAce.HostName);
            Assert.Equal(6, hostAce.HostAccessMask);
            Assert.Equal(1, hostTotal);
            Assert.Empty(gatewayAces);
            Assert.Equal(0, gatewayTotal);
            Assert.Equal("S-1-5-21-1", db.Args("GetGatewaySecurity")["AccountId"]);
        }

        [Fact]
        public void Saving_PassesTheArgumentsInTheProceduresOrder()
        {
            var manager = new ProxyDataManager { Db = db };
            Guid group = Guid.NewGuid();
            db.OnCall = (name, p) => { if (name == "SaveAccount") p[0].Value = 77; };

            Assert.Equal(77, manager.SaveAccount("ann", "S-1-5-21-9", "CORP", ProxyAccountType.Group));
            manager.SaveGroupHostSecurity(77, 6, group, 1, true);
            manager.RemoveSecurity(77, ProxySecurityType.GwySettings);
            manager.UpdateImportFlag("Hosts", 1, 2, group);

            var account = db.Args("SaveAccount");
            Assert.Equal((byte)1, account["AccountType"]);
            Assert.Null(account["DisplayName"]);
            Assert.Null(account["LastLogin"]);
            Assert.Equal(new object[] { 77, 6, group, (byte)1, true }, db.Args("SetGroupHostSecurity").Values.ToArray());
            Assert.Equal((byte)2, db.Args("RemoveSecurity")["RightTypeId"]);
            Assert.Null(db.Args("RemoveSecurity")["ContextId"]);
            Assert.Equal((byte)2, db.Args("UpdateImportFlag")["Target"]);
            Assert.Equal((byte)1, db.Args("UpdateImportFlag")["Action"]);
        }

        [Fact]
        public void Gateway_IsReadById_AndAMissingOneIsADataError()
        {
            Guid gw = Guid.NewGuid();
            db.Returns<GatewayView>("GetGateway", new { GatewayId = gw, ServerName = "gw1", RunAs = "svc", GatewayVersion = "10.5" });
            var manager = new PrxGatewayDataManager { Db = db };

            var gateway = manager.GetGateway(gw);
            db.Returns<GatewayView>("GetGateway");

            Assert.Equal(new[] { "gw1", "gw1", "svc", "10.5" }, new[] { gateway.DisplayName, gateway.ServerName, gateway.RunAs, gateway.GatewayVersion });
            Assert.IsType<NullReferenceException>(Assert.Throws<ProxyDataException>(() => manager.GetGateway(null)).InnerException);
        }

        [Fact]
        public void FunctionImport_RunsItsProcedureOnTheSqlServerConnection()
        {
            MonoSchemas.Lend();
            var manager = new PrxGatewayDataManager { Db = new Db("Server=tcp:127.0.0.1,1;Database=ProxyTest;User ID=a;Password=b;Connect Timeout=1") };

            var error = Assert.Throws<ProxyDataException>(() => manager.GetGateway(Guid.NewGuid()));

            Assert.IsType<EntityException>(error.InnerException);
            Assert.IsType<System.Data.SqlClient.SqlException>(error.InnerException.InnerException);
        }
    }
}
