/*
 * Wraps a native renderer that is chosen at construction by process bitness. A static reference
 * count makes the first live instance initialize the native library and the last disposed instance
 * release it. Each instance owns at most one native session, whose id Init opens and Deinit
 * closes. DrawJpeg, EncodeToJpeg, DrawBmp and MoveRect work only while that session is open. Every
 * native call returns an int code, and any code treated as failure becomes an exception carrying
 * that code.
 */
using System;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    class NativeWebRendererInterface : IDisposable
    {
        IWebRenderer WebRenderer { get; set; }

        /// <summary>
        /// -1 means no open session. Init fills it in through create_session, and Deinit sets it
        /// back.
        /// </summary>
        private int WRSessionId = -1;
        private object InstanceLock = new object();
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int BytesPerPixel { get; private set; }

        /// <summary>
        /// Counts live instances that share the one native library, guarded by SharedAccess. For
        /// example, with two instances alive it is 2, so a third skips init.
        /// </summary>
        private static int RefCount { get; set; }
        private static object SharedAccess = new object();
        private bool disposedValue;

        public NativeWebRendererInterface()
        {
            // An 8-byte IntPtr means a 64-bit process, and a 4-byte one means 32-bit.
            if (IntPtr.Size == 8)
            {
                WebRenderer = new WebRenderer_x64();
            }
            else if (IntPtr.Size == 4)
            {
                WebRenderer = new WebRenderer_x86();
            }

            lock (SharedAccess)
            {
                if (RefCount == 0)
                {
                    int result = WebRenderer.init();
                    if (result != 0)
                    {
                        // RefCount was not incremented, so the finalizer must not run Dispose and
                        // decrement it.
                        GC.SuppressFinalize(this);
                        throw new Exception(string.Format("WebRenderer.init() failed, error: {0}", result));
                    }
                }
                RefCount++;
            }
        }

        public void Init(int bitmap_width, int bitmap_height, int bytes_per_pixel)
        {
            // A repeated Init closes the current session before opening one with the new size.
            if (WRSessionId != -1)
            {
                Deinit();
            }
            // create_session writes the new session id into WRSessionId through the ref argument.
            int result = WebRenderer.create_session(ref WRSessionId, bitmap_width, bitmap_height, bytes_per_pixel);
            if (result != 0)
            {
                throw new Exception(string.Format("WebRenderer.create_session() failed, error: {0}", result));
            }
            Width = bitmap_width;
            Height = bitmap_height;
            BytesPerPixel = bytes_per_pixel;
        }

        public void Deinit()
        {
            int WRDestroySessionId = -1;
            lock (InstanceLock)
            {
                if (WRSessionId == -1)
                {
                    return;
                }
                // The id is taken and cleared inside the lock, so concurrent Deinit calls destroy
                // it only once, and the native call then runs outside the lock.
                WRDestroySessionId = WRSessionId;
                WRSessionId = -1;
            }
            int result = WebRenderer.destroy_session(WRDestroySessionId);

            Width = 0;
            Height = 0;
            BytesPerPixel = 0;

            // Codes 0 and 1002 both count as success. Any other code throws after the dimensions
            // have already been zeroed.
            switch (result)
            {
                case 0:
                case 1002:
                    return;
                default:
                    throw new Exception(string.Format("WebRenderer.destroy_session() failed, error: {0}", result));
            }
        }

        public void DrawJpeg(byte[] jpeg_data, int x, int y, ref int width, ref int height)
        {
            if (WRSessionId == -1)
            {
                throw new Exception(string.Format("WebRenderer.DrawJpeg() failed, Session is not initialized."));
            }
            // width and height are passed by ref, so draw_jpeg can write values back to the
            // caller.
            int result = WebRenderer.draw_jpeg(WRSessionId, jpeg_data, x, y, ref width, ref height);
            if (result != 0)
            {
                throw new Exception(string.Format("WebRenderer.draw_jpeg() failed, error: {0}", result));
            }
        }

        public void EncodeToJpeg(byte[] jpeg_buffer, int x, int y, int width, int height, int jpeg_quality, ref int jpeg_data_size)
        {
            if (WRSessionId == -1)
            {
                throw new Exception(string.Format("WebRenderer.EncodeToJpeg() failed, Session is not initialized."));
            }
            // jpeg_data_size is passed by ref and receives its value from encode_to_jpeg.
            int result = WebRenderer.encode_to_jpeg(WRSessionId, jpeg_buffer, x, y, width, height, jpeg_quality, ref jpeg_data_size);
            if (result != 0)
            {
                throw new Exception(string.Format("WebRenderer.encode_to_jpeg() failed, error: {0}", result));
            }
        }

        public void DrawBmp(byte[] bmp_data, int bmp_bytes_per_pixel, int x, int y, int width, int height)
        {
            if (WRSessionId == -1)
            {
                throw new Exception(string.Format("WebRenderer.DrawBmp() failed, Session is not initialized."));
            }
            int result = WebRenderer.draw_bmp(WRSessionId, bmp_data, bmp_bytes_per_pixel, x, y, width, height);
            if (result != 0)
            {
                throw new Exception(string.Format("WebRenderer.draw_bmp() failed, error: {0}", result));
            }
        }

        public void MoveRect(int x_from, int y_from, int x_to, int y_to, int width, int height)
        {
            if (WRSessionId == -1)
            {
                throw new Exception(string.Format("WebRenderer.MoveRect() failed, Session is not initialized."));
            }
            int result = WebRenderer.move_rect(WRSessionId, x_from, y_from, x_to, y_to, width, height);
            if (result != 0)
            {
                throw new Exception(string.Format("WebRenderer.move_rect() failed, error: {0}", result));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (InstanceLock)
            {
                // The flag lets each instance decrement RefCount at most once, even if both
                // Dispose and the finalizer run.
                if (disposedValue)
                {
                    return;
                }
                disposedValue = true;
            }

            lock (SharedAccess)
            {
                RefCount--;
                if (RefCount == 0)
                {
                    // The last instance alive releases the process-wide native library.
                    WebRenderer.deinit();
                }
            }
        }

        ~NativeWebRendererInterface()
        {
            // disposing is never read, so this path does the same work as an explicit Dispose.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
