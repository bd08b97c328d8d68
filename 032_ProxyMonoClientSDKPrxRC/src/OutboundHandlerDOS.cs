/*
 * Implements DOS-mode output with empty methods, so mouse and keyboard input is discarded and
 * nothing is written.
 */
using System;
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	internal class OutboundHandlerDOS : IOutboundHandler
	{
		public void Init(BinaryWriter Writer)
		{
		}

		public void SendMouseMessage(MouseControl Event, MouseKeyState Flags, int X, int Y, int WheelData)
		{
		}

		public void SendKeyboardMessage(byte WinVirtualKeyCode, uint RepetitionCount, bool KeyUp, ushort ScanCode)
		{
		}
	}
}
