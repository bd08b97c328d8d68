// Stand-in for the product's native web renderer library (WebRenderer_x64.dll and _x86.dll), of
// which the remote control for the web (039) calls the drawing sessions and the licence
// evaluation. A session is an off-screen image of the host's screen: JPEG and raw pixels are drawn
// onto it, rectangles moved within it and parts of it encoded to JPEG, all handed on to
// System.Drawing (GDI+). The calls answer as the native ones do: 0 for success, 1002 for a session
// that does not exist, 1003 (with the size needed) for a buffer too small, 1004 for bad
// parameters. The licence evaluation always refuses: it gives no interoperability id (0).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

public static class WebRendererLibrary
{
    private const int SUCCESS = 0;
    private const int ERR_NO_SESSION = 1002;
    private const int ERR_BUFFER = 1003;
    private const int BAD_PARAMS = 1004;

    private static readonly Dictionary<int, Bitmap> sessions = new Dictionary<int, Bitmap>();
    private static int lastId;

    public static int init() { return SUCCESS; }

    public static int deinit()
    {
        lock (sessions)
        {
            foreach (Bitmap surface in sessions.Values)
                surface.Dispose();
            sessions.Clear();
        }
        return SUCCESS;
    }

    public static int create_session(ref int session_id, int width, int height, int bytes_per_pixel)
    {
        if (width < 1 || height < 1)
            return BAD_PARAMS;
        lock (sessions)
        {
            session_id = ++lastId;
            sessions[session_id] = new Bitmap(width, height, PixelFormat.Format32bppRgb);
        }
        return SUCCESS;
    }

    public static int destroy_session(int session_id)
    {
        lock (sessions)
        {
            if (!sessions.TryGetValue(session_id, out Bitmap surface))
                return ERR_NO_SESSION;
            surface.Dispose();
            sessions.Remove(session_id);
        }
        return SUCCESS;
    }

    /// <summary>
    /// Draws the JPEG with its top left corner at x, y; gives its width and height.
    /// </summary>
    public static int draw_jpeg(int session_id, byte[] jpeg_data, int x, int y, ref int width, ref int height)
    {
        lock (sessions)
        {
            if (!sessions.TryGetValue(session_id, out Bitmap surface))
                return ERR_NO_SESSION;
            using (var image = Image.FromStream(new MemoryStream(jpeg_data)))
            using (Graphics g = Graphics.FromImage(surface))
            {
                g.DrawImage(image, new Rectangle(x, y, image.Width, image.Height));
                width = image.Width;
                height = image.Height;
            }
        }
        return SUCCESS;
    }

    /// <summary>
    /// Encodes the rectangle to JPEG at the quality into the buffer; gives the JPEG's size.
    /// </summary>
    public static int encode_to_jpeg(int session_id, byte[] jpeg_buffer, int x, int y, int width, int height, int jpeg_quality, ref int jpeg_data_size)
    {
        var jpeg = new MemoryStream();
        lock (sessions)
        {
            if (!sessions.TryGetValue(session_id, out Bitmap surface))
                return ERR_NO_SESSION;
            var rect = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(Point.Empty, surface.Size));
            if (rect.Width < 1 || rect.Height < 1)
                return BAD_PARAMS;
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)jpeg_quality);
            using (Bitmap part = surface.Clone(rect, surface.PixelFormat))
                part.Save(jpeg, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.MimeType == "image/jpeg"), parameters);
        }
        jpeg_data_size = (int)jpeg.Length;
        if (jpeg_buffer == null || jpeg_buffer.Length < jpeg.Length)
            return ERR_BUFFER;
        jpeg.Position = 0;
        jpeg.Read(jpeg_buffer, 0, (int)jpeg.Length);
        return SUCCESS;
    }

    /// <summary>
    /// Draws raw pixels, rows of width pixels of 2 (RGB 565), 3 (BGR) or 4 (BGRX) bytes without
    /// padding, with the top left corner at x, y.
    /// </summary>
    public static int draw_bmp(int session_id, byte[] bmp_data, int bmp_bytes_per_pixel, int x, int y, int width, int height)
    {
        PixelFormat format = bmp_bytes_per_pixel == 2 ? PixelFormat.Format16bppRgb565
            : bmp_bytes_per_pixel == 3 ? PixelFormat.Format24bppRgb
            : bmp_bytes_per_pixel == 4 ? PixelFormat.Format32bppRgb : PixelFormat.Undefined;
        if (format == PixelFormat.Undefined || width < 1 || height < 1 || bmp_data == null || bmp_data.Length < width * height * bmp_bytes_per_pixel)
            return BAD_PARAMS;
        lock (sessions)
        {
            if (!sessions.TryGetValue(session_id, out Bitmap surface))
                return ERR_NO_SESSION;
            using (var image = new Bitmap(width, height, format))
            using (Graphics g = Graphics.FromImage(surface))
            {
                BitmapData bits = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
                for (int row = 0; row < height; row++)
                    Marshal.Copy(bmp_data, row * width * bmp_bytes_per_pixel, bits.Scan0 + row * bits.Stride, width * bmp_bytes_per_pixel);
                image.UnlockBits(bits);
                g.DrawImage(image, new Rectangle(x, y, width, height));
            }
        }
        return SUCCESS;
    }

    public static int move_rect(int session_id, int x_from, int y_from, int x_to, int y_to, int width, int height)
    {
        lock (sessions)
        {
            if (!sessions.TryGetValue(session_id, out Bitmap surface))
                return ERR_NO_SESSION;
            var from = Rectangle.Intersect(new Rectangle(x_from, y_from, width, height), new Rectangle(Point.Empty, surface.Size));
            if (from.Width < 1 || from.Height < 1)
                return BAD_PARAMS;
            using (Bitmap part = surface.Clone(from, surface.PixelFormat))
            using (Graphics g = Graphics.FromImage(surface))
                g.DrawImage(part, new Rectangle(x_to + from.X - x_from, y_to + from.Y - y_from, from.Width, from.Height));
        }
        return SUCCESS;
    }

    /// <summary>
    /// The licence evaluation of an SDK runtime licence key: the stand-in always refuses.
    /// </summary>
    public static int license_evaluate_interoperability(string license_key)
    {
        return 0;
    }
}
