using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

using Proxy.Com.Client.Platform.Info;

namespace Pha_Mac
{
	public partial class ViewActiveUsers : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public ViewActiveUsers (NativeHandle handle) : base (handle)
		{
			// Both the native-handle and coder paths call Initialize, so shared setup added there
			// runs however the window is created.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewActiveUsers (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}
		#endregion
	}
}
