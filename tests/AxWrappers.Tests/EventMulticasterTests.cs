using System.Collections.Generic;
using Xunit;

namespace AxWrappers.Tests
{
    /// <summary>
    /// The control's callbacks reach the wrappers' on* events through each wrapper's sink; the
    /// control itself cannot be hosted here, so the sink is called as the connection point would.
    /// </summary>
    public class EventMulticasterTests
    {
        [Fact]
        public void ViewerSinkRaisesEachEventWithItsArguments()
        {
            using (var viewer = new AxProxyCtlLib.AxProxyViewer())
            {
                var got = new List<string>();
                void Log(object sender, string what) => got.Add((ReferenceEquals(sender, viewer) ? "" : "wrong sender ") + what);
                viewer.onConnectSucceeded += (s, e) => Log(s, "succeeded");
                viewer.onConnectFailed += (s, e) => Log(s, "failed " + e.hr);
                viewer.onDisconnect += (s, e) => Log(s, "disconnect " + e.hrResult);
                viewer.onHostModeSwitch += (s, e) => Log(s, "modeswitch");
                viewer.onHostMessage += (s, e) => Log(s, "message " + e.nInfo + " " + e.bstrMessage);
                viewer.onClearHostMessage += (s, e) => Log(s, "clearmessage");
                viewer.onMarkComplete += (s, e) => Log(s, $"mark {e.x1} {e.y1} {e.x2} {e.y2}");
                viewer.onCancelMarkMode += (s, e) => Log(s, "cancelmark");
                viewer.onSeekComplete += (s, e) => Log(s, "seek " + e.dPosition);
                viewer.onPlaybackProgress += (s, e) => Log(s, "playback " + e.dPosition);
                viewer.onEndOfSession += (s, e) => Log(s, "end");
                viewer.onInputControlChanged += (s, e) => Log(s, "input");
                viewer.onNewPalette += (s, e) => Log(s, "palette " + e.varPalette);
                viewer.onConnectProgress += (s, e) => Log(s, "progress " + e.nProgress);
                viewer.onConnectClipboard += (s, e) => Log(s, "clipconnect");
                viewer.onDisconnectClipboard += (s, e) => Log(s, "clipdisconnect");
                viewer.onClipboardResult += (s, e) => Log(s, "clipresult " + e.hrResult);
                viewer.onClipboardBusy += (s, e) => Log(s, "clipbusy " + e.bBusy);
                viewer.onFeaturesAllowed += (s, e) => Log(s, "features " + e.lFeatures);

                var sink = new AxProxyCtlLib.AxProxyViewerEventMulticaster(viewer);
                sink.onConnectSucceeded(); sink.onConnectFailed(-5); sink.onDisconnect(7); sink.onHostModeSwitch();
                sink.onHostMessage(2, "wait"); sink.onClearHostMessage(); sink.onMarkComplete(1, 2, 3, 4); sink.onCancelMarkMode();
                sink.onSeekComplete(15); sink.onPlaybackProgress(25); sink.onEndOfSession(); sink.onInputControlChanged();
                sink.onNewPalette("p"); sink.onConnectProgress(3999); sink.onConnectClipboard(); sink.onDisconnectClipboard();
                sink.onClipboardResult(8); sink.onClipboardBusy(1); sink.onFeaturesAllowed(9);

                Assert.Equal(new[] { "succeeded", "failed -5", "disconnect 7", "modeswitch", "message 2 wait", "clearmessage",
                    "mark 1 2 3 4", "cancelmark", "seek 15", "playback 25", "end", "input", "palette p", "progress 3999",
                    "clipconnect", "clipdisconnect", "clipresult 8", "clipbusy 1", "features 9" }, got);
            }
        }

        [Fact]
        public void EncoderSinkRaisesProgressAndErrorWithTheEncoderAsSender()
        {
            using (var encoder = new AxPRXENCLib.AxProxyEncoder())
            {
                object sender = null; int time = 0, error = 0;
                encoder.onEncodeProgress += (s, e) => { sender = s; time = e.ulTime; };
                encoder.onEncodeError += (s, e) => error = e.lErrorID;
                var sink = new AxPRXENCLib.AxProxyEncoderEventMulticaster(encoder);
                sink.onEncodeProgress(30000);
                sink.onEncodeError(42);
                Assert.Same(encoder, sender);
                Assert.Equal(30000, time);
                Assert.Equal(42, error);
            }
        }

        [Fact]
        public void Encoder2SinkReachesOnlyTheHandlersStillSubscribed()
        {
            using (var encoder = new AxPRXENC2Lib.AxProxyEncoder2())
            {
                var got = new List<int>();
                AxPRXENC2Lib._ProxyEncoder2Events_onEncodeStartEventHandler first = (s, e) => got.Add(e.ulLength);
                encoder.onEncodeStart += first;
                encoder.onEncodeStart += (s, e) => got.Add(-e.ulLength);
                var sink = new AxPRXENC2Lib.AxProxyEncoder2EventMulticaster(encoder);
                sink.onEncodeStart(120000);
                encoder.onEncodeStart -= first;
                sink.onEncodeStart(5);
                Assert.Equal(new[] { 120000, -120000, -5 }, got);
            }
        }

        [Fact]
        public void SpeakerSinkReachesOnlyTheHandlersStillSubscribed()
        {
            using (var speaker = new AxPRXSPEAKERLib.AxProxySpeaker())
            {
                var got = new List<string>();
                System.EventHandler muted = (s, e) => got.Add("muted");
                speaker.onSpeakerMuted += muted;
                speaker.onExchangeIDs += (s, e) => got.Add(ReferenceEquals(s, speaker) ? e.bstrControlID : "wrong sender");
                var sink = new AxPRXSPEAKERLib.AxProxySpeakerEventMulticaster(speaker);
                sink.onSpeakerMuted();
                sink.onExchangeIDs("ctl-1");
                speaker.onSpeakerMuted -= muted;
                sink.onSpeakerMuted();
                Assert.Equal(new[] { "muted", "ctl-1" }, got);
            }
        }
    }
}
