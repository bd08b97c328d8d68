/*
 * Registers a plain window class under the Objective-C name AskUserAsync so a nib can create it;
 * both constructors only pass through to the base window.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace Pha_Mac
{
    [Register("AskUserAsync")]
    public class AskUserAsync : NSWindow
    {

        public AskUserAsync(NativeHandle handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AskUserAsync(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
