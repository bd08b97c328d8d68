using System.CodeDom.Compiler;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace Pha_Mac
{
	[Register ("GatewayCertificate")]
	public partial class GatewayCertificate : AppKit.NSWindow
	{
		public GatewayCertificate (NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public GatewayCertificate (NSCoder coder) : base (coder)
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
