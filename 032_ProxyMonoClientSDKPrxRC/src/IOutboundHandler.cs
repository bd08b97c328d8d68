/*
 * Contract for sending mouse and keyboard input, with Init taking the BinaryWriter that later
 * messages are written to.
 */
using System.IO;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;
using Proxy.Mono.Transport.PrxNetClient;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    public interface IOutboundHandler
    {
        void Init(BinaryWriter Writer);
        void SendMouseMessage(MouseControl Event, MouseKeyState Flags, int X, int Y, int WheelData);
        void SendKeyboardMessage(byte WinVirtualKeyCode, uint RepetitionCount, bool KeyUp, ushort ScanCode);
    }
}
