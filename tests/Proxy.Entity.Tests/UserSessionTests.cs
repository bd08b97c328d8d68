using System;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace Proxy.Entity.Tests
{
    public class UserSessionTests
    {
        [Theory]
        [InlineData(RecordingGroupBy.User, "Not-Logged-In")]
        [InlineData(RecordingGroupBy.Machine, "m1")]
        [InlineData(RecordingGroupBy.AccessUser, "&#60;admin&#62;")]
        [InlineData(RecordingGroupBy.StationName, "Pool")]
        public void RecordingGroup_FollowsTheGrouping(RecordingGroupBy grouping, string group)
        {
            var session = new UserSession { RecordingGrouping = grouping, MachineName = "m1", StartedBy = "<admin>", StationName = "PC1", GroupStationName = "Pool", Transience = (int)TransienceTypes.HodHost };
            Assert.Equal(group, session.RecordingGroup);
        }

        [Fact]
        public void SessionRow_DescribesTransienceDurationAndDisplayMode()
        {
            var session = new UserSession
            {
                StationName = "PC1",
                Transience = (int)HostTransience.hostTerminalServicesRecordingID,
                Duration = 3602.4,
                DisplayMode = 5,
                StartTime = new DateTime(2024, 3, 5, 10, 11, 12),
                DateTimeFormat = "yyyy-MM-dd HH:mm",
            };

            Assert.Equal("Host for Terminal Service Recordings", session.ConnLabel);
            Assert.Equal("connection-icon-ts", session.ConnIconImage);
            Assert.Equal("1 hr 2 sec", session.DurationDisplay);
            Assert.Equal("Text, Video/H.264", session.DisplayModeDisplay);
            Assert.Equal("PC1 @ 2024-03-05 10:11", session.DisplayName);
            session.Transience = -8;
            Assert.Equal("Transient Host Recordings", session.ConnLabel);
        }

        [Fact]
        public void HostConnectionRow_EncodesTheHostBeforeTheDisconnectLink()
        {
            var id = Guid.NewGuid();
            var connection = new HostControlConnection { HostName = "R&D PC", Protocol = "TCP", Port = 2303, IpAddress = "10.0.0.1", WorkstationId = id };

            Assert.StartsWith("R&amp;D PC via TCP|2303 at 10.0.0.1 <a ", connection.HostNameKeyExt);
            Assert.Contains("DisconnectService('" + id.ToString("B") + "')", connection.HostNameKeyExt);
        }
    }
}
