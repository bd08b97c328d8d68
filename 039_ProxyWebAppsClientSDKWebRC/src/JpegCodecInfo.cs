using System;
using System.Drawing.Imaging;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    public enum CodecType
    {
        JPEG
    }

    /// <summary>
    /// How a surface encodes an image: the GDI+ encoder and its parameters.
    /// </summary>
    public interface ICodecInfo
    {
        Tuple<ImageCodecInfo, EncoderParameters> GetEncodingInfo();
    }

    /// <summary>
    /// JPEG at a quality from 0 to 100.
    /// </summary>
    public class JpegCodecInfo : WebCodecInfo, ICodecInfo
    {
        public JpegCodecInfo(int quality) : base(CodecType.JPEG)
        {
            Quality = quality;
        }

        public int Quality { get; private set; }

        public Tuple<ImageCodecInfo, EncoderParameters> GetEncodingInfo()
        {
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Quality);
            return Tuple.Create(CodecCache.GetEncoderInfo(CodecInfoCache.JPEG_TYPE), parameters);
        }
    }
}
