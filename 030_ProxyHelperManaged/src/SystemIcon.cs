using System;
using System.Linq;

namespace ProxyHelperManaged
{
	/// <summary>
	/// Managed wrapper for the shell's stock icons and methods for
	/// obtaining an icon.
	/// </summary>
	public class SystemIcon : IDisposable {

		/// <summary>
		/// Stock icon IDs and SHGetStockIconInfo flags; SHGSI_ICON asks for an icon handle in
		/// hIcon.
		/// </summary>
		public const UInt32 SIID_INFO =			79;
		public const UInt32 SIID_ERROR = 		80;
		public const UInt32 SHGSI_ICON =		0x000000100;
		public const UInt32 SHGSI_SMALLICON =	0x000000001;

		/// <summary>
		/// Interop helper for SHGetStockIconInfo
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct SHSTOCKICONINFO
		{
			public Int32 cbSize;
			public IntPtr hIcon;
			public Int32 iSysImageIndex;
			public Int32 iIcon;
			/// <summary>
			/// 260 characters matches MAX_PATH, so the managed layout has the size the native
			/// struct expects.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szPath;
		};

		[System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern Int32 SHGetStockIconInfo(UInt32 siid, UInt32 uFlags, ref SHSTOCKICONINFO sii);

		/// <summary>
		/// Required to free an SHSTOCKICONINFO returned from SHGetStockIconInfo.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("User32.dll", SetLastError = true)]
		public static extern bool DestroyIcon(IntPtr handle);


		private System.Drawing.Icon systemIcon = null;
		private bool destroySystemIcon = false;

		/// <summary>
		/// Get the SHSTOCKICONINFO object as a .net Icon. The caller
		/// must free the Icon with DestroyIcon if the caller passes
		/// destroyIcon=true as an argument.
		/// </summary>
		public static System.Drawing.Icon GetSystemIcon(UInt32 siid, UInt32 flags, out bool destroyIcon)
		{
			System.Drawing.Icon result = null;
			destroyIcon = false;
			try
			{
				SHSTOCKICONINFO sii = new SHSTOCKICONINFO();
				// cbSize must be set to the struct size before the call, or the shell rejects the
				// request.
				sii.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(sii);
				// A non-negative HRESULT is success; only then is hIcon an icon handle owned by
				// the caller.
				if (0 <= SHGetStockIconInfo(siid, flags, ref sii))
				{
					result = System.Drawing.Icon.FromHandle(sii.hIcon);
					// Icon.FromHandle does not take ownership, so the handle must later be
					// released with DestroyIcon.
					destroyIcon = result != null;
				}
			}
			catch (Exception)
			{
				result = null;
			}

			// if we fail to get a stock icon, just hardcode one
			if (result == null)
			{
				// Fallback icons are shared SystemIcons instances and destroyIcon stays false for
				// them.
				switch (siid)
				{
				case SIID_INFO:
					result = System.Drawing.SystemIcons.Information;
					break;

				case SIID_ERROR:
					result = System.Drawing.SystemIcons.Error;
					break;

				default:
					result = System.Drawing.SystemIcons.Information;
					break;
				}
			}
			return result;
		}

		public SystemIcon(UInt32 siid, UInt32 flags)
		{
			systemIcon = GetSystemIcon(siid, flags, out destroySystemIcon);
		}

		public System.Drawing.Icon Icon {
			get
			{
				return systemIcon;
			}
		}


		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Only icons this object does not own a handle for are handled here; the
					// shared SystemIcons fallback instances are released without being disposed.
					if (systemIcon != null)
					{
						if (!destroySystemIcon)
						{
							if (!ReferenceEquals(systemIcon, System.Drawing.SystemIcons.Information) && !ReferenceEquals(systemIcon, System.Drawing.SystemIcons.Error))
								systemIcon.Dispose();
							systemIcon = null;
						}
					}
				}
				// Owned handles are destroyed on both the Dispose and finalizer paths, since the
				// native handle is not released otherwise.
				if (systemIcon != null)
				{
					if (destroySystemIcon)
					{
						DestroyIcon(systemIcon.Handle);
						systemIcon = null;
					}
				}
				disposedValue = true;
			}
		}

		~SystemIcon()
		{
			Dispose(false);
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			// After explicit disposal the finalizer would have nothing left to do.
			GC.SuppressFinalize(this);
		}
		#endregion


	}

}
