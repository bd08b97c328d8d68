// Plays a recording from disk into the remote control for the web (039's WebRC), which decodes it
// with the remote control client (032) over the disk transport (005), as a web front end's host
// does: it sets up the process, connects, takes the first key frame of a complete screen (its tiles as
// JPEG, from the example's encoder, which plays the front end's part) and writes it to
// keyframe-N.jpg in the current folder, then plays to the end. Without an argument it first
// writes a short demo recording (a 40x12 text screen a second, one tile) with the gateway's
// recorder (stand-in).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Proxy.Mono.AppLogs;
using Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.WebApps.ClientSDK.WebRC;

string path = args.Length > 0 ? args[0] : WriteDemoRecording();
Console.WriteLine("Recording: " + path);

WebRCCommon.Initialize(new PrxPlatformInfoNETSDK(), new LogConfig { level = Proxy.Mono.Utility.PrxLog.LogLevel.Info }, Guid.NewGuid());
var rc = new WebRC("RecordingPlayerExample", "127.0.0.1");
var ended = new ManualResetEventSlim();
WebRC.EncodedUpdates keyFrame = null;
rc.ScreenParametersChanged += (s, e) => Console.WriteLine("Screen {0}x{1}, {2} monitor(s)", e.ScreenSize.Width, e.ScreenSize.Height, e.Monitors.Count);
rc.ImageUpdatesAvailable += (s, e) => keyFrame = keyFrame ?? rc.GetEncodedUpdates(new JpegTiles());
rc.PlaybackStateChanged += (s, state) =>
{
    Console.WriteLine("Playback: " + state);
    if (state == PlaybackState.Stopped || state == PlaybackState.NoConnection)
        ended.Set();
};
rc.ConnectionError += (s, e) => { Console.WriteLine("Cannot open: " + e.ErrorMessage); ended.Set(); };
rc.GeneralFailureError += (s, e) => { Console.WriteLine("Failed: " + e.ErrorMessage); ended.Set(); };
rc.ConnectToRecordingSessionOnDisk(path);
ended.Wait(TimeSpan.FromMinutes(10));
for (int i = 0; keyFrame == null && i < 50; i++)
{
    keyFrame = rc.GetEncodedUpdates(new JpegTiles());
    Thread.Sleep(100);
}
Console.WriteLine("Length: {0} ms", rc.GetRecordingSessionLength());
rc.Close();

if (keyFrame == null)
{
    Console.WriteLine("No screen was complete.");
    return 1;
}
for (int n = 0; n < keyFrame.Updates.Count; n++)
{
    File.WriteAllBytes("keyframe-" + n + ".jpg", keyFrame.Updates[n]);
    Console.WriteLine("Key frame of {0}: keyframe-{1}.jpg, {2} bytes", keyFrame.CurrentRectangle, n, keyFrame.Updates[n].Length);
}
return 0;

static string WriteDemoRecording()
{
    string file = Path.Combine(Path.GetTempPath(), "demo-recording.rec");
    using var stream = File.Create(file);
    using var recorder = new AsfRecordingWriter(stream);
    recorder.Write(0, AsfFrame.Create(AsfMessage.MediumStart, MediumType.DISPLAY));
    for (uint second = 0; second < 4; second++)
    {
        var screen = new List<byte> { 240, 0x0d, 40, 12, 0, 0, 0 };
        foreach (char c in ("Recorded host screen, second " + second).PadRight(40))
            screen.AddRange(new[] { (byte)c, (byte)7 });
        screen.Add(3);
        recorder.Write(second * 1000, new AsfFrame(AsfMessage.Data, MediumType.DISPLAY, screen.ToArray()));
    }
    recorder.Close(4000);
    return file;
}

/// <summary>
/// The front end's encoding: each part of the screen as a JPEG image.
/// </summary>
class JpegTiles : IImageEncoder
{
    private static readonly JpegCodecInfo Jpeg = new JpegCodecInfo(80);

    public byte[] EncodeImage(Rectangle rect, Rectangle viewRectangle, IEncodingWebSurface surface) { return surface.Encode(rect, Jpeg); }

    public byte[] EncodeMoveRect(Point from, Rectangle to, Rectangle viewRectangle) { return new byte[0]; }
}
