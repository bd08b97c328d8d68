namespace Proxy.WebApps.ClientSDK.WebRC
{
    /// <summary>
    /// The calls of the native web renderer library, one drawing session per surface.
    /// </summary>
    interface IWebRenderer
    {
        int init();
        int deinit();
        int create_session(ref int session_id, int width, int height, int bytes_per_pixel);
        int destroy_session(int session_id);
        int draw_jpeg(int session_id, byte[] jpeg_data, int x, int y, ref int width, ref int height);
        int encode_to_jpeg(int session_id, byte[] jpeg_buffer, int x, int y, int width, int height, int jpeg_quality, ref int jpeg_data_size);
        int draw_bmp(int session_id, byte[] bmp_data, int bmp_bytes_per_pixel, int x, int y, int width, int height);
        int move_rect(int session_id, int x_from, int y_from, int x_to, int y_to, int width, int height);
    }

    /// <summary>
    /// The native renderer of 64-bit processes (WebRenderer_x64.dll). The library is not in the
    /// repository: its calls go to the managed stand-in, WebRendererLibrary (stubs/WebRenderer).
    /// </summary>
    class WebRenderer_x64 : IWebRenderer
    {
        public int init() => WebRendererLibrary.init();
        public int deinit() => WebRendererLibrary.deinit();
        public int create_session(ref int session_id, int width, int height, int bytes_per_pixel)
            => WebRendererLibrary.create_session(ref session_id, width, height, bytes_per_pixel);
        public int destroy_session(int session_id) => WebRendererLibrary.destroy_session(session_id);
        public int draw_jpeg(int session_id, byte[] jpeg_data, int x, int y, ref int width, ref int height)
            => WebRendererLibrary.draw_jpeg(session_id, jpeg_data, x, y, ref width, ref height);
        public int encode_to_jpeg(int session_id, byte[] jpeg_buffer, int x, int y, int width, int height, int jpeg_quality, ref int jpeg_data_size)
            => WebRendererLibrary.encode_to_jpeg(session_id, jpeg_buffer, x, y, width, height, jpeg_quality, ref jpeg_data_size);
        public int draw_bmp(int session_id, byte[] bmp_data, int bmp_bytes_per_pixel, int x, int y, int width, int height)
            => WebRendererLibrary.draw_bmp(session_id, bmp_data, bmp_bytes_per_pixel, x, y, width, height);
        public int move_rect(int session_id, int x_from, int y_from, int x_to, int y_to, int width, int height)
            => WebRendererLibrary.move_rect(session_id, x_from, y_from, x_to, y_to, width, height);
    }

    /// <summary>
    /// The native renderer of 32-bit processes (WebRenderer_x86.dll), the same calls.
    /// </summary>
    class WebRenderer_x86 : WebRenderer_x64
    {
    }

    /// <summary>
    /// The native library's evaluation of an SDK runtime licence key: the interoperability id it
    /// grants, 0 for none.
    /// </summary>
    class NativeWebRendererUtilsInterface
    {
        public int LicenseEvaluateInteroperability(string licenseKey)
        {
            return WebRendererLibrary.license_evaluate_interoperability(licenseKey);
        }
    }
}
