using System.Text;
using Google.Protobuf.WellKnownTypes;
using Phd;
using Xunit;

namespace Phs.Tests
{
    /// <summary>
    /// The clipboard: the daemon's calls to the agent's PhClaService and the agent's calls to the
    /// daemon's PhClsService.
    /// </summary>
    [Collection("Agent")]
    public class PhClaServiceTests
    {
        private readonly Agent a;

        public PhClaServiceTests(Agent agent)
        {
            a = agent;
        }

        [Fact]
        public async Task LocalCopyIsAnnouncedAndCaptured()
        {
            int before = a.Daemon.ClipboardChanges;
            await a.Daemon.PhCla.EnableContentsChangedEventsAsync(new BoolValue { Value = true });
            a.Clipboard.Copy("public.utf8-plain-text", Encoding.UTF8.GetBytes("local"));
            gRPCDataObject captured = await a.Daemon.PhCla.CaptureLocalClipboardAsync(new Empty());

            Assert.Equal("public.utf8-plain-text", captured.Formats[0].Name);
            Assert.Equal("local", captured.Formats[0].Data.ToStringUtf8());
            // The system user's agent (pre-login) does not watch the clipboard.
            if (Environment.UserName == Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.SystemUserName)
                Assert.Equal(before, a.Daemon.ClipboardChanges);
            else
                Agent.WaitFor(() => a.Daemon.ClipboardChanges == before + 1);
            await a.Daemon.PhCla.EnableContentsChangedEventsAsync(new BoolValue { Value = false });
        }

        [Fact]
        public async Task DelayRenderedFormatIsRenderedByTheDaemonOnPaste()
        {
            a.Daemon.RemoteClipboard["public.html"] = Encoding.UTF8.GetBytes("<b>remote</b>");
            var remote = new gRPCDataObject();
            remote.Formats.Add(new gRPCFormatEtc { Format = 49300, Name = "public.html", Aspect = 1, Tymed = 1, Index = -1 });
            await a.Daemon.PhCla.DelayRenderDataObjectAsync(remote);

            Assert.Equal("<b>remote</b>", Encoding.UTF8.GetString(await a.Clipboard.Paste("public.html")));
        }

        [Fact]
        public async Task FileIsStreamedOpenReadClose()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "0123456789");
            try
            {
                Assert.Equal(10, (await a.Daemon.PhCla.GetFileSystemInfoAsync(new StringValue { Value = file })).Length);
                gRPCFileStream stream = await a.Daemon.PhCla.GetReadStreamForFileAsync(new StringValue { Value = file });
                Assert.NotEqual(0u, stream.Id);
                FileDataMessage first = await a.Daemon.PhCla.ReadFromFileStreamAsync(new FileStreamReadMessage { Stream = stream, BufferSize = 6 });
                FileDataMessage rest = await a.Daemon.PhCla.ReadFromFileStreamAsync(new FileStreamReadMessage { Stream = stream, BufferSize = 6 });
                Assert.Equal("012345", first.Data.ToStringUtf8());
                Assert.Equal(4, rest.Size);
                Assert.Equal("6789", rest.Data.ToStringUtf8().Substring(0, rest.Size));

                await a.Daemon.PhCla.CloseFileStreamAsync(stream);
                Assert.Equal(0, (await a.Daemon.PhCla.ReadFromFileStreamAsync(new FileStreamReadMessage { Stream = stream, BufferSize = 6 })).Size);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal(0u, (await a.Daemon.PhCla.GetReadStreamForFileAsync(new StringValue { Value = file })).Id);
        }
    }
}
