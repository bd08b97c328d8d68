/*
 * Sets up the app's main window: it centers itself horizontally on the main screen when created,
 * passes each Update to its controller's UpdateState, and moves itself with the mouse. The drag
 * code uses the point stored by MouseDown, so a press must come before each drag.
 */
using Foundation;
using AppKit;            // NSWindow
using CoreGraphics;
using ObjCRuntime;

namespace Pha_Mac
{
    [Register ("MainWindow")]
    public class MainWindow : NSWindow
    {
        /// <summary>
        /// Press point in window coordinates, kept between MouseDown and MouseDragged.
        /// </summary>
        CGPoint draggingInitilaLocation = new CGPoint(0f, 0f);

        #region Constructors

        // Called when created from unmanaged code
        public MainWindow (NativeHandle handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public MainWindow (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        
        // Shared initialization code
        void Initialize ()
        {
            // X is the screen's left edge plus half the spare width. For example, a 1440-wide
            // screen and a 400-wide window give left + 520.
            CascadeTopLeftFromPoint(new CGPoint(NSScreen.MainScreen.Frame.Left + (NSScreen.MainScreen.Frame.Width - Frame.Width) / 2, 0));
        }
        
        #endregion

        public void AppClosing()
        {
        }
        
        public override void Update()
        {
            // The cast expects a MainWindowController, and it is skipped when no controller is
            // set.
            if (WindowController != null)
            {
                ((MainWindowController)WindowController).UpdateState();
            }
            base.Update();
        }

        public override void MouseDown(AppKit.NSEvent theEvent)
        {
            draggingInitilaLocation.X = theEvent.LocationInWindow.X;
            draggingInitilaLocation.Y = theEvent.LocationInWindow.Y;
            base.MouseDown(theEvent);
        }

        public override void MouseDragged(AppKit.NSEvent theEvent)
        {
            // The origin shifts by the pointer's offset from the press point. For example,
            // pressing at (10,10) and dragging to (15,8) moves the window by (+5,-2).
            CGPoint newOrigin = new CGPoint(this.Frame.X - (draggingInitilaLocation.X - theEvent.LocationInWindow.X), this.Frame.Y - (draggingInitilaLocation.Y - theEvent.LocationInWindow.Y));
            this.SetFrameOrigin(newOrigin);
            base.MouseDragged(theEvent);
        }


        void ReleaseDesignerOutlets ()
        {
        }
    }
}
