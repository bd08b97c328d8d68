using System;
using System.Drawing;
using System.Drawing.Imaging;
using static Proxy.Mono.ClientSDK.PrxRC.SSP2007Protocol;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    /// <summary>
    /// Something an image can be encoded from: a drawing surface, or a cached update's image.
    /// </summary>
    public interface IEncodingWebSurface
    {
        byte[] Encode(Rectangle rect, ICodecInfo codecInfo);
    }

    /// <summary>
    /// An off-screen copy of the host's screen that the updates are drawn onto.
    /// </summary>
    public interface IWebSurface : IEncodingWebSurface, IDisposable
    {
        void SetGraphicsMode(int Width, int Height, int BytesPerPixel);
        void SetTextMode(int Width, int Height, int BytesPerPixel);

        /// <summary>
        /// Draws raw pixels (rows of Width pixels, no padding) and returns them as an image.
        /// </summary>
        Bitmap DrawBitmap(Rectangle rect, byte[] bmpData, PixelFormat pixelFormat);

        /// <summary>
        /// Draws a JPEG image with its top left corner at the point; returns where it went.
        /// </summary>
        Rectangle DrawJpeg(Point leftTop, byte[] jpegData);

        void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format);
        void FillRectangle(Brush brush, float x, float y, float width, float height);
        void MoveRect(Rectangle from, Rectangle to);
    }

    /// <summary>
    /// The web front end's encoding of the updates (supplied by the host of WebRC): an image part
    /// of the view from a surface, and a move of pixels within the view.
    /// </summary>
    public interface IImageEncoder
    {
        byte[] EncodeImage(Rectangle rect, Rectangle viewRectangle, IEncodingWebSurface surface);
        byte[] EncodeMoveRect(Point from, Rectangle to, Rectangle viewRectangle);
    }

    internal enum PendingUpdateType
    {
        IMAGE_JPEG,
        IMAGE_BMP,
        MOVERECT
    }

    public enum PlaybackState
    {
        NoConnection,
        Stopped,
        Playing,
        Paused,
        Seeking
    }

    /// <summary>
    /// A cursor shape the host defined, under its id.
    /// </summary>
    public class CursorCacheEntry
    {
        public CursorCacheEntry(int id, CURSORSHAPE16 shape, bool isAlphaBlended, int version)
        {
            Id = id;
            Shape = shape;
            IsAlphaBlended = isAlphaBlended;
            Version = version;
        }

        public int Id { get; private set; }
        public CURSORSHAPE16 Shape { get; private set; }
        public bool IsAlphaBlended { get; private set; }
        public int Version { get; private set; }
    }
}
