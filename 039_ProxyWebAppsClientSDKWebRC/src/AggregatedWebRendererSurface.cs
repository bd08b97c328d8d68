/*
 * Presents one IWebSurface that forwards each drawing and encoding call to one of two owned
 * surfaces, picked by the last mode switch: SetGraphicsMode picks the native surface and
 * SetTextMode the .NET one, and a new instance starts on the native one. Both surfaces are created
 * in the constructor and kept for the object's life, so a mode switch only moves a reference, and
 * the chosen surface then receives the mode call itself.
 */
using Proxy.Mono.ClientSDK.PrxRC;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	class AggregatedWebRendererSurface : IWebSurface, IDisposable
	{
		/// <summary>
		/// Only ever assigned Native or DotNet; each forwarded call goes to it.
		/// </summary>
		private IWebSurface CurrentSurface { get; set; }
		private NativeWebRendererSurface Native { get; set; }
		private DotNetWebRendererSurface DotNet { get; set; }
		private bool InTextMode { get; set; }

		public AggregatedWebRendererSurface()
		{
			InTextMode = false;
			Native = new NativeWebRendererSurface();
			DotNet = new DotNetWebRendererSurface();

			CurrentSurface = Native;
		}
		public void SetGraphicsMode(int Width, int Height, int BytesPerPixel)
		{
			// The target is switched before the mode call, so the mode call and all later draws
			// reach the same surface.
			InTextMode = false;
			CurrentSurface = Native;

			CurrentSurface.SetGraphicsMode(Width, Height, BytesPerPixel);
		}

		public void SetTextMode(int Width, int Height, int BytesPerPixel)
		{
			InTextMode = true;
			CurrentSurface = DotNet;

			CurrentSurface.SetTextMode(Width, Height, BytesPerPixel);
		}

		public Bitmap DrawBitmap(Rectangle rect, byte[] bmpData, PixelFormat pixelFormat)
		{
			return CurrentSurface.DrawBitmap(rect, bmpData, pixelFormat);
		}

		public Rectangle DrawJpeg(Point leftTop, byte[] jpegData)
		{
			return CurrentSurface.DrawJpeg(leftTop, jpegData);
		}

		public void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format)
		{
			CurrentSurface.DrawString(s, font, brush, point, format);
		}

		public byte[] Encode(Rectangle rect, ICodecInfo codecInfo)
		{
			return CurrentSurface.Encode(rect, codecInfo);
		}

		public void FillRectangle(System.Drawing.Brush brush, float x, float y, float width, float height)
		{
			CurrentSurface.FillRectangle(brush,x, y, width, height);
		}

		public void MoveRect(Rectangle from, Rectangle to)
		{
			CurrentSurface.MoveRect(from, to);
		}

		/// <summary>
		/// Inner surfaces are disposed only when called with true; the references are cleared
		/// either way, and disposedValue makes later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Native.Dispose();
					DotNet.Dispose();
				}

				Native = null;
				DotNet = null;

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}
		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls
		#endregion
	}
}
