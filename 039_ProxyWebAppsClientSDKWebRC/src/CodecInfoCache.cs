/*
 * Caches the GDI+ image encoder for each MIME type, found by scanning the installed encoders once
 * per type; the constructor preloads the types it is given.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	public class CodecInfoCache
	{
		public const string JPEG_TYPE = "image/jpeg";

		Dictionary<string, ImageCodecInfo> CodecMap = new Dictionary<string, ImageCodecInfo>();
		object MapLock = new object();

		public CodecInfoCache(params string[] mimeTypes)
		{
			foreach(var item in mimeTypes)
			{
				GetEncoderInfo(item);
			}
		}

		public ImageCodecInfo GetEncoderInfo(string mimeType)
		{
			// Lookup and insert share one lock, so concurrent first calls add a type only once.
			lock (MapLock)
			{ 
				if (CodecMap.ContainsKey(mimeType))
					return CodecMap[mimeType];

				var codecInfo = GetEncoderInfoInternal(mimeType);
				CodecMap.Add(mimeType, codecInfo);
				
				return codecInfo;
			}
		}

		// Gets the specified encoder.
		private ImageCodecInfo GetEncoderInfoInternal(string mimeType)
		{
			var encoders = ImageCodecInfo.GetImageEncoders();
			foreach (var encoder in encoders)
				if (encoder.MimeType == mimeType)
					return encoder;

			// This null is cached too, so an unknown type is not scanned again.
			return null;
		}
	}
}
