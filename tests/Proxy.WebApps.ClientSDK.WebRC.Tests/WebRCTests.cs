using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.WebApps.ClientSDK.WebRC;
using Xunit;
using static WebClientTests.Screens;

namespace WebClientTests
{
    /// <summary>
    /// WebRC's sessions with a host behind a gateway on loopback, as a web front end drives them.
    /// </summary>
    public class WebRCLiveTests : IDisposable
    {
        private readonly Gateway gateway = new Gateway();
        private readonly WebRC rc;
        private readonly List<string> events = new List<string>();

        public WebRCLiveTests()
        {
            Initialize();
            rc = new WebRC("Tests", "127.0.0.1");
            rc.ConnectSucceeded += (s, e) => Log("connected");
            rc.InputControlChanged += (s, e) => Log("control " + e);
            rc.ClipboardStateChanged += (s, e) => Log("clipboard " + e);
            rc.ClipboardGotString += (s, e) => Log("got " + e);
            rc.BlankHostScreenChanged += (s, e) => Log("blank " + e);
            rc.HostServiceFeaturesChanged += (s, e) => Log("features " + e.VisualeffectsSupported + " " + e.VisualeffectsAllowed + " " + e.BlankscreenSupported);
        }

        public void Dispose()
        {
            rc.Close();
            gateway.Dispose();
        }

        private void Log(string e) { lock (events) events.Add(e); }
        private bool Saw(string e) { lock (events) return events.Contains(e); }

        /// <summary>
        /// The gateway admits the viewer and attaches the host; the host's screen starts.
        /// </summary>
        private Peer Connect(params byte[][] screen)
        {
            rc.ConnectToHostViaGateway("tcp", "127.0.0.1", gateway.Port, "host-1", "user", "pw", true, null, null, "Tester");
            Peer host = gateway.Accept();
            Assert.Equal("cRC2", host.Application);
            host.Send(AsfMessage.Connected, MediumType.None, w => { w.Write(7L); w.Write(Guid.Empty.ToByteArray()); });
            host.Read(AsfMessage.AppSinkAttached);
            host.Send(AsfMessage.AppSinkAttached, MediumType.None, w => w.Write("rev-cRC2"));
            BinaryReader target = host.Read(AsfMessage.ReqConnect).Reader();
            Assert.Equal(((byte)ItemNameType.SIGNON_KEY, "host-1"), (target.ReadByte(), target.ReadString()));
            foreach (AsfMessage m in new[] { AsfMessage.ReqStart, AsfMessage.SetPlayLimit, AsfMessage.SetPlayPosition, AsfMessage.ReqAppOptions })
                host.Read(m);
            host.Send(AsfMessage.MediumStart, MediumType.DISPLAY);
            host.Send(AsfMessage.ActualProtocol, MediumType.DISPLAY, w => w.Write((ushort)162));
            foreach (byte[] data in screen)
                host.Send(AsfMessage.Data, MediumType.DISPLAY, w => w.Write(data));
            Until.True(() => Saw("connected"), "connected");
            return host;
        }

        private void TakeControl(Peer host)
        {
            rc.TakeInputControl(true);
            Assert.True(host.Read(AsfMessage.ReqGrantControl).Reader().ReadBoolean());
            host.Send(AsfMessage.ControlId, MediumType.None, w => w.Write(7L));
            Until.True(() => Saw("control True"), "control taken");
        }

        private WebRC.EncodedUpdates NextUpdates()
        {
            WebRC.EncodedUpdates updates = null;
            Until.True(() => (updates = rc.GetEncodedUpdates(new TestEncoder())) != null && updates.Updates.Count > 0, "updates");
            return updates;
        }

        [Fact]
        public void ScreenParamsAskedBeforeAnyLayoutAreEmpty()
        {
            WebRC.ScreenParams screen = rc.GetScreenParams();
            Assert.Equal((Size.Empty, Rectangle.Empty, 0), (screen.ScreenSize, screen.ScreenRectangle, screen.Monitors.Count));
        }

        [Fact]
        public void TheHostsScreenIsAKeyFrameThenCachedImageAndMoveUpdates()
        {
            WebRC.ScreenParams screen = null;
            rc.ScreenParametersChanged += (s, e) => screen = e;
            Peer host = Connect(Bytes(ToSSP2007, Enable(400, 300), ClipRegion(new Rectangle(0, 0, 400, 300)), Jpeg(new Rectangle(0, 0, 400, 300), Color.Red),
                PointerShape(5, 10, 12), ScreenComplete));

            WebRC.EncodedUpdates key = NextUpdates();
            Assert.Equal(new Size(400, 300), screen.ScreenSize);
            Assert.True(key.KeyFrame);
            Assert.True(PixelOf(key.Updates.Single(), 200, 150).R > 200);
            Assert.Equal(new CursorPos(10, 12, false), rc.GetCursorPosition());
            Assert.Equal((5, (short)2), (rc.GetCursorShape().Id, rc.GetCursorShape().Shape.csWidth));

            // After the key frame: a bitmap, a move of the top left corner and a JPEG.
            byte[] green = JpegImage(16, 16, Color.Lime);
            host.Send(AsfMessage.Data, MediumType.DISPLAY, w => w.Write(Bytes(Hextile(new Point(4, 4), Color.Blue),
                MoveRect(new Point(0, 0), new Rectangle(20, 20, 16, 16)), Rect(3, new Rectangle(40, 0, 16, 16), green), ScreenComplete)));

            WebRC.EncodedUpdates diff = NextUpdates();
            Assert.False(diff.KeyFrame);
            Assert.Equal(3, diff.Updates.Count);
            Assert.True(PixelOf(diff.Updates[0], 1, 1).B > 200);
            Assert.Equal("move {X=0,Y=0} {X=20,Y=20,Width=16,Height=16}", Encoding.ASCII.GetString(diff.Updates[1]));
            Assert.Equal(green, diff.Updates[2]);

            // The surface got them all: a new key frame shows the moved red and the green.
            rc.RequestKeyFrame();
            byte[] frame = NextUpdates().Updates.Single();
            Assert.True(PixelOf(frame, 28, 28).R > 200 && PixelOf(frame, 48, 8).G > 200);
        }

        [Fact]
        public void AMonitorsViewMapsTheCursorAndTheInputToTheDesktop()
        {
            WebRC.ScreenParams screen = null;
            rc.ScreenParametersChanged += (s, e) => screen = e;
            Peer host = Connect(Bytes(ToSSP2007, Enable(1600, 600),
                ClipRegion(new Rectangle(0, 0, 1600, 600), new Rectangle(800, 0, 800, 600), new Rectangle(0, 0, 800, 600)), ScreenComplete));
            Until.True(() => screen != null, "screen");
            Assert.Equal(new[] { new Rectangle(0, 0, 800, 600), new Rectangle(800, 0, 800, 600) }, screen.Monitors);

            rc.SetView(2);
            host.Send(AsfMessage.Data, MediumType.DISPLAY, w => w.Write(Pointer(850, 10)));
            Until.True(() => rc.GetCursorPosition() == new CursorPos(50, 10, false), "cursor in the view");
            WebRC.EncodedUpdates key = NextUpdates();
            Assert.Equal((2, new Rectangle(800, 0, 800, 600), 4), (key.CurrentMonitor, key.CurrentRectangle, key.Updates.Count));

            // Without input control nothing is sent.
            rc.RequestBlankHostScreen(true);
            rc.OnMouseEvent(WebRC.MouseEventType.Down, WebRC.MouseButton.Left, 5, 6, 0, 1);
            TakeControl(host);
            host.Send(AsfMessage.ReqStart, MediumType.KEYBOARD_MOUSE, w => w.Write(1));
            host.Read(AsfMessage.MediumStart);
            host.Read(AsfMessage.SetCompression);
            rc.OnMouseEvent(WebRC.MouseEventType.Down, WebRC.MouseButton.Left, 5, 6, 0, 1);
            rc.OnKeyboardEvent(WebRC.KeyboardEventType.Up, 0x41, 0x1e);
            var compressed = new List<byte>();
            byte[] input = new byte[0];
            while (input.Length < 22)
            {
                compressed.AddRange(host.Read(AsfMessage.Data).Payload);
                input = Inflate(compressed.ToArray());
            }
            Assert.Equal(new byte[] { 18, 8, 0, 3, 0, 37, 3, 6, 0, 0, 0 }, input.Take(11));
            Assert.Equal(new byte[] { 17, 8, 0, 0x41 }, input.Skip(11).Take(4));

            rc.SetManageVisualEffects(false);
            Assert.Equal(0u, BitConverter.ToUInt32(AsfFrame.ReadOptions(host.Read(AsfMessage.ReqAppOptions).Reader()).Single().AppOptionData, 0));
            rc.RequestBlankHostScreen(true);
            Assert.True(host.Read(AsfMessage.CommandBlank).Reader().ReadBoolean());
            host.Send(AsfMessage.FyiAppOptions, MediumType.None, w => AsfFrame.WriteOptions(w, new[]
            {
                new APPOPTION { AppOptionId = (uint)NetSessionMgrDef.ApplicationOption.ConsoleBlankState, AppOptionData = BitConverter.GetBytes(1u) },
                new APPOPTION { AppOptionId = (uint)NetSessionMgrDef.ApplicationOption.ServiceFeatures, AppOptionData = BitConverter.GetBytes(0x0001000100000000ul) }
            }));
            Until.True(() => Saw("blank True") && Saw("features True True False"), "host options");
        }

        [Fact]
        public void ClipboardTextAndFilesGoThroughTheClipboardConnection()
        {
            Peer host = Connect(TextScreen("clipboard"));
            Peer clip = gateway.Accept();
            Assert.Equal("cCL", clip.Application);
            clip.Admit(ItemNameType.Proxyport, "host-1");
            Until.True(() => Saw("clipboard False"), "clipboard connected");
            TakeControl(host);
            Assert.True(clip.Read(AsfMessage.ClipboardEnable).Reader().ReadBoolean());
            Until.True(() => Saw("clipboard True"), "clipboard enabled");

            rc.SendClipboardString("a\nb").Wait(10000);
            Dictionary<string, byte[]> put = Formats(clip.Read(AsfMessage.ClipboardPut));
            Assert.Equal(Encoding.Unicode.GetBytes("a\r\nb\0"), put["13"]);
            Assert.Equal(Encoding.ASCII.GetBytes("a\r\nb\0"), put["1"]);

            var getting = rc.GetClipboardString();
            clip.Read(AsfMessage.ClipboardGetFormats);
            clip.Send(AsfMessage.ClipboardFormats, MediumType.None, w => { w.Write(1); w.Write((ushort)13); w.Write(""); w.Write(-1); w.Write(10u); });
            BinaryReader asked = clip.Read(AsfMessage.ClipboardGetData).Reader();
            Assert.Equal((13, -1), (asked.ReadUInt16(), asked.ReadInt32()));
            clip.Send(AsfMessage.ClipboardData, MediumType.None, w => w.Write(Encoding.Unicode.GetBytes("x\r\ny\0")));
            Assert.True(getting.Wait(10000));
            Assert.True(Saw("got x\ny"));

            rc.SendClipboardFile(new MemoryStream(Encoding.ASCII.GetBytes("hello")), "a.txt", 0x20).Wait(10000);
            Dictionary<string, byte[]> file = Formats(clip.Read(AsfMessage.ClipboardPut));
            Assert.Equal(new[] { "15", "FileContents", "FileGroupDescriptorW" }, file.Keys.OrderBy(k => k));
            Assert.Equal("a.txt", Encoding.Unicode.GetString(file["15"], 20, 10));
            Assert.Equal("hello", Encoding.ASCII.GetString(file["FileContents"]));
        }

        /// <summary>
        /// The formats sent, by name, or by number where they have none.
        /// </summary>
        private static Dictionary<string, byte[]> Formats(AsfFrame put)
        {
            BinaryReader r = put.Reader();
            var formats = new Dictionary<string, byte[]>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                ushort format = r.ReadUInt16();
                string name = r.ReadString();
                r.ReadInt32();
                formats[name == "" ? format.ToString() : name] = r.ReadBytes(r.ReadInt32());
            }
            return formats;
        }
    }

    public class WebRCRecordingTests
    {
        [Fact]
        public void ARecordingOnDiskIsPlayedAndItsTextScreenDrawnIntoTheKeyFrame()
        {
            Initialize();
            string file = Path.Combine(Path.GetTempPath(), "webrc-" + Guid.NewGuid().ToString("N") + ".rec");
            using (var recorder = new AsfRecordingWriter(File.Create(file)))
            {
                recorder.Write(0, AsfFrame.Create(AsfMessage.MediumStart, MediumType.DISPLAY));
                recorder.Write(0, new AsfFrame(AsfMessage.Data, MediumType.DISPLAY, TextScreen("HHHHHHHH HOST")));
                recorder.Close(1000);
            }
            var rc = new WebRC("Tests", "127.0.0.1");
            var states = new List<PlaybackState>();
            double length = 0;
            rc.PlaybackStateChanged += (s, e) => { lock (states) states.Add(e); };
            rc.PlaybackSessionLength += (s, e) => length = e;
            rc.ConnectToRecordingSessionOnDisk(file);

            WebRC.EncodedUpdates key = null;
            Until.True(() => (key = rc.GetEncodedUpdates(new TestEncoder())) != null, "key frame");
            Until.True(() => { lock (states) return states.Contains(PlaybackState.Stopped); }, "end of the recording");
            rc.Close();
            File.Delete(file);

            Assert.Equal(new[] { PlaybackState.Playing, PlaybackState.Stopped }, states.Take(2));
            Assert.Equal(1000, length);
            // 80x25 characters are more than one 400x300 tile wide and high.
            Assert.Equal((true, 4), (key.KeyFrame, key.Updates.Count));
            // The first row has grey letters on black, the rest of the screen is black.
            Assert.Contains(Enumerable.Range(0, 60), x => PixelOf(key.Updates[0], x, 8).R > 100);
            Assert.True(PixelOf(key.Updates[3], 10, 10).R < 30);
        }

        [Fact]
        public void AFrontEndThatReadsWhenToldGetsTheFirstScreenBeforeALaterOne()
        {
            Initialize();
            string file = Path.Combine(Path.GetTempPath(), "webrc-" + Guid.NewGuid().ToString("N") + ".rec");
            using (var recorder = new AsfRecordingWriter(File.Create(file)))
            {
                recorder.Write(0, AsfFrame.Create(AsfMessage.MediumStart, MediumType.DISPLAY));
                recorder.Write(0, new AsfFrame(AsfMessage.Data, MediumType.DISPLAY, TextScreen("HHHHHHHH FIRST")));
                recorder.Write(500, new AsfFrame(AsfMessage.Data, MediumType.DISPLAY, TextScreen("")));
                recorder.Close(1000);
            }
            var rc = new WebRC("Tests", "127.0.0.1");
            WebRC.EncodedUpdates key = null;
            rc.ImageUpdatesAvailable += (s, e) => key = key ?? rc.GetEncodedUpdates(new TestEncoder());
            rc.ConnectToRecordingSessionOnDisk(file);

            Until.True(() => key != null, "key frame when told");
            rc.Close();
            File.Delete(file);

            // The first screen's grey letters, not the later blank screen.
            Assert.True(key.KeyFrame);
            Assert.Contains(Enumerable.Range(0, 60), x => PixelOf(key.Updates[0], x, 8).R > 100);
        }
    }
}

namespace WebClientTests
{
    public class UpdatesOnGridTests
    {
        [Fact]
        public void ChangedAreasAreSnappedToTheGridAndMerged()
        {
            var grid = new UpdatesOnGrid(new Rectangle(0, 0, 100, 100), 32, 32);
            grid.AddRectangle(new Rectangle(1, 1, 2, 2));
            grid.AddRectangle(new Rectangle(1, 40, 2, 2));
            Assert.Equal(new[] { new Rectangle(0, 0, 32, 64) }, grid.GetUpdatedRectangles());

            // Past ten areas the marked cells are merged, with the last cell cut at the edge.
            for (int i = 0; i < 10; i++)
                grid.AddRectangle(new Rectangle(i, i, 2, 2));
            grid.AddRectangle(new Rectangle(97, 5, 2, 2));
            Assert.Equal(new[] { new Rectangle(0, 0, 32, 32), new Rectangle(96, 0, 4, 32) }, grid.GetUpdatedRectangles());
            Assert.Null(grid.GetUpdatedRectangles());
        }

        [Fact]
        public void AnAreaReachingFarLeftOfTheGridMarksOnlyItsOwnRow()
        {
            var grid = new UpdatesOnGrid(new Rectangle(0, 0, 100, 100), 32, 32);
            for (int i = 0; i < 11; i++)
                grid.AddRectangle(new Rectangle(-40, 40, 50, 2));
            Assert.Equal(new[] { new Rectangle(0, 32, 32, 32) }, grid.GetUpdatedRectangles());
        }
    }
}
