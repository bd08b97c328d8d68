using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Pha_Mac
{
	[Register("AskUserAsyncController")]
	public class AskUserAsyncController : NSWindowController
	{
		#region Private variables

		/// <summary>
		/// Set by a button or by closing the window; released once per wait.
		/// </summary>
		System.Threading.AutoResetEvent ButtonPress;
		string Title;
		string Question;
		NSAlertStyle Style;
		string [] Buttons;
		/// <summary>
		/// Stays 0 unless a button action stores 1, 2 or 3.
		/// </summary>
		int Answer = 0;

		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public AskUserAsyncController(NativeHandle handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public AskUserAsyncController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		///   Retrieves the answer.
		/// </summary>
		/// <returns>
		///   1, 2 or 3, or 0 if the window was closed without a button
		/// </returns>
		public async Task<int> GetAnswer()
		{
			// The wait runs on a pool thread so the caller's thread, often the main thread that
			// delivers button actions, is not blocked. Answer is read after the event fires, so it
			// is 0 when only the window was closed.
			await Task.Run(() => ButtonPress.WaitOne());
			return Answer;
		}

		// Call to load from the XIB/NIB file
		public AskUserAsyncController(string title, string question, NSAlertStyle style, string [] buttons) : base("AskUserAsync")
		{
			// Starts unsignalled so GetAnswer waits until a button or close releases it.
			ButtonPress = new System.Threading.AutoResetEvent(false);
			Title = title;
			Question = question;
			Style = style;
			// A null or empty list becomes a single "Ok" button, so Buttons[0] below always
			// exists.
			if (buttons == null || buttons.Length == 0)
				Buttons = new string [] { "Ok" };
			else
				Buttons = buttons;
		}

		#endregion

		//strongly typed window accessor
		public new AskUserAsync Window
		{
			get { return (AskUserAsync) base.Window; }
		}

		/// <summary>
		///   Lays out the controls and add event handlers.
		/// </summary>
		public override void AwakeFromNib()
		{
			// Show the window on all spaces
			Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;

			// Ensure the right title of window
			Window.Title = Title;

			// Release the waiting caller when the window is closed
			Window.WillClose += OnWillClose;

			// Ensure the question is asked...
			txtQuestion.StringValue = Question;

			// Lengths above 3 match no case, leaving all buttons at their designer positions with
			// the default titles for 2 and 3.
			int numButtons = Buttons?.Length ?? 1;
			// All Buttons have the same design, so they all will have same size...
			btnButton1.Title = Buttons [ 0 ];
			CGRect btn1 = btnButton1.Frame;
			CGRect btn2 = btnButton2.Frame;
			CGRect btn3 = btnButton3.Frame;
			switch (numButtons)
			{
				case 1:
					// One Button -- that means the middle...
					// All Buttons have the same design, so they all will have same size...
					btnButton1.Title = Buttons [ 0 ];
					// Only the x origin changes; the y stays at the button's designer position.
					btnButton1.SetFrameOrigin(new CGPoint(Window.Frame.Width / 2 - btn1.Width / 2, btn1.Top));
					btnButton2.Hidden = true;
					btnButton3.Hidden = true;
					break;
				case 2:
					// Two Buttons -- one in the half...
					// All Buttons have the same design, so they all will have same size...
					btnButton1.Title = Buttons [ 0 ];
					// Button centres sit at width/(n+1) steps: for a 600-point window with two
					// buttons, centres at 200 and 400.
					btnButton1.SetFrameOrigin(new CGPoint(Window.Frame.Width / 3 - btn1.Width / 2, btn1.Top));
					btnButton2.Title = Buttons [ 1 ];
					btnButton2.SetFrameOrigin(new CGPoint(2 * Window.Frame.Width / 3 - btn2.Width / 2, btn2.Top));
					btnButton3.Hidden = true;
					break;
				case 3:
					// Three Buttons -- one in each 1/3 section...
					// All Buttons have the same design, so they all will have same size...
					btnButton1.Title = Buttons [ 0 ];
					btnButton1.SetFrameOrigin(new CGPoint(Window.Frame.Width / 4 - btn1.Width / 2, btn1.Top));
					btnButton2.Title = Buttons [ 1 ];
					btnButton2.SetFrameOrigin(new CGPoint(2 * Window.Frame.Width / 4 - btn2.Width / 2, btn2.Top));
					btnButton3.Title = Buttons [ 2 ];
					btnButton3.SetFrameOrigin(new CGPoint(3 * Window.Frame.Width / 4 - btn3.Width / 2, btn3.Top));
					break;
			}
		}

		/// <summary>
		///   Called if the Window is closed - signals the waiting caller
		/// </summary>
		void OnWillClose(object sender, EventArgs e)
		{
			ButtonPress.Set();
		}

		/// <summary>
		///   Stores the answer, signals the waiting caller and closes the Window
		/// </summary>
		void Terminate(int answer)
		{
			Answer = answer;
			// Signal before closing: Close raises WillClose, which sets the event again; an
			// AutoResetEvent set twice stays signalled only once, so the answer stored here wins.
			ButtonPress.Set();
			Window.Close();
		}

		#region Actions and Delegates

		[Action("actionButton1:")]
		void actionButton1(NSObject sender)
		{
			Terminate(1);
		}

		[Action("actionButton2:")]
		void actionButton2(NSObject sender)
		{
			Terminate(2);
		}

		[Action("actionButton3:")]
		void actionButton3(NSObject sender)
		{
			Terminate(3);
		}

		#endregion

		#region Designer Stuff

		[Outlet]
		NSButton btnButton1 { get; set; }

		[Outlet]
		NSButton btnButton2 { get; set; }

		[Outlet]
		NSButton btnButton3 { get; set; }

		[Outlet]
		NSTextField txtQuestion { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (txtQuestion != null)
			{
				txtQuestion.Dispose();
				txtQuestion = null;
			}

			if (btnButton1 != null)
			{
				btnButton1.Dispose();
				btnButton1 = null;
			}

			if (btnButton2 != null)
			{
				btnButton2.Dispose();
				btnButton2 = null;
			}

			if (btnButton3 != null)
			{
				btnButton3.Dispose();
				btnButton3 = null;
			}
		}

		#endregion
	}
}
