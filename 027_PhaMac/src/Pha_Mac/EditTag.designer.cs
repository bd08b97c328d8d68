using System.CodeDom.Compiler;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace Pha_Mac
{
	[Register ("EditTag")]
	public partial class EditTag : AppKit.NSWindow
	{
		public EditTag (NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public EditTag (NSCoder coder) : base (coder)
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
