using Foundation;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Langauge;
using System;
using System.CodeDom.Compiler;

namespace Pha_Mac
{
	[Register ("HostPINDialog")]
	public class HostPINDialog : AppKit.NSWindow
	{
		public HostPINDialog (ObjCRuntime.NativeHandle handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public HostPINDialog (NSCoder coder) : base (coder)
		{
		}
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}

	[Register ("HostPINDialogController")]
	public class HostPINDialogController : AppKit.NSWindowController
	{
		public HostPINDialogController (ObjCRuntime.NativeHandle handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public HostPINDialogController (NSCoder coder) : base (coder)
		{
		}

		public HostPINDialogController () : base ("HostPINDialog")
		{
		}

		[Outlet]
		AppKit.NSTextField txtHostPIN { get; set; }

		[Action ("onClose:")]
		void onClose (NSObject sender)
		{
			this.Window.Close ();
		}

		public override void AwakeFromNib ()
		{
			this.Window.CollectionBehavior = AppKit.NSWindowCollectionBehavior.CanJoinAllSpaces;

			if (HostModuleState.Instance.ServerMode != HostServerMode.HostView) {
				this.Window.Title = "PROXY Pro Host on Demand PIN";
			}
			txtHostPIN.StringValue = Proxy.Mono.Host.PhSettings.Settings.Instance.HostPIN;
			base.AwakeFromNib ();
		}

		public void UpdatePIN ()
		{
			txtHostPIN.StringValue = Proxy.Mono.Host.PhSettings.Settings.Instance.HostPIN;
		}

		//strongly typed window accessor
		public new HostPINDialog Window {
			get {
				return (HostPINDialog)base.Window;
			}
		}

		void ReleaseDesignerOutlets ()
		{
			if (txtHostPIN != null) {
				txtHostPIN.Dispose ();
				txtHostPIN = null;
			}
		}
	}

	[Register ("HostSettings")]
	public class HostSettings : AppKit.NSWindow
	{
		public event EventHandler<EventArgs> BeforeOrderFront;

		public HostSettings (ObjCRuntime.NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		[Export("initWithCoder:")]
		public HostSettings (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void OrderFront (Foundation.NSObject sender)
		{
			if (BeforeOrderFront != null) {
				BeforeOrderFront (this, EventArgs.Empty);
			}
			base.OrderFront (sender);
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
