// WARNING
//
// This file has been generated automatically by MonoDevelop to store outlets and
// actions made in the Xcode designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;

namespace Pha_Mac
{
	[Register ("SelectContextController")]
	partial class SelectContextController
	{
		[Outlet]
		AppKit.NSTextField GatewayContext { get; set; }

		[Action ("Cancel:")]
		partial void Cancel (Foundation.NSObject sender);

		[Action ("JustForNow:")]
		partial void JustForNow (Foundation.NSObject sender);

		[Action ("SavePermanently:")]
		partial void SavePermanently (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
