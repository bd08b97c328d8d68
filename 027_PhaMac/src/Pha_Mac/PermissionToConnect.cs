/*
 * A window class registered under its Objective-C name. Both constructors call Initialize, which
 * is empty.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace Pha_Mac
{
    [Register ("PermissionToConnect")]
    public class PermissionToConnect : NSWindow
    {
		public PermissionToConnect (ObjCRuntime.NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public PermissionToConnect (NSCoder coder) : base (coder)
		{
            Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
        }
    }
}
