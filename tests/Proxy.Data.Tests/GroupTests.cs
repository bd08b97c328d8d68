using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.PrxException;
using Xunit;

namespace Proxy.Data.Tests
{
    public class GroupTests
    {
        private readonly FakeDb db = new FakeDb();
        private readonly Guid root = Guid.NewGuid(), managed = Guid.NewGuid(), debugging = Guid.NewGuid(), child = Guid.NewGuid();

        private PrxGroupDataManager GroupTree()
        {
            db.Returns<PrxGroupForUser>("GetGroupForUser",
                new { GroupId = root, GroupName = "Sales & Co", GroupType = 0L, GroupMaxAccess = 0x20001, HostMaxAccess = 0x10, SessionMaxAccess = 0x20, Level = 0, HostCount = 3, HasChildren = true },
                new { GroupId = managed, ParentGroupId = (Guid?)root, ParentGroupName = "Sales & Co", GroupName = "All", GroupType = 0x40000001L, Level = 1 },
                new { GroupId = debugging, GroupName = "Debugging", GroupType = 0x40000004L },
                new { GroupId = child, ParentGroupId = (Guid?)debugging, GroupName = "Lab", GroupType = 0L });
            return new PrxGroupDataManager { Db = db };
        }

        [Fact]
        public void GroupTree_KeepsStoredRights_AndMakesRootsOfGroupsWhoseParentIsMissing()
        {
            var groups = GroupTree().GetGroupForUser(5, 1, "GroupName", null, null, null, 3, true, true, false);

            Assert.Equal(new[] { root, managed, debugging, child }, groups.Select(g => g.GroupId));
            Assert.Equal(new[] { 0x20001, 0x10, 0x20 }, new[] { groups[0].GroupMaxAccess, groups[0].HostMaxAccess, groups[0].SessionMaxAccess });
            Assert.Equal("Sales &#38; Co", groups[0].GroupName);
            Assert.Equal("Sales &#38; Co", groups[1].ParentGroupName);
            Assert.Equal(root, groups[1].ParentGroupId);
            Assert.Equal(debugging, groups[3].ParentGroupId);
            Assert.Equal(GroupType.AllHosts, groups[1].GroupType);
            Assert.True(groups[0].IsGWAAccessAllowed && groups[0].HasChildren);
            Assert.Equal(3, groups[0].HostCount);
            Assert.Equal(3, db.Args("GetGroupForUser")["MaxLevel"]);
        }

        [Theory]
        [InlineData((int)IdentityCategories.Administrator, 7, 3)]
        [InlineData((int)IdentityCategories.Web, 7, 3)]
        [InlineData((int)UserCategoryEnum.usercatLimitedAdmin, 0, 0)]
        public void HostedGroupTree_LeavesOutTypedGroups_AndGrantsFixedRightsByCategory(int category, int hostRights, int sessionRights)
        {
            var groups = GroupTree().GetGroupForUser(5, category, null, null, null, null, null, false, false, true);

            Assert.Equal(new[] { root, managed, child }, groups.Select(g => g.GroupId));
            Assert.Null(groups[2].ParentGroupId);
            Assert.All(groups, g => Assert.Equal((int)GroupAccess.Read, g.GroupMaxAccess));
            Assert.All(groups, g => Assert.Equal(hostRights, g.HostMaxAccess));
            Assert.All(groups, g => Assert.Equal(sessionRights, g.SessionMaxAccess));
        }

        [Fact]
        public void GroupLists_FilterTheUsersGroupsByType_AndKeepTheParentOfOneRequestedGroup()
        {
            var manager = new PrxGroupDataManager { Db = db };
            db.Returns<GroupView>("GetUserGroup",
                new { GroupId = root, GroupType = 0x00010000L },
                new { GroupId = managed, ParentGroupId = (Guid?)root, GroupType = 0x40000001L },
                new { GroupId = child, ParentGroupId = (Guid?)debugging, GroupType = 0x40000020L });
            db.Returns<GroupView>("GetGroup", new { GroupId = child, ParentGroupId = (Guid?)debugging, GroupName = "Lab", GroupMaxAccess = 9 });
            db.Returns<PrxGroupForUser>("GetGroupForHost", new { GroupId = child, ParentGroupId = (Guid?)debugging, Level = 2 });
            db.Returns<int?>("GetGroupCount", 4);

            Assert.Equal(new[] { root, managed }, manager.GetUserGroup(5, false).Select(g => g.GroupId));
            var one = manager.GetGroup(5, UserCategoryEnum.usercatAdministrator, child, false, false).Single();
            Assert.Equal(debugging, one.ParentGroupId);
            Assert.Equal(9, one.GroupMaxAccess);
            Assert.Equal(new object[] { 5, 1, child, null, null, null, 0, -1 }, db.Args("GetGroup").Values.ToArray());
            Assert.Null(manager.GetGroupForHost(5, Guid.NewGuid(), false).Single().ParentGroupId);
            Assert.Equal(4, manager.GetGroupCountForUser(5));
        }

        [Fact]
        public void GroupEdits_GoToTheirProcedures_AndFailuresAreDataErrors()
        {
            var manager = new PrxGroupDataManager { Db = db };
            Guid host = Guid.NewGuid();

            manager.AddGroupMember(root, host);
            manager.InsertGroup(child, root, "Lab", "lab pcs", 0, true);
            Assert.Equal(new object[] { root, host, true }, db.Args("AddGroupMember").Values.ToArray());
            Assert.Equal(new object[] { child, root, "Lab", "lab pcs", 0, true }, db.Args("UpdateGroup").Values.ToArray());

            db.OnCall = delegate { throw new InvalidOperationException("down"); };
            Assert.Equal("Error inserting group", Assert.Throws<ProxyDataException>(() => manager.InsertGroup(child, root, "Lab", "", 0, true)).Message);
            Assert.Equal("Error updating group Inheritence Flag", Assert.Throws<ProxyDataException>(() => manager.SetGroupInheritanceFlag(child, false)).Message);
            Assert.Equal("down", Assert.Throws<ProxyDataException>(() => manager.RemoveGroupMember(root, host)).InnerException.Message);
        }
    }
}
