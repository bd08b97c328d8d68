using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	public class BitmapUtils
	{
		/// <summary>
		/// An image of raw pixels: rows of width pixels in the format, without padding.
		/// </summary>
		public static Bitmap FromRawData(byte[] data, int width, int height, PixelFormat format)
		{
			var image = new Bitmap(width, height, format);
			int rowBytes = width * Image.GetPixelFormatSize(format) / 8;
			BitmapData bits = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
			for (int row = 0; row < height; row++)
				Marshal.Copy(data, row * rowBytes, bits.Scan0 + row * bits.Stride, rowBytes);
			image.UnlockBits(bits);
			return image;
		}

		/// <summary>
		/// Copies the whole source bitmap onto the destination device context at the origin. The
		/// coordinate and size arguments are not used by the copy.
		/// </summary>
		public static bool InternalBitBlt(Bitmap destBitmap, int xDest, int yDest, int width, int height, Bitmap sourceBitmap, int xSrc, int ySrc, CopyPixelOperation operation)
		{
			// Get graphics object from the destination bitmap
			using (Graphics destGraphics = Graphics.FromImage(destBitmap))
			{
				// Get graphics object from the source bitmap
				using (Graphics srcGraphics = Graphics.FromImage(sourceBitmap))
				{
					//From GDI
					IntPtr destDC = destGraphics.GetHdc();
					// Every handle created here is released below; each GetHdc must be matched by
					// ReleaseHdc before the Graphics objects are disposed.
					IntPtr destMemDC = GDI.CreateCompatibleDC(destDC);
					IntPtr destHBmp = destBitmap.GetHbitmap();
					IntPtr destOldHBmp = GDI.SelectObject(destMemDC, destHBmp);

					IntPtr srcDC = srcGraphics.GetHdc();
					IntPtr srcMemDC = GDI.CreateCompatibleDC(srcDC);
					IntPtr srcHBmp = sourceBitmap.GetHbitmap();
					IntPtr srcOldHBmp = GDI.SelectObject(srcMemDC, srcHBmp);

					// call BitBlt
					bool retVal = GDI.BitBlt(destDC, 0, 0, destBitmap.Width, destBitmap.Height, srcMemDC, 0, 0, (int)operation);

					// restore DCs
					GDI.SelectObject(destMemDC, destOldHBmp);
					// The original bitmaps must be selected back in before the memory contexts and
					// bitmap handles are deleted.
					GDI.SelectObject(srcMemDC, srcOldHBmp);

					// unmanage GDI objects
					GDI.DeleteDC(destMemDC);
					GDI.DeleteDC(srcMemDC);
					GDI.DeleteObject(destHBmp);
					GDI.DeleteObject(srcHBmp);
					destGraphics.ReleaseHdc(destDC);
					srcGraphics.ReleaseHdc(srcDC);

					return retVal;
				}
			}
		}
	}
}
