using System.CodeDom.Compiler;
using Foundation;
using AppKit;

namespace Pha_Mac
{
	[Register ("EditTagController")]
	public partial class EditTagController : AppKit.NSWindowController
	{
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		NSTextFieldExtended txtName { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		NSTextFieldExtended txtValue { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (txtName != null) {
				txtName.Dispose ();
				txtName = null;
			}

			if (txtValue != null) {
				txtValue.Dispose ();
				txtValue = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}
		}
	}
}
