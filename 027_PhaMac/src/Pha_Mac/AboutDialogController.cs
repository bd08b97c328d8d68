/*
 * Controls the About window loaded from the "AboutDialog" nib and fills it in once the nib has
 * woken. AwakeFromNib lets the window join all spaces, centers it, and builds the version label
 * from the bundle's short version string plus the process architecture. It also swaps the product
 * name and window title when the host's server mode is not Managed. ShowMessage shows or hides the
 * message label and resizes the window to match, and ReleaseDesignerOutlets disposes the three
 * outlets the nib connects.
 */
using System;
using System.Runtime.InteropServices;

using Foundation;
using AppKit;
using CoreGraphics;

namespace Pha_Mac
{
	[Register ("AboutDialogController")]
	public class AboutDialogController : NSWindowController
	{
		[Outlet]
		NSTextField txtMessage { get; set; }

		[Outlet]
		NSTextField txtProduct { get; set; }

		[Outlet]
		NSTextField txtVersion { get; set; }

		void ReleaseDesignerOutlets ()
		{
			// Each outlet is disposed and then set to null, so a later call skips outlets that are
			// already released.
			if (txtMessage is not null) {
				txtMessage.Dispose ();
				txtMessage = null;
			}
			if (txtVersion is not null) {
				txtVersion.Dispose ();
				txtVersion = null;
			}
			if (txtProduct is not null) {
				txtProduct.Dispose ();
				txtProduct = null;
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public AboutDialogController (ObjCRuntime.NativeHandle handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public AboutDialogController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public AboutDialogController () : base ("AboutDialog")
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		public override void AwakeFromNib ()
		{
            Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;
            Window.Center ();

			txtVersion.StringValue = string.Format ("Version {0}", NSBundle.MainBundle.InfoDictionary ["CFBundleShortVersionString"]);   
			// Any architecture other than X64 is labelled "Arm64" here.
			var arch = RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64 ? "x64" : "Arm64";           
            // An x64 process on an Arm64 OS replaces the label, so the text reads, for example, "
            // (x64 running on Arm64)" instead of " (x64)".
            if (RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.X64 &&
                RuntimeInformation.OSArchitecture      == System.Runtime.InteropServices.Architecture.Arm64)
				arch = "x64 running on Arm64";
            // Appended to the version text set above, which yields something like "Version 2.0
            // (Arm64)".
            txtVersion.StringValue += string.Format (" ({0})", arch );

			// if the host isn't running in managed mode (couldn't find another way) we'll just infer that we're running
			// in Host On Demand mode                
            if (Proxy.Mono.Common.Host.HostModuleState.Instance.ServerMode != Proxy.Mono.Common.Host.HostServerMode.Managed)
			{
				txtProduct.StringValue = "PROXY Pro Host On Demand";
				Window.Title = "PROXY Pro Host On Demand";
			}
        }

		public bool ShowMessage {
			get { return showMessage; }
			set {
				showMessage = value;
				txtMessage.Hidden = !showMessage;
				// Only the height changes; the frame's origin and width are kept.
				var f = Window.Frame;
				// The taller 294 leaves room for the message label, and 215 is the height without
				// it.
				f.Height = showMessage ? 294 : 215;
				Window.SetFrame (f, true);
			}
		}

        #region Properties
        private bool showMessage;
        public new AboutDialog Window {
			get { return (AboutDialog)base.Window; }
        }
        #endregion
    }
}
