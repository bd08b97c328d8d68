using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Phd;
using Xunit;

namespace Phs.Tests
{
    /// <summary>
    /// The daemon's screen-capture calls to the agent's PhsService, through the capture stand-in.
    /// </summary>
    [Collection("Agent")]
    public class PhsServiceTests
    {
        private readonly Agent a;

        public PhsServiceTests(Agent agent)
        {
            a = agent;
        }

        private async Task<int> ReadFrame()
        {
            int total = 0;
            ScreenDataMessage data;
            while ((data = await a.Daemon.Phs.ReadScreenDataAsync(new ScreenDataRequest { BufferSize = 1000 })).Opcode == gRPCprxcap_opcode_t.PrxcapOpData)
                total += data.Size;
            Assert.Equal(gRPCprxcap_opcode_t.PrxcapOpNone, data.Opcode);
            return total;
        }

        [Fact]
        public async Task CaptureRunsFromBeginToStop()
        {
            var profile = new gRPCCapturingProfile { Profile = new gRPCUserModeProfile { Key = "k", Description = "Fast", ImageType = 4, ImageQuality = 50 } };
            await a.Daemon.Phs.OnConstructionAsync(new PhsServiceConstructMessage { ScreenBufferSize = 2500 });
            HResult begun = await a.Daemon.Phs.BeginDisplayCaptureAsync(new BeginDisplayCaptureMessage { Profile = profile, WakeScreen = true });
            Assert.Equal(0, begun.Scode);
            Assert.Equal(4, (await a.Daemon.Phs.ActualProtocolAsync(new Empty())).Protocol);
            Assert.Equal(gRPCprxcap_errors.PrxcapErrorNone, (await a.Daemon.Phs.LastErrorAsync(new Empty())).Result);
            Assert.Equal(2500, await ReadFrame());

            // Messages are [type, size (2 bytes LE), data]; one cut short is not passed on.
            await a.Daemon.Phs.ProcessMessageAsync(new ProcessDisplayCaptureMessage { Buffer = ByteString.CopyFrom(9, 9, 1, 5, 0), Shift = 2, Size = 3, HeaderSize = 3 });
            Assert.Equal(0, await ReadFrame());
            await a.Daemon.Phs.ProcessMessageAsync(new ProcessDisplayCaptureMessage { Buffer = ByteString.CopyFrom(9, 9, 1, 1, 0, 42), Shift = 2, Size = 4, HeaderSize = 3 });
            Assert.Equal(2500, await ReadFrame());

            profile.Profile.Description = "Slow";
            await a.Daemon.Phs.RefreshCapturingProfileAsync(profile);
            Assert.Equal("Slow", (await a.Daemon.Phs.CurrentCapturingProfileAsync(new Empty())).Profile.Description);
            await a.Daemon.Phs.RefreshDisplayCaptureAsync(new Empty());
            Assert.Equal(2500, await ReadFrame());

            await a.Daemon.Phs.StopDisplayCaptureAsync(new Empty());
            Assert.Equal(gRPCprxcap_errors.PrxcapErrorNoCapture, (await a.Daemon.Phs.LastErrorAsync(new Empty())).Result);
            Assert.Equal(gRPCprxcap_opcode_t.PrxcapOpError, (await a.Daemon.Phs.ReadScreenDataAsync(new ScreenDataRequest { BufferSize = 10 })).Opcode);
        }
    }
}
