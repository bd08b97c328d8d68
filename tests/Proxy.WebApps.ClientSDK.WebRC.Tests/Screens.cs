using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Ionic.Zlib;
using Proxy.Mono.AppLogs;
using Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK;
using Proxy.WebApps.ClientSDK.WebRC;

namespace WebClientTests
{
    /// <summary>
    /// Host screen data as the host sends it (DOS text commands, SSP2007 messages), images, and the
    /// front end's encoder.
    /// </summary>
    public static class Screens
    {
        private static readonly object setup = new object();
        private static bool initialized;

        /// <summary>
        /// The process's setup, once (as the web front end's host does it).
        /// </summary>
        public static void Initialize()
        {
            lock (setup)
            {
                if (!initialized)
                    WebRCCommon.Initialize(new PrxPlatformInfoNETSDK(), new LogConfig { level = Proxy.Mono.Utility.PrxLog.LogLevel.Info }, Guid.NewGuid());
                initialized = true;
            }
        }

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
                }
            }
            return ms.ToArray();
        }

        public static byte[] TextScreen(string text, int columns = 80, int rows = 25)
        {
            byte[] cells = new byte[columns * 2];
            for (int i = 0; i < columns; i++)
            {
                cells[i * 2] = i < text.Length ? (byte)text[i] : (byte)' ';
                cells[i * 2 + 1] = 7;
            }
            return Bytes(240, 0x0d, columns, rows, 0, 0, 0, cells, 3);
        }

        public static readonly byte[] ToSSP2007 = { 255, 3 };
        public static readonly byte[] ScreenComplete = Bytes(0x22, 0u);

        public static byte[] Enable(int width, int height) { return Bytes(0x20, 32u, 1u, (uint)width, (uint)height, 32u, 0u, 0u, 0u, 0u); }

        /// <summary>
        /// The desktop's bounds, then each monitor as left, top, width and height.
        /// </summary>
        public static byte[] ClipRegion(params Rectangle[] rects)
        {
            return Bytes(0x21, (uint)(4 + 16 * rects.Length), (uint)rects.Length,
                rects.SelectMany(r => Bytes((uint)r.Left, (uint)r.Top, (uint)(r.Width + (r == rects[0] ? r.Left : 0)), (uint)(r.Height + (r == rects[0] ? r.Top : 0)))).ToArray());
        }

        public static byte[] Rect(uint pictureType, Rectangle r, byte[] data)
        {
            return Bytes(0x31, (uint)(32 + data.Length), (uint)data.Length, pictureType, (uint)r.Left, (uint)r.Top, (uint)r.Right, (uint)r.Bottom, 0u, (uint)data.Length, data);
        }

        public static byte[] Jpeg(Rectangle r, Color color) { return Rect(3, r, JpegImage(r.Width, r.Height, color)); }

        /// <summary>
        /// A raw hextile of 2x2 pixels at 32 bits, all of the colour.
        /// </summary>
        public static byte[] Hextile(Point at, Color color)
        {
            byte[] pixel = { color.B, color.G, color.R, 0 };
            return Rect(5, new Rectangle(at, new Size(2, 2)), Bytes(1, pixel, pixel, pixel, pixel));
        }

        public static byte[] Pointer(int x, int y) { return Bytes(0x40, 12u, (uint)x, (uint)y, 0u); }

        /// <summary>
        /// A 2x2 monochrome cursor shape (its masks), current at x, y.
        /// </summary>
        public static byte[] PointerShape(int id, int x, int y)
        {
            return Bytes(0x41, 44u, (uint)x, (uint)y, 0u, (uint)id, new byte[] { 0, 0, 1, 0, 1, 0, 2, 0, 2, 0, 2, 0, 1, 1, 0, 0, 0, 0, 8, 0 }, new byte[8]);
        }

        public static byte[] MoveRect(Point from, Rectangle to)
        {
            return Bytes(0x44, 24u, (uint)from.X, (uint)from.Y, (uint)to.Left, (uint)to.Top, (uint)to.Right, (uint)to.Bottom);
        }

        public static byte[] JpegImage(int width, int height, Color color)
        {
            using (var image = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(color);
                image.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public static Color PixelOf(byte[] image, int x, int y)
        {
            using (var bitmap = new Bitmap(new MemoryStream(image)))
                return bitmap.GetPixel(x, y);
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
    /// The front end's encoder: images as JPEG, moves as text naming them.
    /// </summary>
    public class TestEncoder : IImageEncoder
    {
        public byte[] EncodeImage(Rectangle rect, Rectangle viewRectangle, IEncodingWebSurface surface)
        {
            return surface.Encode(rect, new JpegCodecInfo(90));
        }

        public byte[] EncodeMoveRect(Point from, Rectangle to, Rectangle viewRectangle)
        {
            return System.Text.Encoding.ASCII.GetBytes("move " + from + " " + to);
        }
    }
}
