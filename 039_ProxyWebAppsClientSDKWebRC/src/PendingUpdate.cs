/*
 * Models queued screen updates of three kinds, a JPEG image, a raw bitmap and a rectangle move,
 * each tagged with its PendingUpdateType and giving the screen rectangle it changes. The two image
 * kinds also supply the encoded bytes to send: JPEG data passes through unchanged, while the
 * bitmap kind needs its Bitmap property set before Encode can save it with the encoder and
 * parameters the codec info returns.
 */
using Proxy.Mono.ClientSDK.PrxRC;
using static Proxy.Mono.ClientSDK.PrxRC.SSP2007Protocol;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace Proxy.WebApps.ClientSDK.WebRC
{
	internal class PendingUpdate
	{
		public PendingUpdate(PendingUpdateType updateType)
		{
			UpdateType = updateType;
		}

		public PendingUpdateType UpdateType { get; private set; }

		/// <summary>
		/// The base type has no area; reading it here throws, and only the subclasses give one.
		/// </summary>
		public virtual Rectangle UpdateRect { get { throw new NotSupportedException(); } }
	}

	internal class PendingUpdateJpeg : PendingUpdate, IEncodingWebSurface
	{
		public PendingUpdateJpeg(byte[] imageData, RECT rect)
			: base(PendingUpdateType.IMAGE_JPEG)
		{
			ImageData = imageData;
			ImageRect = rect;
		}

		public byte[] ImageData { get; private set; }
		public RECT ImageRect { get; private set; }

		public override Rectangle UpdateRect { get { return new Rectangle(ImageRect.Left, ImageRect.Top, ImageRect.Width, ImageRect.Height); } }

		public byte[] Encode(Rectangle rect, ICodecInfo codecInfo)
		{
			// The rect and codec are ignored because the stored bytes already are the encoded
			// JPEG.
			return ImageData;
		}
	}

	internal class PendingUpdateBMP : PendingUpdate, IEncodingWebSurface
	{
		public PendingUpdateBMP(byte[] imageData, RECT rect, BitmapFormatEnum bitmapFormat)
			: base(PendingUpdateType.IMAGE_BMP)
		{
			ImageData = imageData;
			ImageRect = rect;
			BitmapFormat = bitmapFormat;
		}

		public byte[] ImageData { get; private set; }
		public RECT ImageRect { get; private set; }
		public BitmapFormatEnum BitmapFormat { get; private set; }

		/// <summary>
		/// Set by the caller after the raw data has been drawn; Encode throws until then.
		/// </summary>
		public Bitmap Bitmap { get; set; }

		public override Rectangle UpdateRect { get { return new Rectangle(ImageRect.Left, ImageRect.Top, ImageRect.Width, ImageRect.Height); } }

		public byte[] Encode(Rectangle rect, ICodecInfo codecInfo)
		{
			if (Bitmap == null)
				throw new ArgumentNullException("PendingUpdateBMP: BMP data should be rendered first on the 'surface' and converted to `Bitmap`.");

			// The stream collects the encoded file so its bytes can be returned as one array.
			using (var ms = new MemoryStream())
			{
				var encInfo = codecInfo.GetEncodingInfo();
				Bitmap.Save(ms, encInfo.Item1, encInfo.Item2);

				return ms.ToArray();
			}
		}
	}

	internal class PendingUpdateMoverect : PendingUpdate
	{
		public PendingUpdateMoverect(POINT from, RECT to)
			: base(PendingUpdateType.MOVERECT)
		{
			FromPoint = from;
			ToRect = to;
		}

		public POINT FromPoint { get; private set; }
		public RECT ToRect { get; private set; }

		/// <summary>
		/// A move changes only its destination, so that is its area; FromPoint is where the pixels
		/// come from.
		/// </summary>
		public override Rectangle UpdateRect { get { return new Rectangle(ToRect.Left, ToRect.Top, ToRect.Width, ToRect.Height); } }
	}
}
