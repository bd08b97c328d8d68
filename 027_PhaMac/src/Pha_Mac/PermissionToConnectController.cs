/*
 * Shows a window asking whether a gateway may connect for remote control, and records the answer
 * in Granted. AwakeFromNib wires the buttons, starts an optional one-second countdown and lists
 * the active users, keeping that list current through ActiveUsers events. Yes, No, CloseDialog and
 * an expired countdown all set Granted and then run CloseImp, which stops the timer, unsubscribes
 * and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using AppKit;
using ObjCRuntime;

using Proxy.Mono.Host.PhServer;

namespace Pha_Mac
{
	public partial class PermissionToConnectController : NSWindowController
	{
		/// <summary>
		/// Permission is compared against this value: when the countdown runs out, a match rejects
		/// the request and any other value grants it.
		/// </summary>
		const int REJECT_AFTER_N_SECONDS = 1;

		public bool Granted { get; private set; }

		int Permission { get; set; }
		int Time { get; set; }
		NSTimer Timer { get; set; }
		string Gateway { get; set; }
		List<string> Users { get; set; }
		bool OwnActiveUsersDlg { get; set; }

		#region Constructors

		// Called when created from unmanaged code
		public PermissionToConnectController(NativeHandle handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public PermissionToConnectController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public PermissionToConnectController(int permission, int time, string gateway) : base("PermissionToConnect")
		{
			Permission = permission;
			Time = time;
			Gateway = gateway;
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
			Granted = false;
			OwnActiveUsersDlg = false;
		}

		#endregion

		//strongly typed window accessor
		public new PermissionToConnect Window {
			get {
				return (PermissionToConnect)base.Window;
			}
		}

		public override void AwakeFromNib ()
		{
			Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;
			btnYes.Activated += OnYes;
			btnNo.Activated += OnNo;
			btnDetails.Activated += OnDetails;
			txtCountdown.StringValue = "";
			// A Time of zero creates no timer, so the dialog stays open until a button or
			// CloseDialog ends it.
			if (Time != 0)
			{
				RefreshTimerMessage();
				Timer = NSTimer.CreateRepeatingScheduledTimer(1.0,delegate(NSTimer t) { OnTimer(t); });
				// Also registering the timer for the modal panel mode lets it tick while the run
				// loop is in that mode.
				NSRunLoop.Current.AddTimer(Timer, NSRunLoopMode.ModalPanel);
			}
			else
			{
				txtCountdownMessage.StringValue = string.Format("Waiting indefinitely for user input...");
			}

			// Subscribe to user notifications
			Users = ActiveUsers.Instance.Records.Select(v => v.AuthenticatedName).ToList();
			ShowCurrentUsersAndGatewayMessage();
			ActiveUsers.Instance.ActiveUserAdded += OnActiveUserAdded;
			ActiveUsers.Instance.ActiveUserRemoved += OnActiveUserRemoved;
		}

		void OnActiveUserAdded(object sender, ActiveUserEventArgs e)
		{
			// UIKit and AppKit classes must only be used from the main thread
			if (!NSThread.Current.IsMainThread)
			{
				InvokeOnMainThread(() => AddUserToMessage(e.Record.AuthenticatedName));
			}
			else
			{
				AddUserToMessage(e.Record.AuthenticatedName);
			}
		}

		void OnActiveUserRemoved(object sender, ActiveUserEventArgs e)
		{
			// UIKit and AppKit classes must only be used from the main thread
			if (!NSThread.Current.IsMainThread)
			{
				InvokeOnMainThread(() => RemoveUserFromMessage(e.Record.AuthenticatedName));
			}
			else
			{
				RemoveUserFromMessage(e.Record.AuthenticatedName);
			}
		}

		public void AddUserToMessage(string user)
		{
			if (user == null)
				return;

			if (Users == null)
				Users = new List<string>();
			if (!Users.Contains(user))
			{
				Users.Add(user);
				ShowCurrentUsersAndGatewayMessage();
			}
		}

		public void RemoveUserFromMessage(string user)
		{
			if (user == null || Users == null)
				return;
			
			if (Users.Contains(user))
			{
				Users.Remove(user);
				ShowCurrentUsersAndGatewayMessage();
			}
		}

		void ShowCurrentUsersAndGatewayMessage()
		{
			// With gateway G and users a and b, the text is "Gateway G wants to connect for remote
			// control on behalf of a and b."; with no users it ends right after "remote control".
			string msg = String.Format("Gateway {0} wants to connect for remote control", Gateway);
			int count = 0;
			foreach (string u in Users)
			{
				msg += (count == 0 ? String.Format(" on behalf of {0}", u) : String.Format(" and {0}", u));
				count++;
			}
			msg += ".";
			txtUserMessage.StringValue = msg;
		}

		void RefreshTimerMessage()
		{
			if (Permission == REJECT_AFTER_N_SECONDS)
			{
				txtCountdownMessage.StringValue = string.Format("Time remaining before automatic rejection:");
				txtCountdown.StringValue = string.Format("{0} seconds", Time);
			}
			else
			{
				txtCountdownMessage.StringValue = string.Format("Time remaining before automatic acceptance:");
				txtCountdown.StringValue = string.Format("{0} seconds", Time);
			}
		}

		void OnTimer(NSTimer timer)
		{
			// Starting from Time 3, the first two ticks show 2 and then 1 seconds, and the third
			// tick decides, so the dialog closes about Time seconds after it opens.
			if (Time - 1 > 0)
			{
				Time = Time - 1;
				RefreshTimerMessage();
			}
			else
			{
				if (Permission == REJECT_AFTER_N_SECONDS)
				{
					Granted = false;
				}
				else
				{
					Granted = true;
				}
				CloseImp();
			}
		}

		void StopTimer()
		{
			if (Timer != null && Timer.IsValid)
			{
				Timer.Invalidate();
				Timer = null;
			}
		}

		void OnDetails(object sender, EventArgs e)
		{
			// The returned flag is remembered so that CloseImp can call ShowActiveUsers(true) once
			// this dialog closes.
			OwnActiveUsersDlg = AppController.Instance.ShowActiveUsers(false);
		}

		void CloseImp()
		{
			// The timer is stopped first so it cannot fire OnTimer again after the window is gone,
			// and unsubscribing keeps user events from updating a closed window.
			StopTimer();
			UnsubscribeFromUserNotifications();			// Stop listening to user notifications
			Window.Close();
			if (OwnActiveUsersDlg)
			{
				AppController.Instance.ShowActiveUsers(true);
				// The flag is cleared so a later CloseImp call does not call ShowActiveUsers(true)
				// again.
				OwnActiveUsersDlg = false;
			}
		}

		void OnYes(object sender, EventArgs e)
		{
			Granted = true;
			CloseImp();
		}

		void OnNo(object sender, EventArgs e)
		{
			Granted = false;
			CloseImp();
		}

		public void CloseDialog()
		{
			// An external close counts as a refusal, and Granted is set before closing so it
			// already holds the answer when the window goes away.
			Granted = false;
			CloseImp();
		}

		void UnsubscribeFromUserNotifications()
		{
			ActiveUsers.Instance.ActiveUserAdded -= OnActiveUserAdded;
			ActiveUsers.Instance.ActiveUserRemoved -= OnActiveUserRemoved;
		}
	}
}
