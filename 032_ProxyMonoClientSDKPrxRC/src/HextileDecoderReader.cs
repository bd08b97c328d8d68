/*
 * Two pixel conversion contracts: a reader turns source color bytes into a 32-bit color, and a
 * writer turns a 32-bit color into destination bytes and exposes their byte order.
 */
namespace Proxy.Mono.ClientSDK.PrxRC
{
    interface HextileDecoderReader
    {
        int BytesPerPixel
        {
            get;
        }

        uint ConvertColorTo32(byte[] ColorBytes, int ColorBytesOffset);
        uint ConvertPixelFormat(uint _pixel, bool PixelFormatBigEndian);
    }    

    public interface HextileDecoderWriter
    {
        bool BigEndian
        {
            get;
            set;
        }

        int BytesPerPixel
        {
            get;
        }

        void ConvertColor32ToDestination(uint Color32, byte[] DestinationColor, int DestinationColorOffset);
    }
}
