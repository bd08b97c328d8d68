using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    /// <summary>
    /// The graphics mode screen, kept by the native web renderer, which decodes and encodes the
    /// JPEG images. Text is drawn in text mode only, on the .NET surface.
    /// </summary>
    class NativeWebRendererSurface : IWebSurface
    {
        private readonly NativeWebRendererInterface Renderer = new NativeWebRendererInterface();

        public void SetGraphicsMode(int Width, int Height, int BytesPerPixel)
        {
            Renderer.Init(Width, Height, BytesPerPixel);
        }

        public void SetTextMode(int Width, int Height, int BytesPerPixel)
        {
            Renderer.Init(Width, Height, BytesPerPixel);
        }

        public Bitmap DrawBitmap(Rectangle rect, byte[] bmpData, PixelFormat pixelFormat)
        {
            Renderer.DrawBmp(bmpData, Image.GetPixelFormatSize(pixelFormat) / 8, rect.X, rect.Y, rect.Width, rect.Height);
            return BitmapUtils.FromRawData(bmpData, rect.Width, rect.Height, pixelFormat);
        }

        public Rectangle DrawJpeg(Point leftTop, byte[] jpegData)
        {
            int width = 0;
            int height = 0;
            Renderer.DrawJpeg(jpegData, leftTop.X, leftTop.Y, ref width, ref height);
            return new Rectangle(leftTop.X, leftTop.Y, width, height);
        }

        public void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format)
        {
            throw new NotSupportedException();
        }

        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            throw new NotSupportedException();
        }

        public void MoveRect(Rectangle from, Rectangle to)
        {
            Renderer.MoveRect(from.X, from.Y, to.X, to.Y, to.Width, to.Height);
        }

        /// <summary>
        /// The renderer encodes JPEG only, into the caller's buffer, which has room for the raw
        /// pixels and the headers.
        /// </summary>
        public byte[] Encode(Rectangle rect, ICodecInfo codecInfo)
        {
            byte[] jpeg = new byte[rect.Width * rect.Height * 4 + 4096];
            int size = 0;
            Renderer.EncodeToJpeg(jpeg, rect.X, rect.Y, rect.Width, rect.Height, ((JpegCodecInfo)codecInfo).Quality, ref size);
            Array.Resize(ref jpeg, size);
            return jpeg;
        }

        public void Dispose()
        {
            Renderer.Deinit();
            Renderer.Dispose();
        }
    }
}
