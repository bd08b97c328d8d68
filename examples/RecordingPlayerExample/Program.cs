// Plays a recording from disk with the remote control client (032) and the disk transport (005),
// as a viewer program does: it registers the disk transport, sets a display and connects.
// Without an argument it first writes a short demo recording with the gateway's recorder
// (stand-in). The product's display surface is 039's WebRC, which comes with issue 039; until then
// the console surface below only reports what reaches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Proxy.Mono.ClientSDK.PrxRC;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.TransportDisk;

string path = args.Length > 0 ? args[0] : WriteDemoRecording();
Console.WriteLine("Recording: " + path);
Console.WriteLine("The display surface (039's WebRC) comes with issue 039; this console surface reports what reaches it.");

TransportDiskReader.Initialize();
var ended = new ManualResetEventSlim();
var rc = new RemoteControlApplication { Display = new ConsoleSurface() };
rc.PlaybackStateChanged += (s, e) =>
{
    Console.WriteLine("Playback: " + e.PlaybackState);
    if (e.PlaybackState == PlaybackStateEnum.Stopped || e.PlaybackState == PlaybackStateEnum.NoConnection)
        ended.Set();
};
rc.ConnectFailed += (s, e) => { Console.WriteLine("Cannot open: " + e.Exception.Message); ended.Set(); };
rc.GeneralFailureError += (s, e) => { Console.WriteLine("Failed: " + e.Exception.Message); ended.Set(); };
rc.ConnectToRecordingSessionOnDisk(path);
ended.Wait(TimeSpan.FromMinutes(10));
Console.WriteLine("Length: {0} ms, position: {1:0.0} s", rc.RecordingSessionLength, rc.PlaybackPosition);
rc.Close();

static string WriteDemoRecording()
{
    string file = Path.Combine(Path.GetTempPath(), "demo-recording.rec");
    using var stream = File.Create(file);
    using var recorder = new AsfRecordingWriter(stream);
    recorder.Write(0, AsfFrame.Create(AsfMessage.MediumStart, MediumType.DISPLAY));
    for (uint second = 0; second < 4; second++)
    {
        var screen = new List<byte> { 240, 0x0d, 80, 25, 0, 0, 0 };
        foreach (char c in ("Recorded host screen, second " + second).PadRight(80))
            screen.AddRange(new[] { (byte)c, (byte)7 });
        screen.Add(3);
        recorder.Write(second * 1000, new AsfFrame(AsfMessage.Data, MediumType.DISPLAY, screen.ToArray()));
    }
    recorder.Close(4000);
    return file;
}

/// <summary>
/// Reports what the decoders hand to the display.
/// </summary>
class ConsoleSurface : PrxGraphicsDisplay
{
    private int columns;

    public void SetTextMode(int rows, int columns) { this.columns = columns; Console.WriteLine("Text mode {0}x{1}", columns, rows); }
    public void SetTextScreenData(CHARATTR[] data)
    {
        var row = new StringBuilder();
        for (int i = 0; i < columns && i < data.Length; i++)
            row.Append((char)data[i].ch);
        Console.WriteLine("Screen: " + row.ToString().TrimEnd());
    }
    public void SetGraphicsMode(int width, int height, int bytesPerPixel) { Console.WriteLine("Graphics mode {0}x{1}, {2} bytes per pixel", width, height, bytesPerPixel); }
    public BitmapFormatEnum GetBitmapFormat(int bytesPerPixel) { return bytesPerPixel == 2 ? BitmapFormatEnum.RGB16Bit : bytesPerPixel == 3 ? BitmapFormatEnum.RGB24Bit : BitmapFormatEnum.RGB32Bit; }
    public void SetDisplayJPEG(byte[] data, SSP2007Protocol.RECT rect) { Console.WriteLine("JPEG {0}x{1}", rect.Width, rect.Height); }
    public void SetDisplayBitmap(byte[] data, SSP2007Protocol.RECT rect, BitmapFormatEnum format) { Console.WriteLine("Bitmap {0}x{1}", rect.Width, rect.Height); }
    public void SetDesktopClipRegion(SSP2007Protocol.RECT bounds, List<SSP2007Protocol.RECT> rects) { }
    public void DefineCursor(int id, SSP2007Protocol.CURSORSHAPE16 shape, bool alpha, int version) { }
    public void SetCurrentCursor(int id) { }
    public void MoveCursor(int x, int y, bool sameAsMaster) { }
    public void SetCaretPosition(SSP2007Protocol.RECT caret) { }
    public void MoveRect(SSP2007Protocol.POINT from, SSP2007Protocol.RECT to) { }
    public void Render() { }
    public void DisableRender() { }
    public void EnableRender() { }
    public void ScreenComplete() { }
}
