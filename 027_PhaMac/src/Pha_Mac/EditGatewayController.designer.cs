namespace Pha_Mac {
	using System.CodeDom.Compiler;
	using Foundation;
	using ObjCRuntime;
	using AppKit;
	
	[Register ("EditGatewayController")]
	partial class EditGatewayController {
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		AppKit.NSComboBox comboPort { get; set; }

		[Outlet]
		AppKit.NSComboBox comboProtocol { get; set; }

		[Outlet]
		Pha_Mac.NSTextFieldExtended txtStationSpecifier { get; set; }

		[Outlet]
		AppKit.NSTextField txtTestingLabel { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (comboPort != null) {
				comboPort.Dispose ();
				comboPort = null;
			}

			if (comboProtocol != null) {
				comboProtocol.Dispose ();
				comboProtocol = null;
			}

			if (txtStationSpecifier != null) {
				txtStationSpecifier.Dispose ();
				txtStationSpecifier = null;
			}

			if (txtTestingLabel != null) {
				txtTestingLabel.Dispose ();
				txtTestingLabel = null;
			}
		}
	}
}
