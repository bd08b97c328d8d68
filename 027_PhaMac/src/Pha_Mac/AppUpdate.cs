/*
 * Registers a plain window class under the Objective-C name AppUpdate so a nib can create it; it
 * adds no behaviour.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Pha_Mac
{
    [Register("AppUpdate")]
    public class AppUpdate : NSWindow
    {

        public AppUpdate(NativeHandle handle) : base(handle) { }

        [Export("initWithCoder:")]
        public AppUpdate(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
