using AppKit;
using Foundation;
using ObjCRuntime;

namespace Pha_Mac
{
	[Register("EditGateway")]
	public class EditGateway : NSWindow
	{

		#region Constructors

		// Called when created from unmanaged code
		public EditGateway(NativeHandle handle) : base(handle)
		{
			// Both native and XIB construction paths share the same setup.
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public EditGateway(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		#region Designer Stuff

		/// <summary>
		/// No outlets are declared, so there is nothing to release.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
		}

		#endregion
	}
}
