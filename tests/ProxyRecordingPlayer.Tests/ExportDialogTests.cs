using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AxPRXENC2Lib;
using AxPRXENCLib;
using Castle.DynamicProxy;
using HarmonyLib;
using Xunit;

// Windows Forms under Mono takes its windows and posted callbacks on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProxyRecordingPlayer.Tests
{
    /// <summary>
    /// The export dialog as the player drives it. Mono's AxHost hosts no control (Visible,
    /// CreateHandle and GetOcx throw), so the patches below do what the Windows host does at
    /// EndInit, attach the control's object to its wrapper, with a recorder of the calls in place
    /// of the native encoder; the encoder's callbacks come through each wrapper's sink.
    /// </summary>
    public class ExportDialogTests
    {
        static readonly List<string> Calls = new List<string>();
        static readonly ProxyGenerator Generator = new ProxyGenerator();
        static Exception StartFailure;

        class Encoder : IInterceptor
        {
            readonly string name;
            public Encoder(string name) { this.name = name; }
            public void Intercept(IInvocation call)
            {
                if (call.Method.Name == "set_appname")
                    return;
                Calls.Add(name + " " + call.Method.Name + " " + string.Join(",", call.Arguments));
                if (call.Method.Name == "StartEncoding" && StartFailure != null)
                    throw StartFailure;
            }
        }

        static ExportDialogTests()
        {
            // An exception in a message handler is noted among the calls, not shown in a modal report.
            Application.ThreadException += (s, e) => Calls.Add("exception " + e.Exception.Message);
            var harmony = new Harmony("ProxyRecordingPlayer.Tests");
            harmony.Patch(AccessTools.Method(typeof(AxHost), "SetVisibleCore"), new HarmonyMethod(typeof(ExportDialogTests), nameof(Skip)));
            harmony.Patch(AccessTools.Method(typeof(AxHost), "CreateHandle"), new HarmonyMethod(typeof(ExportDialogTests), nameof(Skip)));
            harmony.Patch(AccessTools.Method(typeof(AxHost), nameof(AxHost.EndInit)), postfix: new HarmonyMethod(typeof(ExportDialogTests), nameof(Attach)));
            harmony.Patch(AccessTools.Method(typeof(AxHost), nameof(AxHost.GetOcx)), new HarmonyMethod(typeof(ExportDialogTests), nameof(Ocx)));
        }
        static bool Skip() => false;
        static void Attach(AxHost __instance) => AccessTools.Method(typeof(AxHost), "AttachInterfaces").Invoke(__instance, null);
        static bool Ocx(AxHost __instance, ref object __result)
        {
            __result = __instance is AxProxyEncoder2
                ? Generator.CreateInterfaceProxyWithoutTarget(typeof(PRXENC2Lib.IProxyEncoder2), new Encoder("mp4"))
                : Generator.CreateInterfaceProxyWithoutTarget(typeof(PRXENCLib.IProxyEncoder), new Encoder("prx"));
            return false;
        }

        static ExportDialog NewDialog()
        {
            Calls.Clear();
            StartFailure = null;
            var dialog = new ExportDialog();
            dialog.ExportDialogClosed += () => Calls.Add("closed");
            return dialog;
        }

        /// <summary>The setters end with user32's HideCaret, which has no entry under Mono.</summary>
        static void Set(Action setter)
        {
            try { setter(); } catch (EntryPointNotFoundException) { }
        }

        static string Status(ExportDialog dialog) => dialog.Controls["labelStatus"].Text;

        static void PumpUntil(Func<bool> done)
        {
            for (var until = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < until; Thread.Sleep(10))
                Application.DoEvents();
        }

        /// <summary>Serves one answer on this machine; returns its URL.</summary>
        static string ServeOnce(HttpListener listener, int status, byte[] body)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            return "http://127.0.0.1:" + port + "/talk.wav";
        }

        [Fact]
        public void Mp4OutputIsEncodedByTheMp4EncoderThroughToCompletion()
        {
            using (var dialog = NewDialog())
            {
                Set(() => dialog.SetOutputFile("/tmp/out.MP4"));
                Set(() => dialog.SetVideoFromURL("http://gateway/rec/session.prx"));
                dialog.Show();
                var sink = new AxProxyEncoder2EventMulticaster(dialog.Controls.OfType<AxProxyEncoder2>().Single());
                sink.onEncodeStart(120000);
                sink.onEncodeProgress(30000);
                Assert.Equal("25% of session.prx", dialog.Text);
                sink.onEncodeComplete(120000);

                Assert.Equal(new[] { "mp4 SetOutputVideoFile /tmp/out.MP4", "mp4 SetInputRecordingFileURL http://gateway/rec/session.prx,,",
                    "mp4 StartEncoding " }, Calls);
                Assert.Equal("Conversion completed successfully.", Status(dialog));
                dialog.Close();
                Assert.Equal("closed", Calls.Last());
            }
        }

        [Fact]
        public void OtherOutputIsEncodedWithTheExportProfileWrittenOnceToDocuments()
        {
            string profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ExportRecordingClickOnce.prx");
            byte[] before = File.Exists(profile) ? File.ReadAllBytes(profile) : null;
            try
            {
                File.Delete(profile);
                for (int run = 0; run < 2; run++)
                    using (var dialog = NewDialog())
                    {
                        Set(() => dialog.SetOutputFile("/tmp/out.wmv"));
                        Set(() => dialog.SetVideoFromURL("/recordings/session.prx"));
                        dialog.Show();
                        Assert.Equal(new[] { "prx SetOutputVideoFile /tmp/out.wmv", "prx SetInputRecordingFileURL /recordings/session.prx,,",
                            "prx SetInputProfileFile " + profile, "prx StartEncoding " }, Calls);
                        if (run == 0)
                        {
                            var resources = new ResourceManager("ProxyRecordingPlayer.Properties.Resources", typeof(ExportDialog).Assembly);
                            Assert.Equal((byte[])resources.GetObject("ExportRecording"), File.ReadAllBytes(profile));
                            File.WriteAllText(profile, "edited by the user");
                        }
                    }
                Assert.Equal("edited by the user", File.ReadAllText(profile));
            }
            finally
            {
                File.Delete(profile);
                if (before != null)
                    File.WriteAllBytes(profile, before);
            }
        }

        [Fact]
        public void LocalAudioGoesStraightToTheEncoderWithItsStartInMilliseconds()
        {
            using (var dialog = NewDialog())
            {
                Set(() => dialog.SetOutputFile("/tmp/out.mp4"));
                dialog.SetAudio("/tmp/talk.wav", 5);
                Assert.Equal(new[] { "mp4 SetOutputVideoFile /tmp/out.mp4", "mp4 SetInputAudioFile /tmp/talk.wav", "mp4 SetInputAudioOffset 5000" }, Calls);
                dialog.Show();
                Assert.Equal("mp4 StartEncoding ", Calls.Last());
            }
        }

        [Fact]
        public void WebAudioIsDownloadedBeforeEncodingAndItsCopyRemovedWhenTheDialogCloses()
        {
            var listener = new HttpListener();
            using (var dialog = NewDialog())
            try
            {
                string url = ServeOnce(listener, 200, new byte[] { 1, 2, 3 });
                Set(() => dialog.SetOutputFile("/tmp/out.mp4"));
                dialog.SetAudio(url, 3);
                Assert.Equal(new[] { "mp4 SetOutputVideoFile /tmp/out.mp4" }, Calls);
                dialog.Show();
                PumpUntil(() => Calls.Contains("mp4 StartEncoding "));

                string copy = Calls[1].Substring("mp4 SetInputAudioFile ".Length);
                Assert.Equal(new[] { "mp4 SetOutputVideoFile /tmp/out.mp4", "mp4 SetInputAudioFile " + copy, "mp4 SetInputAudioOffset 3000",
                    "mp4 StartEncoding " }, Calls);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy));

                // Cancel while encoding cancels the encoder; the dialog closes when it reports back.
                dialog.CloseExportDialog();
                Assert.Equal("mp4 CancelEncoding ", Calls.Last());
                new AxProxyEncoder2EventMulticaster(dialog.Controls.OfType<AxProxyEncoder2>().Single()).onEncodeError(unchecked((int)0x80004004));
                Assert.Equal("closed", Calls.Last());
                Assert.False(File.Exists(copy));
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void ClosingTheWindowWhileEncodingWaitsForTheCancelledEncoder()
        {
            using (var dialog = NewDialog())
            {
                Set(() => dialog.SetOutputFile("/tmp/out.mp4"));
                dialog.Show();
                dialog.Close();
                Assert.Equal("mp4 CancelEncoding ", Calls.Last());
                Assert.True(dialog.Visible);

                new AxProxyEncoder2EventMulticaster(dialog.Controls.OfType<AxProxyEncoder2>().Single()).onEncodeError(unchecked((int)0x80004004));
                Assert.Equal("closed", Calls.Last());
            }
        }

        [Fact]
        public void AFailedAudioDownloadEndsTheExportUnencoded()
        {
            var listener = new HttpListener();
            using (var dialog = NewDialog())
            try
            {
                Set(() => dialog.SetOutputFile("/tmp/out.mp4"));
                dialog.SetAudio(ServeOnce(listener, 404, new byte[0]), 0);
                dialog.Show();
                PumpUntil(() => Status(dialog).StartsWith("Audio download failed"));

                Assert.StartsWith("Audio download failed. Error: ", Status(dialog));
                Assert.Equal("Conversion failed", dialog.Text);
                Assert.Equal(new[] { "mp4 SetOutputVideoFile /tmp/out.mp4" }, Calls);
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void AnEncoderThatFailsToStartIsReportedWithTheSystemsTextForItsCode()
        {
            using (var dialog = NewDialog())
            {
                Set(() => dialog.SetOutputFile("/tmp/out.mp4"));
                StartFailure = new COMException("refused", unchecked((int)0x80070002));
                dialog.Show();
                Assert.Equal("Conversion Error: " + new Win32Exception(2).Message + ".", Status(dialog));
            }
        }
    }
}
