/*
 * Encodes mouse and keyboard input for the Windows mode and writes it to the writer given to Init,
 * which must be called before sending. Each message is an opcode byte, a 16-bit length of 8 and 8
 * payload bytes. Each message is built in a MemoryStream, then written and flushed as one block.
 */
using System;
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	public class OutboundHandlerWindows : IOutboundHandler
	{
		private BinaryWriter writer;

		public void Init(BinaryWriter Writer)
		{
			writer = Writer;
		}

		public void SendMouseMessage(MouseControl Event, MouseKeyState Flags, int X, int Y, int WheelData)
		{
			byte[] outBuffer;

			using (var ms = new MemoryStream(16)) {
				using (var bw = new BinaryWriter(ms)) {
					bw.Write((byte)18);
					bw.Write((ushort)8); // size of the struct below
					bw.Write((ushort)Event);
					// Values are cast to ushort, keeping the low 16 bits; a wheel value of -120
					// goes out as 0xFF88.
					bw.Write((ushort)X);
					bw.Write((ushort)Y);
					bw.Write((ushort)WheelData);
					bw.Flush();
					outBuffer = ms.ToArray();
				}
			}

			writer.Write(outBuffer);
			writer.Flush();
		}

		public void SendKeyboardMessage(byte WinVirtualKeyCode, uint RepetitionCount, bool KeyUp, ushort ScanCode)
		{
			Debug.Log.WriteInfo(0x800000ul, "KEYBOARD: {0} {1} {2} {3:x}", WinVirtualKeyCode, RepetitionCount, KeyUp?"UP":"DOWN", ScanCode);

			byte vkCode;
			ushort scanCode = ScanCode;
			byte flags;

			// Use what we get from the client when running on Windows
			vkCode = WinVirtualKeyCode;

			if (KeyUp) {
				flags = 0x80;
			}
			else {
				flags = 0;
			}

			byte[] outBuffer;

			using (var ms = new MemoryStream(16)) {
				using (var bw = new BinaryWriter(ms)) {
					bw.Write((byte)17);
					bw.Write((ushort)8); // size of the struct below
					bw.Write(vkCode);
					bw.Write(flags);
					bw.Write(scanCode);
					bw.Write((ushort)0); // dwFlags
					bw.Write((ushort)0); // dwExtraInfo
					bw.Flush();
					outBuffer = ms.ToArray();
				}
			}

			writer.Write(outBuffer);
			writer.Flush();
		}
	}
}
