/*
 * Captures mouse and keyboard events as objects to send later. Each stores its call's arguments,
 * and SendMessage passes them unchanged to the IOutboundHandler it is given. The wire format is
 * therefore decided by whichever handler is current at send time.
 */
using System;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	internal class MouseMessage : IMessageStorage
	{
		private MouseControl Event;
		private MouseKeyState Flags;
		private int X, Y;
		private int WheelData;

		public MouseMessage(MouseControl Event, MouseKeyState Flags, int X, int Y, int WheelData)
		{
			this.Event = Event;
			this.Flags = Flags;
			this.X = X;
			this.Y = Y;
			this.WheelData = WheelData;
		}

		public void SendMessage(IOutboundHandler outboundHandler)
		{
			outboundHandler.SendMouseMessage(Event, Flags, X, Y, WheelData);
		}
	}

	internal class KeyboardMessage : IMessageStorage
	{
		private byte WinVirtualKeyCode;
		private uint RepetitionCount;
		private bool KeyUp;
		private ushort ScanCode;

		public KeyboardMessage(byte WinVirtualKeyCode, uint RepetitionCount, bool KeyUp, ushort ScanCode)
		{
			this.WinVirtualKeyCode = WinVirtualKeyCode;
			this.RepetitionCount = RepetitionCount;
			this.KeyUp = KeyUp;
			this.ScanCode = ScanCode;
		}

		public void SendMessage(IOutboundHandler outboundHandler)
		{
			outboundHandler.SendKeyboardMessage(WinVirtualKeyCode, RepetitionCount, KeyUp, ScanCode);
		}
	}
}
