using System;
using System.IO;
using System.Linq;
using System.Text;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Xunit;

namespace Proxy.Data.Tests
{
    public class HostTests
    {
        private readonly FakeDb db = new FakeDb();
        private readonly Guid h1 = Guid.NewGuid(), h2 = Guid.NewGuid(), h3 = Guid.NewGuid();

        /// <summary>Extension tags in their stored form: fields 0, 1, 2, ... in order.</summary>
        private static byte[] Tags(params string[] fields)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            for (int i = 0; i < fields.Length; i++)
            {
                byte[] text = Encoding.UTF8.GetBytes(fields[i]);
                writer.Write((uint)i);
                writer.Write(text.Length);
                writer.Write(text);
            }
            return stream.ToArray();
        }

        private UserHostSearchCriteria Criteria(string tenant = null) => new UserHostSearchCriteria
        {
            GroupId = Guid.NewGuid(), TokenId = 5, IdentityId = 8, UserCategory = UserCategoryEnum.usercatAdministrator, PageNumber = 1, RowsPerPage = 2,
            StationName = "PC%", Subscription = tenant, LocalTimeOffset = TimeSpan.FromHours(2), DateTimeFormat = "yyyy-MM-dd HH:mm",
        };

        [Fact]
        public void HostGrid_MapsOnePageWithItsServicesTagsAndTotal()
        {
            db.Returns<PrxHostByGroup>("GetHostByGroup",
                new
                {
                    HostId = h1, HostKey = "k1", StationName = "PC1", DisplayName = "PC1", GpxFlags = -1, IsManaged = (bool?)true, Transience = (int)HostTransience.hostHostOnDemandPinned,
                    LastConnect = new DateTime(2024, 3, 5, 10, 0, 0), LastUpdate = new DateTime(1900, 1, 1), LastStatus = (long)LastHostStatus.Ok, ConnCount = 0,
                    RemoteControl = true, FileTransfer = true, IsRec = true, ExtensionTags = Tags("dept", "sales", "floor", "3"), Total = 9,
                },
                new { HostId = h2, Total = 0, ConnCount = 2, LastStatus = (long)LastHostStatus.New });
            var criteria = Criteria();
            criteria.WorkstationId = h3.ToString();

            var hosts = new PrxHostDataManager { Db = db }.GetHostForGroup(criteria, out int total, false);

            Assert.Equal(9, total);
            UserHost host = hosts[0];
            Assert.Equal(uint.MaxValue, host.GpxFlags);
            Assert.Equal(new[] { "rc", "ft", "", "rec", "enc", "on", "rdy", "yellow" }, new[] { host.RCImage, host.FTImage, host.CBImage, host.RecImage, host.EncImage, host.PinImage, host.ConnImage, host.ConnColor });
            Assert.Equal("2024-03-05 12:00", host.LastConnect);
            Assert.Equal("", host.LastUpdate);
            Assert.Equal("", host.StartTime);
            Assert.Equal("dept=sales, floor=3", host.ExtensionTags);
            Assert.True(host.IsManaged && host.Rec && host.Enc);
            Assert.Equal(HostType.Physical, host.HostType);
            Assert.Equal(new[] { "on", "green", "", "" }, new[] { hosts[1].ConnImage, hosts[1].ConnColor, hosts[1].PinImage, hosts[1].ExtensionTags });
            var args = db.Args("GetHostByGroup");
            Assert.Equal(new object[] { criteria.GroupId, 5, 1, 1, 2, null, "PC%" }, args.Values.Take(7).ToArray());
            Assert.Equal(h3, args["WorkstationId"]);
            Assert.Equal(8, args["IdentityId"]);
        }

        [Theory]
        [InlineData(false, UserCategoryEnum.usercatAdministrator, 8)]
        [InlineData(true, UserCategoryEnum.usercatAdministrator, null)]
        [InlineData(true, UserCategoryEnum.Workstation, 8)]
        [InlineData(true, UserCategoryEnum.Subscription, 8)]
        public void HostGrid_LimitsToTheCallersIdentity_UnlessAllMayBeShown(bool displayAll, UserCategoryEnum category, int? identity)
        {
            db.Returns<PrxHostByGroup>("GetHostByGroup");
            var criteria = Criteria();
            criteria.DisplayAllActiveRecording = displayAll;
            criteria.UserCategory = category;

            new PrxHostDataManager { Db = db }.GetHostForGroup(criteria, out int total, false);

            Assert.Equal(identity, db.Args("GetHostByGroup")["IdentityId"]);
            Assert.Null(db.Args("GetHostByGroup")["WorkstationId"]);
        }

        [Fact]
        public void HostedHostGrid_KeepsTheHostsWhoseFirstGroupNamesTheTenant()
        {
            db.Returns<PrxHostByGroup>("GetHostByGroup", new { HostId = h1, Total = 3 }, new { HostId = h2 }, new { HostId = h3 });
            db.Results["GetHostMembership"] = p => (Guid)p[0].Value == h1 ? FakeDb.Table<HostMembershipView>(new { GroupName = "ACME" }, new { GroupName = "Other" })
                : (Guid)p[0].Value == h2 ? FakeDb.Table<HostMembershipView>(new { GroupName = "ACME-East" }) : FakeDb.Table<HostMembershipView>();
            var manager = new PrxHostDataManager { Db = db };

            var hosts = manager.GetHostForGroup(Criteria("Acme"), out int total, true);
            var all = manager.GetHostForGroup(Criteria(""), out total, true);

            Assert.Equal(h1, hosts.Single().HostId);
            Assert.Equal("ACME", hosts[0].Subscription);
            Assert.Equal(3, total);
            Assert.Equal(3, all.Count);
            Assert.Equal(2, manager.MembershipCount(h1));
        }

        [Fact]
        public void EncodedExtensionTags_AreCutAt200Characters()
        {
            string longValue = new string('x', 250);
            db.Returns<PrxHostByGroup>("GetHostByGroup", new { HostId = h1, StationName = "<PC1>", ExtensionTags = Tags("a<b", "1&2", "note", longValue) });
            var criteria = Criteria();
            criteria.EncodeStationName = true;

            UserHost host = new PrxHostDataManager { Db = db }.GetHostForGroup(criteria, out int total, false).Single();

            Assert.Equal("<b>a&#60;b=</b>1&#38;2, <b>note=</b>" + new string('x', 200) + "...", host.ExtensionTags);
            Assert.Equal("&#60;PC1&#62;", host.StationName);
        }

        [Fact]
        public void HostLookups_FilterManagedAndInternalHosts_AndFindOneByIdOrKey()
        {
            db.Returns<PrxHostByGroup>("GetHost",
                new { HostId = h1, StationName = "PC1", IsManaged = (bool?)true, Transience = 0, Protocol = "tcp" },
                new { HostId = h2, StationName = "PC1", IsManaged = (bool?)true, Transience = 2, Protocol = "tcp" },
                new { HostId = h3, StationName = "PC1", IsManaged = (bool?)null, Transience = 0, Protocol = "internal" });
            var manager = new PrxHostDataManager { Db = db };
            var offset = TimeSpan.Zero;

            Assert.Equal(new[] { h1 }, manager.GetHostByStationName("PC1", UserCategoryEnum.usercatAdministrator, offset, "", 5, true, false).Select(h => h.HostId));
            Assert.Equal(3, manager.GetHostByStationName("PC1", UserCategoryEnum.usercatAdministrator, offset, "", 5, false, false).Count);
            Assert.Equal("PC1", db.Args("GetHost")["StationName"]);
            Assert.Equal(new[] { h1, h2 }, manager.SearchHostByPin("123456", UserCategoryEnum.usercatAdministrator, offset, "", 5, true, false).Select(h => h.HostId));
            Assert.Equal(new[] { h1, h2 }, manager.SearchHostByPin("123456", UserCategoryEnum.usercatAdministrator, offset, "", 5, false, false).Select(h => h.HostId));
            Assert.Equal("123456", db.Args("GetHost")["HostPIN"]);
            db.Returns<PrxHostByGroup>("GetHost", new { HostId = h1, StationName = "<PC1>", DisplayName = "<PC1>" });
            Assert.Equal("<PC1>", manager.GetHostById(h1, UserCategoryEnum.usercatAdministrator, offset, "", 5, false, false).StationName);
            Assert.Equal(h1, db.Args("GetHost")["HostId"]);
            Assert.Equal("&#60;PC1&#62;", manager.GetHostByHostKey("k1", UserCategoryEnum.usercatAdministrator, offset, "", 5, false).DisplayName);
            Assert.Equal("k1", db.Args("GetHost")["HostKey"]);

            db.Returns<PrxHostByGroup>("GetHost");
            Assert.Null(manager.GetHostById(h1, UserCategoryEnum.usercatAdministrator, offset, "", 5, false, false));
            db.OnCall = delegate { throw new InvalidOperationException(); };
            Assert.Throws<ProxyDataException>(() => manager.SetHostInheritanceFlag(h1, true));
        }
    }
}
