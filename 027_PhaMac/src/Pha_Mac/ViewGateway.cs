/*
 * Window class registered with Objective-C as ViewGateway, created from a native handle or a nib
 * archive; it adds no behaviour of its own.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace Pha_Mac
{
    [Register ("ViewGateway")]
    public class ViewGateway : NSWindow
    {
        #region Constructors
        public ViewGateway (NativeHandle handle) : base (handle)
        {
            Initialize ();
        }
        
        [Export ("initWithCoder:")]
        public ViewGateway (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }

        void ReleaseDesignerOutlets ()
        {
        }
        #endregion
    }
}
