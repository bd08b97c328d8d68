using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zlib;
using Proxy.Mono.ClientSDK.PrxRC;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Xunit;

namespace Proxy.Mono.ClientSDK.PrxRC.Tests
{
    /// <summary>
    /// The tests' display: it keeps what the decoders hand it.
    /// </summary>
    public class TestDisplay : PrxGraphicsDisplay
    {
        private readonly List<string> texts = new List<string>();
        private CHARATTR[] screen = new CHARATTR[0];

        public int Rows, Columns, Width, Height, BytesPerPixel, Screens, Renders;
        public bool RenderDisabled;
        public byte[] Bitmap, Jpeg;
        public SSP2007Protocol.RECT Rect;
        public BitmapFormatEnum Format;

        /// <summary>
        /// The first row of every text screen shown, in order.
        /// </summary>
        public string[] Texts { get { lock (texts) return texts.ToArray(); } }

        public string Row(int row)
        {
            lock (texts)
                return new string(screen.Skip(row * Columns).Take(Columns).Select(c => (char)c.ch).ToArray()).TrimEnd('\0', ' ');
        }

        public void SetTextMode(int rows, int columns) { Rows = rows; Columns = columns; }

        public void SetTextScreenData(CHARATTR[] data)
        {
            lock (texts)
            {
                screen = (CHARATTR[])data.Clone();
                texts.Add(Row(0));
            }
        }

        public void SetGraphicsMode(int width, int height, int bytesPerPixel) { Width = width; Height = height; BytesPerPixel = bytesPerPixel; }
        public BitmapFormatEnum GetBitmapFormat(int bytesPerPixel) { return bytesPerPixel == 2 ? BitmapFormatEnum.RGB16Bit : bytesPerPixel == 3 ? BitmapFormatEnum.RGB24Bit : BitmapFormatEnum.RGB32Bit; }
        public void SetDisplayJPEG(byte[] data, SSP2007Protocol.RECT rect) { Jpeg = data; Rect = rect; }
        public void SetDisplayBitmap(byte[] data, SSP2007Protocol.RECT rect, BitmapFormatEnum format) { Bitmap = (byte[])data.Clone(); Rect = rect; Format = format; }
        public void SetDesktopClipRegion(SSP2007Protocol.RECT bounds, List<SSP2007Protocol.RECT> rects) { }
        public void DefineCursor(int id, SSP2007Protocol.CURSORSHAPE16 shape, bool alpha, int version) { }
        public void SetCurrentCursor(int id) { }
        public void MoveCursor(int x, int y, bool sameAsMaster) { }
        public void SetCaretPosition(SSP2007Protocol.RECT caret) { }
        public void MoveRect(SSP2007Protocol.POINT from, SSP2007Protocol.RECT to) { }
        public void Render() { Interlocked.Increment(ref Renders); }
        public void DisableRender() { RenderDisabled = true; }
        public void EnableRender() { RenderDisabled = false; }
        public void ScreenComplete() { Interlocked.Increment(ref Screens); }
    }

    /// <summary>
    /// Host screen data as the host sends it: DOS text commands and SSP2007 messages.
    /// </summary>
    public static class Host
    {
        public static byte[] Bytes(params object[] parts)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (object part in parts)
            {
                switch (part)
                {
                    case byte[] b: w.Write(b); break;
                    case int i: w.Write((byte)i); break;
                    case uint u: w.Write(u); break;
                    case ushort s: w.Write(s); break;
                }
            }
            return ms.ToArray();
        }

        public static byte[] TextMode(int columns, int rows) { return Bytes(240, 0x0d, columns, rows, 0); }

        public static byte[] TextRow(int row, string text, int columns = 80)
        {
            byte[] cells = new byte[columns * 2];
            for (int i = 0; i < text.Length; i++)
            {
                cells[i * 2] = (byte)text[i];
                cells[i * 2 + 1] = 7;
            }
            return Bytes(0, row, cells);
        }

        public static readonly byte[] EndOfScreen = { 3 };

        public static byte[] TextScreen(string text) { return Bytes(TextMode(80, 25), TextRow(0, text), EndOfScreen); }

        public static readonly byte[] ToSSP2007 = { 255, 3 };

        public static byte[] Enable(int width, int height, int bitsPerPixel)
        {
            return Bytes(0x20, 32u, 1u, (uint)width, (uint)height, (uint)bitsPerPixel, 0u, 0u, 0u, 0u);
        }

        public static byte[] StartRect(uint pictureType, int right, int bottom, int rectSize, byte[] part)
        {
            return Bytes(0x31, (uint)(32 + part.Length), (uint)rectSize, pictureType, 0u, 0u, (uint)right, (uint)bottom, 0u, (uint)part.Length, part);
        }

        public static byte[] ContinueRect(byte[] part) { return Bytes(0x32, (uint)(4 + part.Length), (uint)part.Length, part); }

        public static readonly byte[] ScreenComplete = Bytes(0x22, 0u);

        /// <summary>
        /// A 2x2 raw hextile rectangle at 32 bits per pixel, completed.
        /// </summary>
        public static byte[] GraphicsScreen()
        {
            byte[] tile = Bytes(1, new byte[16]);
            return Bytes(ToSSP2007, Enable(2, 2, 32), StartRect(5, 2, 2, tile.Length, tile), ScreenComplete);
        }
    }

    /// <summary>
    /// One zlib stream, flushed after every message, as the host compresses a medium.
    /// </summary>
    public class Deflater
    {
        private readonly MemoryStream output = new MemoryStream();
        private readonly ZlibStream zlib;

        public Deflater()
        {
            zlib = new ZlibStream(output, CompressionMode.Compress, CompressionLevel.Level9, true) { FlushMode = FlushType.Sync };
        }

        public byte[] Next(byte[] data)
        {
            zlib.Write(data, 0, data.Length);
            zlib.Flush();
            byte[] bytes = output.ToArray();
            output.SetLength(0);
            return bytes;
        }

        public static byte[] Inflate(byte[] data)
        {
            var z = new ZlibCodec(CompressionMode.Decompress);
            byte[] result = new byte[65536];
            z.InputBuffer = data;
            z.AvailableBytesIn = data.Length;
            z.OutputBuffer = result;
            z.AvailableBytesOut = result.Length;
            z.Inflate(FlushType.Sync);
            return result.Take((int)z.TotalBytesOut).ToArray();
        }
    }

    /// <summary>
    /// A gateway on loopback for one viewer; the test speaks for the host through it.
    /// </summary>
    public sealed class TestGateway : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient client;

        public TestGateway()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public int Port { get; private set; }
        public NetworkStream Stream { get; private set; }

        /// <summary>
        /// Takes the viewer's connection and its connect message.
        /// </summary>
        public AsfFrame Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            if (!accept.Wait(10000))
                throw new TimeoutException("no viewer");
            client = accept.Result;
            Stream = client.GetStream();
            return Read();
        }

        public AsfFrame Read()
        {
            using (var cts = new CancellationTokenSource(10000))
                return AsfFrame.ReadAsync(Stream, cts.Token).GetAwaiter().GetResult();
        }

        public AsfFrame Read(AsfMessage message)
        {
            AsfFrame frame = Read();
            Assert.Equal(message, frame.Message);
            return frame;
        }

        public void Send(AsfMessage message, MediumType medium = MediumType.None, Action<BinaryWriter> body = null)
        {
            byte[] bytes = AsfFrame.Create(message, medium, body).ToArray();
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            client?.Dispose();
            listener.Stop();
        }
    }

    public static class Until
    {
        public static void True(Func<bool> condition, string what, int milliseconds = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException(what);
                Thread.Sleep(20);
            }
        }
    }
}
