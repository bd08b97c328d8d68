/*
 * Shows a certificate evaluation error for a gateway connection as a sheet and lets the user
 * choose to reject it, allow this certificate, or allow any. The constructor stores the station
 * text and the error record. AwakeFromNib wires the OK and Cancel buttons, preselects the radio
 * cell that matches the record's current action, and fills in the message. OK writes the chosen
 * action back into the record. Cancel sets Canceled instead. Both close the sheet.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using Proxy.Mono.Utility.PrxCom;

namespace Pha_Mac
{
	[Register("GatewayCertificateController")]
	public class GatewayCertificateController : NSWindowController
	{
		#region Data Members
		/// <summary>
		/// Supplies the error code and initial action; OnOk overwrites its Action with the user's
		/// choice.
		/// </summary>
		private ProxyCertError CertError;
		private string StationSpecifier;
		#endregion

		#region Outlets
		[Outlet]
		NSButtonCell btnAcceptAny { get; set; }

		[Outlet]
		NSButtonCell btnAcceptThis { get; set; }

		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnOk { get; set; }

		[Outlet]
		NSButtonCell btnReject { get; set; }

		[Outlet]
		NSTextField txtErrorMessage { get; set; }
		#endregion

		#region Private Functions
		/// <summary>
		/// Disposes each of the six outlets and nulls it, so a repeated call skips outlets already
		/// released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnAcceptAny != null) {
				btnAcceptAny.Dispose ();
				btnAcceptAny = null;
			}

			if (btnAcceptThis != null) {
				btnAcceptThis.Dispose ();
				btnAcceptThis = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (btnReject != null) {
				btnReject.Dispose ();
				btnReject = null;
			}

			if (txtErrorMessage != null) {
				txtErrorMessage.Dispose ();
				txtErrorMessage = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}
		}

		// shared initialization code
		void Initialize () { }
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public GatewayCertificateController (NativeHandle handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public GatewayCertificateController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public GatewayCertificateController (string stationSpecifier, ProxyCertError certError) : base ("GatewayCertificate")
		{
			StationSpecifier = stationSpecifier;
			CertError = certError;
			// Only OnCancel sets this to true, so after the sheet ends a caller can tell Cancel
			// apart from OK.
			Canceled = false;
			Initialize ();
		}
		#endregion

		public bool Canceled { get; private set; }

		//strongly typed window accessor
		public new GatewayCertificate Window
		{
			get { return (GatewayCertificate)base.Window; }
		}

		#region Customize Code
		/// <summary>
		/// Runs after the outlets are connected from the nib. The message shows the error as eight
		/// lowercase hex digits, so an error of 5 reads 0x00000005.
		/// </summary>
		public override void AwakeFromNib ()
		{
			// Propagate events
			btnOk.Activated += OnOk;
			btnCancel.Activated += OnCancel;

			// Select the button
			switch (CertError.Action)
			{
				// Each case turns exactly one cell on and gives only that cell a focus ring. An
				// Action matching no case leaves the nib's states as they are.
				case CertErrorAction.Reject:
					btnReject.State = NSCellStateValue.On;
					btnReject.FocusRingType = NSFocusRingType.Default;
					btnAcceptThis.State = NSCellStateValue.Off;
					btnAcceptThis.FocusRingType = NSFocusRingType.None;
					btnAcceptAny.State = NSCellStateValue.Off;
					btnAcceptAny.FocusRingType = NSFocusRingType.None;
					break;

				case CertErrorAction.Allow:
					btnReject.State = NSCellStateValue.Off;
					btnReject.FocusRingType = NSFocusRingType.None;
					btnAcceptThis.State = NSCellStateValue.On;
					btnAcceptThis.FocusRingType = NSFocusRingType.Default;
					btnAcceptAny.State = NSCellStateValue.Off;
					btnAcceptAny.FocusRingType = NSFocusRingType.None;
					break;

				case CertErrorAction.Any:
					btnReject.State = NSCellStateValue.Off;
					btnReject.FocusRingType = NSFocusRingType.None;
					btnAcceptThis.State = NSCellStateValue.Off;
					btnAcceptThis.FocusRingType = NSFocusRingType.None;
					btnAcceptAny.State = NSCellStateValue.On;
					btnAcceptAny.FocusRingType = NSFocusRingType.Default;
					break;
			}

			// Set the error string
			txtErrorMessage.StringValue = string.Format ("Connection was made to:\r\n\r\n{0}\r\n\r\nCertificate evaluation error: 0x{1:x8} - {2}".tr (),
				StationSpecifier,
				CertError.Error,
				HRESULT.GetProxyErrorString (CertError.Error));
		}

		// Handle things
		private void OnCancel (object sender, EventArgs e)
		{
			Canceled = true;
			// Assumes the window was presented as a sheet, since it ends the sheet through
			// SheetParent.
			Window.SheetParent.EndSheet ((NSWindow)Window);
		}
		
		/// <summary>
		/// Checks Reject, then AcceptThis, then AcceptAny. If no cell is on, Action keeps its
		/// earlier value. Canceled is left false.
		/// </summary>
		private void OnOk (object sender, EventArgs e)
		{
			// Parse the button states
			if (btnReject.State == NSCellStateValue.On)
			{
				CertError.Action = CertErrorAction.Reject;
			}
			else if (btnAcceptThis.State == NSCellStateValue.On)
			{
				CertError.Action = CertErrorAction.Allow;
			}
			else if (btnAcceptAny.State == NSCellStateValue.On)
			{
				CertError.Action = CertErrorAction.Any;
			}
			
			// Close the window
			Window.SheetParent.EndSheet ((NSWindow)Window);
		}
		#endregion
	}
}
