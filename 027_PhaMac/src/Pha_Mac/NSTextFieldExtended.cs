/*
 * A text field that handles the editing shortcuts Cmd+X, C, V, Z and A, plus Cmd+Shift+Z for redo,
 * by itself. It sends the matching editing action through the application and reports the key as
 * handled. Modifier flags are reduced to the device-independent set and compared exactly, with
 * Caps Lock allowed as an extra flag. Combinations that add Option or Control fall through to the
 * base handling.
 */
using AppKit;
using Foundation;

namespace Pha_Mac
{
    [Register ("NSTextFieldExtended")]
    public class NSTextFieldExtended : NSTextField
    {
		public NSTextFieldExtended (ObjCRuntime.NativeHandle handle) : base (handle)
		{
		}

		public override bool PerformKeyEquivalent (NSEvent e)
        {
            if (e.Type == NSEventType.KeyDown)
			{
				// Lowercasing lets Shift or Caps Lock input such as "Z" still match the lowercase
				// cases, which the redo branch depends on.
				string key = e.CharactersIgnoringModifiers.ToLower();

				// Cmd key
				if ((e.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.CommandKeyMask ||
					// Cmd + CapsLock key
					(e.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.AlphaShiftKeyMask))
				{
					switch (key)
					{
						case "x":
							// A null target makes the application deliver the action to the first
							// responder, which is the active editor of this field.
							NSApplication.SharedApplication.SendAction (new ObjCRuntime.Selector ("cut:"), null, this);
							return true;
						case "c":
							NSApplication.SharedApplication.SendAction (new ObjCRuntime.Selector ("copy:"), null, this);
							return true;
						case "v":
							NSApplication.SharedApplication.SendAction (new ObjCRuntime.Selector ("paste:"), null, this);
							return true;
						case "z":
							NSApplication.SharedApplication.SendAction (new ObjCRuntime.Selector ("undo:"), null, this);
							return true;
						case "a":
							// Select all
							NSApplication.SharedApplication.SendAction (new ObjCRuntime.Selector ("selectAll:"), null, this);
							return true;
					}
				}
				else
				if ((e.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask) ||
					// Cmd + Shift + CapsLock key
					(e.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask | NSEventModifierMask.AlphaShiftKeyMask))
				{
					// Redo
					if (key == "z")
					{
						NSApplication.SharedApplication.SendAction (new ObjCRuntime.Selector ("redo:"), null, this);
						return true;
					}
				}

			}

			// Non-key-down events, other keys and other modifier combinations get the default
			// handling.
			return base.PerformKeyEquivalent(e);
        }
    }
}
