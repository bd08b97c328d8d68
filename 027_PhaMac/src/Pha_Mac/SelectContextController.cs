/*
 * Shows a window with a context string and records which of its three buttons closed it. The
 * string-taking constructor stores the text, AwakeFromNib copies it into the GatewayContext field,
 * and each button action sets Result, ends the modal session and closes the window. The code that
 * opened it reads Result afterwards: 0 for Cancel, 1001 for JustForNow, 1000 for SavePermanently.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using SystemConfiguration;

using Proxy.Com.Service.Platform.Info;
using Proxy.Com.Client.Platform.Info;

using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Client.PhSettings;

namespace Pha_Mac
{
	public partial class SelectContextController : NSWindowController
	{
		private string context_ = "";

		#region Constructors

		// Called when created from unmanaged code
		public SelectContextController (NativeHandle handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SelectContextController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public SelectContextController (string Context) : base ("SelectContext")
		{
			this.context_ = Context;
		}
		#endregion

		public nint Result = 0;
		public override void AwakeFromNib ()
		{
			// Set before base.AwakeFromNib so the window can appear on every Space.
			Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;

			base.AwakeFromNib ();

			// GatewayContext is filled here because outlets are only connected once the nib has
			// loaded.
			this.GatewayContext.StringValue = context_;
		}

		// Strongly typed window accessor
		public new SelectContext Window {
			get {
				return (SelectContext)base.Window;
			}
		}
		
		
		partial void Cancel (Foundation.NSObject sender)
		{
			// Result is set before StopModal, so its value is final when the modal loop returns to
			// the caller.
			this.Result = 0;

			NSApplication.SharedApplication.StopModal ();
			Window.Close ();

		}
		
		partial void JustForNow (Foundation.NSObject sender)
		{
			this.Result = 1001;

			NSApplication.SharedApplication.StopModal ();
			Window.Close ();

		}
		
		partial void SavePermanently (Foundation.NSObject sender)
		{
			this.Result = 1000;

			NSApplication.SharedApplication.StopModal ();
			Window.Close ();
		}
	}
}
