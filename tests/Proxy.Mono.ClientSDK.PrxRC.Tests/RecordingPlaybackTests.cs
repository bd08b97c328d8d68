using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.TransportDisk;
using Proxy.Mono.Transport.TransportTCP;
using Xunit;

namespace Proxy.Mono.ClientSDK.PrxRC.Tests
{
    /// <summary>
    /// Playback of recordings that the gateway's recorder wrote, from disk and through a gateway.
    /// </summary>
    public class RecordingPlaybackTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "prxrc-" + Guid.NewGuid().ToString("N") + ".rec");
        private readonly TestDisplay display = new TestDisplay();
        private readonly RemoteControlApplication rc = new RemoteControlApplication();
        private readonly List<PlaybackStateEnum> states = new List<PlaybackStateEnum>();
        private double progress;
        private bool seekComplete;

        public RecordingPlaybackTests()
        {
            TransportDiskReader.Initialize();
            rc.Display = display;
            rc.PlaybackStateChanged += (s, e) => { lock (states) states.Add(e.PlaybackState); };
            rc.PlaybackProgress += (s, e) => progress = e.Position;
            rc.SeekComplete += (s, e) => seekComplete = true;
        }

        public void Dispose()
        {
            rc.Close();
            File.Delete(path);
        }

        private PlaybackStateEnum? State
        {
            get { lock (states) return states.Count == 0 ? (PlaybackStateEnum?)null : states.Last(); }
        }

        /// <summary>
        /// A text screen "T=ms" every half second up to the length, the display medium starting
        /// anew (zlib-compressed) at each given time.
        /// </summary>
        private void Record(uint length, params uint[] starts)
        {
            using (var file = File.Create(path))
            using (var recorder = new AsfRecordingWriter(file))
            {
                Deflater deflater = null;
                for (uint t = 0; t < length; t += 500)
                {
                    byte[] screen = Host.TextScreen("T=" + t);
                    if (starts.Contains(t))
                    {
                        deflater = new Deflater();
                        recorder.Write(t, AsfFrame.Create(AsfMessage.MediumStart, MediumType.DISPLAY));
                        recorder.Write(t, AsfFrame.Create(AsfMessage.SetCompression, MediumType.DISPLAY, w => { w.Write((byte)CompressionType.ZLIB); w.Write(9u); }));
                    }
                    byte[] data = deflater.Next(screen);
                    recorder.Write(t, AsfFrame.Create(AsfMessage.Data, MediumType.DISPLAY, w => w.Write(data)));
                }
                recorder.Close(length);
            }
        }

        private static void Pipe(Stream from, Stream to)
        {
            Task.Run(() =>
            {
                byte[] buffer = new byte[4096];
                int n;
                try
                {
                    while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                        to.Write(buffer, 0, n);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            });
        }

        [Fact]
        public void ARecordingOnDiskPlaysAtItsPaceToTheEnd()
        {
            Record(1500, 0);
            var clock = Stopwatch.StartNew();
            rc.ConnectToRecordingSessionOnDisk(path);

            Until.True(() => State == PlaybackStateEnum.Stopped, "end of the recording");
            Assert.True(clock.ElapsedMilliseconds >= 900, "played too fast: " + clock.ElapsedMilliseconds);
            Assert.Equal(new[] { "T=0", "T=500", "T=1000" }, display.Texts);
            Assert.Equal(1500u, rc.RecordingSessionLength);
            Assert.Equal(new[] { PlaybackStateEnum.Playing, PlaybackStateEnum.Stopped }, states);
        }

        [Fact]
        public void PauseResumeAndSeekControlPlayback()
        {
            Record(8000, 0, 4000);
            rc.ConnectToRecordingSessionOnDisk(path);
            Until.True(() => display.Texts.Length > 0, "first screen");

            rc.Pause();
            Assert.Equal(PlaybackStateEnum.Paused, State);
            int shown = display.Texts.Length;
            Task.Delay(1200).Wait();
            Assert.InRange(display.Texts.Length, shown, shown + 1);

            rc.Seek(5);
            Until.True(() => seekComplete && progress == 5.0, "seek complete");
            Until.True(() => display.Texts.Last() == "T=4500", "screen of the seek position");
            Assert.False(display.RenderDisabled);
            Assert.Equal(PlaybackStateEnum.Paused, State);

            rc.Resume();
            Assert.Equal(PlaybackStateEnum.Playing, State);
            Until.True(() => display.Texts.Last() == "T=6000", "playing on");
            Assert.InRange(rc.PlaybackPosition, 5.0, 8.0);
            Assert.Contains(PlaybackStateEnum.Seeking, states);
        }

        [Fact]
        public void HigherSpeedEndsSoonerAndResumeRestartsFromTheBeginning()
        {
            Record(4000, 0);
            rc.ChangePlaybackSpeed(8);
            var clock = Stopwatch.StartNew();
            rc.ConnectToRecordingSessionOnDisk(path);

            Until.True(() => State == PlaybackStateEnum.Stopped, "end of the recording");
            Assert.True(clock.ElapsedMilliseconds < 3000, "played too slowly: " + clock.ElapsedMilliseconds);
            Until.True(() => display.Texts.Last() == "T=3500", "last screen");

            int shown = display.Texts.Length;
            rc.Resume();
            Until.True(() => display.Texts.Skip(shown).Contains("T=0"), "played again");
            Assert.Equal(PlaybackStateEnum.Playing, states[2]);
        }

        [Fact]
        public void ARecordingPlayedAgainAfterADisconnectReportsItsPlaybackAgain()
        {
            Record(1000, 0);
            rc.ConnectToRecordingSessionOnDisk(path);
            Until.True(() => State == PlaybackStateEnum.Stopped, "end of the first play");
            rc.Close();
            Until.True(() => State == PlaybackStateEnum.NoConnection, "disconnected");

            progress = 0;
            rc.ConnectToRecordingSessionOnDisk(path);
            Until.True(() => State == PlaybackStateEnum.Playing && progress > 0, "playing again");
        }

        [Fact]
        public void ARecordingPlaysThroughTheGateway()
        {
            Record(1000, 0);
            TransportTCP.Initialize();
            using (var gateway = new TestGateway())
            {
                rc.ConnectToRecordingSessionViaGateway("tcp", "127.0.0.1", gateway.Port, "session-1", "user", "secret");
                // The gateway plays the recording that the session key names.
                byte[] connect = gateway.Accept().ToArray();
                var reader = new TransportDiskReader();
                reader.OpenAsync(TransportProtocols.VodNet, path, 0, null).Wait();
                Stream recording = reader.GetStream();
                recording.Write(connect, 0, connect.Length);
                Pipe(recording, gateway.Stream);
                Pipe(gateway.Stream, recording);

                Until.True(() => State == PlaybackStateEnum.Stopped, "end of the recording");
                Assert.Equal(new[] { "T=0", "T=500" }, display.Texts);
                rc.Close();
                reader.Close();
                reader.Dispose();
            }
        }
    }
}
