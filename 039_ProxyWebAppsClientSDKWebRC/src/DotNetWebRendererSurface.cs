using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    /// <summary>
    /// A screen drawn with .NET's GDI+: the text mode screen, whose characters the renderer cannot
    /// draw.
    /// </summary>
    class DotNetWebRendererSurface : IWebSurface
    {
        private Bitmap Surface;
        private Graphics Canvas;

        public void SetGraphicsMode(int Width, int Height, int BytesPerPixel)
        {
            Create(Width, Height);
        }

        public void SetTextMode(int Width, int Height, int BytesPerPixel)
        {
            Create(Width, Height);
        }

        private void Create(int width, int height)
        {
            Dispose();
            Surface = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            Canvas = Graphics.FromImage(Surface);
        }

        public Bitmap DrawBitmap(Rectangle rect, byte[] bmpData, PixelFormat pixelFormat)
        {
            Bitmap image = BitmapUtils.FromRawData(bmpData, rect.Width, rect.Height, pixelFormat);
            Canvas.DrawImage(image, rect);
            return image;
        }

        public Rectangle DrawJpeg(Point leftTop, byte[] jpegData)
        {
            using (var image = Image.FromStream(new MemoryStream(jpegData)))
            {
                var rect = new Rectangle(leftTop, image.Size);
                Canvas.DrawImage(image, rect);
                return rect;
            }
        }

        public void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format)
        {
            Canvas.DrawString(s, font, brush, point, format);
        }

        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            Canvas.FillRectangle(brush, x, y, width, height);
        }

        public void MoveRect(Rectangle from, Rectangle to)
        {
            using (Bitmap part = Surface.Clone(from, Surface.PixelFormat))
                Canvas.DrawImage(part, to);
        }

        public byte[] Encode(Rectangle rect, ICodecInfo codecInfo)
        {
            var encoding = codecInfo.GetEncodingInfo();
            using (Bitmap part = Surface.Clone(rect, Surface.PixelFormat))
            using (var image = new MemoryStream())
            {
                part.Save(image, encoding.Item1, encoding.Item2);
                return image.ToArray();
            }
        }

        public void Dispose()
        {
            Canvas?.Dispose();
            Surface?.Dispose();
            Canvas = null;
            Surface = null;
        }
    }
}
