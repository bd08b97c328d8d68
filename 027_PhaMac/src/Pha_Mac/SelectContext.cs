using Foundation;
using AppKit;
using ObjCRuntime;

namespace Pha_Mac
{
	public partial class SelectContext : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public SelectContext (NativeHandle handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SelectContext (NSCoder coder) : base (coder)
		{
		}

		#endregion

		public override void AwakeFromNib ()
		{
			// The base call must run so the nib's connections finish setting up.
			base.AwakeFromNib ();
		}
	}
}
