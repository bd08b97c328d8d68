using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace Proxy.Data.Tests
{
    public class SessionTests
    {
        private readonly FakeDb db = new FakeDb();
        private readonly Guid id1 = Guid.NewGuid(), id2 = Guid.NewGuid();
        private static readonly TimeSpan Offset = TimeSpan.FromHours(2);
        private static readonly DateTime Start = new DateTime(2024, 3, 5, 10, 0, 0);

        [Fact]
        public void RecordedSessions_AreOnePageInLocalTimeAndKilobytes()
        {
            db.Returns<UserSessionView>("GetUserSession",
                new { SessionId = id1, StationName = "PC1", GroupStationName = "Pool <1>", Duration = 2500m, SizeBytes = 3072L + 1023, StartTime = Start, Tenant = "acme", TotalCount = 7 },
                new { SessionId = id2, Transience = (int?)-2, TotalCount = 7 });
            var criteria = new UserSessionSearchCriteria { UserCategory = UserCategoryEnum.usercatAdministrator, PageNumber = 1, RowsPerPage = 2, StationName = "PC1", Subscription = "acme", WorkstationId = "w", LocalTimeOffset = Offset, DateTimeFormat = "HH:mm" };
            var manager = new PrxSessionDataManager { Db = db };

            var sessions = manager.GetSessionForCriteria(criteria, 5, out int total);

            Assert.Equal(7, total);
            Assert.Equal(2.5, sessions[0].Duration);
            Assert.Equal("3 KB", sessions[0].SizeBytesDisplay);
            Assert.Equal("12:00", sessions[0].StartTimeDisplay);
            Assert.Equal("Pool &#60;1&#62;", sessions[0].GroupStationName);
            Assert.Equal("acme", sessions[0].Subscription);
            Assert.Equal(new[] { 0, -2 }, sessions.Select(s => s.Transience));
            Assert.Equal(new object[] { 5, 1, 1, 2, null, "PC1" }, db.Args("GetUserSession").Values.Take(6).ToArray());
            Assert.Equal(new object[] { null, "w", "acme" }, db.Args("GetUserSession").Values.Skip(14).ToArray());

            db.Returns<UserSessionView>("GetUserSessionById");
            Assert.Null(manager.GetSessionById(id1, Offset, "HH:mm"));
            db.Returns<AllSessionIdView>("GetAllSessionId", new { SessionId = id1 }, new { SessionId = id2 });
            Assert.Equal(new[] { id1, id2 }, manager.GetAllSessionId(null));
            Assert.Equal("", db.Args("GetAllSessionId")["WorkstationId"]);
        }

        [Fact]
        public void ConcurrentUsers_ShowTheirConnectionKinds()
        {
            db.Returns<ConcurrentUserView>("GetConcurrentUser", new { ConcurrentId = id1, PGW = true, PRC = true, HostCount = 2, UserCategory = 2, StartTime = Start, TotalCount = 4 });
            db.Returns<ConcurrentUserDetailView>("GetConcurrentUserDetail",
                new { StationName = "Gateway: GWNAME", ConnectionType = "ActiveClient", ApplicationName = "Web Console", RC = true, TotalDataServiceCount = (int?)1, TotalInputControlCount = (int?)0 },
                new { StationName = "PC1", ConnectionType = "ActiveClient", ApplicationName = "Player", IRP = true, RecStartTime = (DateTime?)Start, TotalDataServiceCount = (int?)1, TotalInputControlCount = (int?)0 },
                new { StationName = "PC2", ConnectionType = "ActiveMaster", ApplicationName = "Remote Master", RC = true, FT = true, TotalDataServiceCount = (int?)1, TotalInputControlCount = (int?)1 });
            var manager = new PrxActiveDataManager { Db = db };

            var user = manager.GetActiveConcurrentData(1, 10, null, out int total, Offset, "HH:mm").Single();
            var details = manager.GetActiveConcurrentDetailData(1, 10, out total, Offset, id1, 8, true, false, "HH:mm");

            Assert.Equal(new[] { "pgw", "", "prc" }, new[] { user.OtherGWConnectionImage, user.MasterGWConnectionImage, user.GatewayRCConnectionImage });
            Assert.Equal(UserCategoryEnum.Subscription, user.UserCategory);
            Assert.Equal(Start + Offset, user.StartTime);
            Assert.Equal("Gateway Data Services", details[0].ServiceText);
            Assert.True(details[0].IGS);
            Assert.Equal(new[] { "pwc", "nodisplay", "nodisplay" }, new[] { details[0].WCGatewayConnectionImage, details[0].OtherGWConnectionImage, details[0].RCImage });
            Assert.Equal("PC1 @ 12:00", details[1].StationName);
            Assert.Equal("Playing Recording", details[1].ServiceText);
            Assert.Equal(new[] { "pgw", "prc", "rc", "ft", "" }, new[] { details[1].OtherGWConnectionImage, details[2].GatewayRCConnectionImage, details[2].RCImage, details[2].FTImage, details[2].CBImage });
            Assert.Null(db.Args("GetConcurrentUserDetail")["ClientIdentityId"]);
            Assert.Equal(8, db.Args("GetConcurrentUserDetail")["MasterIdentityId"]);
        }

        [Fact]
        public void ActiveHostsAndClients_DescribeTheirConnections()
        {
            db.Returns<ActiveHostView>("GetActiveHostView",
                new { Hostkey = "K1", HostName = "alpha", HostMachineName = "box7", HostProtocol = "IP", HostIpAddress = "10.0.0.1", Protocol = "IP", HasInputControl = (bool?)true, UserCategory = (int?)1, StartTime = Start, TotalCount = 2 },
                new { Hostkey = "K2", HostName = "<beta>", HostMachineName = "<BETA>", Protocol = "TCP", HasInputControl = (bool?)false, UserCategory = (int?)1 });
            db.Returns<ActiveClientView>("GetActiveClientView",
                new { ClientTarget = "Gateway: GWNAME", Protocol = "IP", RC = true, TotalCount = 2 },
                new { ClientTarget = "PC1", Protocol = "TCP", CL = true, IC = true, GatewayId = (Guid?)id1 });
            var manager = new PrxActiveDataManager { Db = db };

            var hosts = manager.GetActiveHostData(5, 1, 10, null, out int hostTotal, Offset, "HH:mm", true);
            var clients = manager.GetActiveClientData(8, false, true, 1, 10, null, out int clientTotal, Offset, "HH:mm");

            Assert.Equal("alpha &#40;box7&#41; via UDP at 10.0.0.1", hosts[0].StationName);
            Assert.Equal("&#60;beta&#62;", hosts[1].StationName);
            Assert.Equal(new[] { "k1", "UDP", "12:00", "ic" }, new[] { hosts[0].HostKey, hosts[0].Protocol, hosts[0].StartTime, hosts[0].ICImage });
            Assert.Equal(2, hostTotal);
            Assert.Equal(new[] { "Gateway Data Services", "nodisplay", "UDP" }, new[] { clients[0].ServiceText, clients[0].RCImage, clients[0].Protocol });
            Assert.True(clients[0].HostAllowsInputControl);
            Assert.Equal(Guid.Empty, clients[0].GatewayId);
            Assert.Equal(new[] { "cb", "ic", "" }, new[] { clients[1].CBImage, clients[1].ICImage, clients[1].ServiceText });
            Assert.Equal(id1, clients[1].GatewayId);
            Assert.Equal(8, db.Args("GetActiveClientView")["ClientIdentityId"]);
            Assert.Null(db.Args("GetActiveClientView")["MasterIdentityId"]);
        }

        [Fact]
        public void ActiveHostWithoutProtocol_IsListedWithTheOthers()
        {
            db.Returns<ActiveHostView>("GetActiveHostView",
                new { Hostkey = "K1", HostName = "alpha", HostMachineName = "alpha", HostProtocol = "TCP", HostIpAddress = "10.0.0.1", IpAddress = "10.0.0.1", HasInputControl = (bool?)false, UserCategory = (int?)1, TotalCount = 2 },
                new { Hostkey = "K2", HostName = "beta", HostMachineName = "beta", Protocol = "TCP", HasInputControl = (bool?)false, UserCategory = (int?)1 });

            var hosts = new PrxActiveDataManager { Db = db }.GetActiveHostData(5, 1, 10, null, out int hostTotal, Offset, "HH:mm", false);

            Assert.Equal(new[] { "alpha via TCP at 10.0.0.1", "beta" }, hosts.Select(h => h.StationName));
            Assert.Equal(new[] { null, "TCP" }, hosts.Select(h => h.Protocol));
        }

        [Fact]
        public void ActiveRecordingsServicesAndConnections_AreListed()
        {
            db.Returns<ActiveRecordingView>("GetActiveRecordingView", new { Id = id1, StationName = "<PC1>", RelativeStopTime = (int?)150, StartTime = Start, TotalCount = 1 });
            db.Returns<ActiveHostServiceView>("GetActiveHostServices", new { Id = id1, Protocol = "IP", EnumService = (byte)HostService.hostserviceFT, StartTime = Start });
            db.Returns<PrxActiveMaster>("GetActiveMasterServices", new { Id = id2, Protocol = "TCP", Port = (int?)5500, EnumService = (byte)HostService.hostserviceRC, Tenant = "acme" });
            db.Returns<ActiveHostConnectionView>("GetActiveHostConnectionView", new { Id = id1, Protocol = "IP", Port = (int?)2303, Transience = (int?)0, IsInbound = true, IsControlConnection = false, TotalCount = 3 });
            var manager = new PrxActiveDataManager { Db = db };

            var recording = manager.GetActiveRecordings(8, true, 1, 10, null, out int total, Offset, 5, "k1", "HH:mm", true).Single();
            var service = manager.GetActiveHostServices("k1", Offset, "HH:mm").Single();
            var master = manager.GetActiveMasterServices(5, "c1", id1, "k1", Offset, "HH:mm").Single();
            var connection = manager.GetActiveHostConnectionData(5, 1, 10, null, out int connections, Offset, false, "HH:mm").Single();

            Assert.Equal(new[] { 2, 2 }, new[] { recording.RelativeStopTime, recording.NewRelativeStopTime });
            Assert.Equal("&#60;PC1&#62;", recording.StationName);
            Assert.Null(db.Args("GetActiveRecordingView")["IdentityId"]);
            Assert.Equal(new object[] { "UDP", 0, HostService.hostserviceFT, Start + Offset }, new object[] { service.Protocol, service.Port, service.EnumService, service.StartTime });
            Assert.Equal(new object[] { "TCP", 5500, HostService.hostserviceRC, "acme" }, new object[] { master.Protocol, master.Port, master.EnumService, master.Subscription });
            Assert.True(connection.IsControlConnection);
            Assert.Equal(new object[] { "UDP", 2303, 3 }, new object[] { connection.Protocol, connection.Port, connections });
            Assert.Equal(false, db.Args("GetActiveHostConnectionView")["IsControlConnection"]);
        }

        [Fact]
        public void LiveSessionsById_KeepTheLastRow_OrGiveNull()
        {
            db.Returns<ConcurrentUserByIdView>("GetConcurrentUserById", new { ConcurrentId = id1, TokenId = 1 }, new { ConcurrentId = id2, TokenId = 2, Tenant = "acme", StartTime = Start });
            db.Returns<ActiveRecordingByIdView>("GetActiveRecordingById", new { Id = id1, RelativeStopTime = (int?)150, StationName = "<PC1>" });
            db.Returns<PrxActiveHostConnection>("GetActiveHostConnectionById", new { Id = id1, HostStatus = (long?)-1073430527, Transience = (int?)2, IpAddressSortable = "010.000.000.001" });
            db.Returns<ActiveMasterByIdView>("GetActiveMasterById");
            db.Returns<ActiveClientByIdView>("GetActiveClientById", new { Id = id1, Port = (int?)443, Tenant = "acme" });
            db.Returns<ActiveHostServiceView>("GetActiveHostById", new { Id = id1, HostKey = "k1", EnumService = (byte)3 });
            var manager = new PrxActiveDataManager { Db = db };

            var user = manager.GetActiveConcurrentUserById(id1);
            Assert.Equal(new object[] { id2, 2, "acme", Start }, new object[] { user.ConcurrentId, user.TokenId, user.Subscription, user.StartTime });
            Assert.Equal(150, manager.GetActiveRecordingById(id1, false).RelativeStopTime);
            Assert.Equal("<PC1>", manager.GetActiveRecordingById(id1, false).StationName);
            var connection = manager.GetActiveHostConnectionById(id1, true);
            Assert.Equal(new object[] { -1073430527, 2, "010.000.000.001" }, new object[] { connection.HostStatus, connection.Transience, connection.IpAddressSortable });
            Assert.Equal(true, db.Args("GetActiveHostConnectionById")["IsControlConnection"]);
            Assert.Null(manager.GetActiveMasterById(id1));
            Assert.Equal(new object[] { 443, "acme" }, new object[] { manager.GetActiveClientById(id1).Port, manager.GetActiveClientById(id1).Subscription });
            Assert.Equal(3, manager.GetActiveHostById(id1).EnumService);
        }
    }
}
