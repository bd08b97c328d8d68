/*
 * Routes mouse and keyboard events to an outbound handler that writes them to a stream, and
 * buffers them while no stream is attached. The Stream setter builds a BinaryWriter, creates the
 * handler for the last requested screen protocol through SwitchMode, and then replays the buffered
 * events in arrival order. SwitchMode can be called before or after the stream is set: it always
 * records the mode, but only builds a handler once a writer exists. Every public entry point
 * funnels into SendMouseMessage or SendKeyboardMessage, and all shared state is guarded by one
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    public class OutboundManager
    {
        public OutboundManager()
        {
            // With no writer and no handler, every event is queued until Stream is set, and DOS is
            // the mode applied then unless SwitchMode is called first.
            this.outgoingStreamWriter = null;
            lastMode = ScreenProtocol.DOS;
        }

        /// <summary>
        /// The lock is held across handler creation and replay, so no new event can reach the
        /// handler ahead of older queued ones; SwitchMode takes the same lock again, which is
        /// allowed because Monitor locks are reentrant.
        /// </summary>
        public Stream Stream
        {
            set
            {
                lock (outboundLock)
                {
                    if (value == null) {
                        // Clearing the handler sends later events back into the queue.
                        outboundHandler = null;
                        return;
                    }

                    outgoingStreamWriter = new BinaryWriter(value);
                    // This must run before the replay loop, because replay writes through
                    // outboundHandler and needs the handler built here.
                    SwitchMode(lastMode);

                    while (storedMessages.Count > 0) {
                        storedMessages.Dequeue().SendMessage(outboundHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Switches the OutboundMessageHandler to the new mode if the OutboundMessageHandler is initialized.
        /// Otherwise, the new mode is stored and applied when the output stream is initialized.
        /// </summary>
        /// <param name="NewMode">The new screen protocol mode</param>
        public void SwitchMode(ScreenProtocol NewMode)
        {
            lock (outboundLock)
            {
                // The mode is stored even when no writer exists, so an unsupported mode set early
                // is only thrown when Stream is later assigned.
                lastMode = NewMode;

                if (outgoingStreamWriter == null) {
                    return;
                }

                // Each call builds a fresh handler on the existing writer; Windows and UMSC use
                // the same handler type.
                switch (NewMode)
                {
                    case ScreenProtocol.Windows:
                        outboundHandler = new OutboundHandlerWindows();
                        outboundHandler.Init(outgoingStreamWriter);
                        break;
                    case ScreenProtocol.UMSC:
                        outboundHandler = new OutboundHandlerWindows();
                        outboundHandler.Init(outgoingStreamWriter);
                        break;
                    case ScreenProtocol.DOS:
                        outboundHandler = new OutboundHandlerDOS();
                        outboundHandler.Init(outgoingStreamWriter);
                        break;
                    default:
                        throw new NotImplementedException(String.Format("Screen protocol {0} not implemented", NewMode.ToString()));
                }
            }
        }

        public void OnLButtonDblClk(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B1_DOWN, Flags, point.X, point.Y, 0);
        }

        public void OnLButtonDown(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B1_DOWN, Flags, point.X, point.Y, 0);
        }

        public void OnLButtonUp(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B1_UP, Flags, point.X, point.Y, 0);
        }

        public void OnMouseMove(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT, Flags, point.X, point.Y, 0);
        }

        public void OnRButtonDblClk(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B2_DOWN, Flags, point.X, point.Y, 0);
        }

        public void OnRButtonDown(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B2_DOWN, Flags, point.X, point.Y, 0);
        }

        public void OnRButtonUp(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B2_UP, Flags, point.X, point.Y, 0);
        }

        public void OnMButtonDblClk(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B3_DOWN, Flags, point.X, point.Y, 0);
        }

        public void OnMButtonDown(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B3_DOWN, Flags, point.X, point.Y, 0);
        }

        public void OnMButtonUp(MouseKeyState Flags, Point point)
        {
            SendMouseMessage(MouseControl.SF_MOVEMENT | MouseControl.SF_B3_UP, Flags, point.X, point.Y, 0);
        }

        /// <summary>
        /// Only wheel events carry a nonzero WheelData; every other mouse event passes 0.
        /// </summary>
        public void OnMouseWheel(MouseKeyState Flags, Point point, int nDelta)
        {
            SendMouseMessage(MouseControl.SF_WHEEL, Flags, point.X, point.Y, nDelta);
        }

        public void OnXButtonDblClk(MouseKeyState Flags, Point point, XButton Button)
        {
            // Any XButton value other than XBUTTON1 maps to button 5, and unlike the other buttons
            // no SF_MOVEMENT flag is added.
            SendMouseMessage((Button == XButton.XBUTTON1) ? MouseControl.SF_B4_DOWN : MouseControl.SF_B5_DOWN,
                Flags, point.X, point.Y, 0);
        }

        public void OnXButtonDown(MouseKeyState Flags, Point point, XButton Button)
        {
            SendMouseMessage((Button == XButton.XBUTTON1) ? MouseControl.SF_B4_DOWN : MouseControl.SF_B5_DOWN,
                Flags, point.X, point.Y, 0);
        }

        public void OnXButtonUp(MouseKeyState Flags, Point point, XButton Button)
        {
            SendMouseMessage((Button == XButton.XBUTTON1) ? MouseControl.SF_B4_UP : MouseControl.SF_B5_UP,
                Flags, point.X, point.Y, 0);
        }


        public void OnKeyDown(byte WinVirtualKeyCode, uint RepetitionCount, ushort ScanCode)
        {
            // Key down and key up share one path and differ only in the KeyUp flag.
            SendKeyboardMessage(WinVirtualKeyCode, RepetitionCount, false, ScanCode);
        }

        public void OnKeyUp(Byte WinVirtualKeyCode, UInt32 RepetitionCount, UInt16 ScanCode)
        {
            SendKeyboardMessage(WinVirtualKeyCode, RepetitionCount, true, ScanCode);
        }




        /// <summary>
        /// Writes straight through the handler when one exists; otherwise it stores a MouseMessage
        /// for replay when a stream is attached.
        /// </summary>
        private void SendMouseMessage(MouseControl Event, MouseKeyState Flags, Int32 X, Int32 Y, Int32 WheelData)
        {
            lock (outboundLock)
            {
                if (outboundHandler != null) {
                    outboundHandler.SendMouseMessage(Event, Flags, X, Y, WheelData);
                    return;
                }

                // The check runs before enqueueing, so the queue tops out at MAX_STORED_MESSAGES +
                // 1: with 1024 queued nothing is dropped and the count becomes 1025; on the next
                // call the oldest entry is dropped and the count stays at 1025.
                if (storedMessages.Count > MAX_STORED_MESSAGES) {
                    storedMessages.Dequeue();
                }

                storedMessages.Enqueue(new MouseMessage(Event, Flags, X, Y, WheelData));
            }
        }

        /// <summary>
        /// Mirrors SendMouseMessage, so keyboard and mouse events share one queue and keep their
        /// relative order on replay.
        /// </summary>
        private void SendKeyboardMessage(Byte WinVirtualKeyCode, UInt32 RepetitionCount, bool KeyUp, UInt16 ScanCode)
        {
            lock (outboundLock)
            {
                if (outboundHandler != null) {
                    outboundHandler.SendKeyboardMessage(WinVirtualKeyCode, RepetitionCount, KeyUp, ScanCode);
                    return;
                }

                if (storedMessages.Count > MAX_STORED_MESSAGES) {
                    storedMessages.Dequeue();
                }

                storedMessages.Enqueue(new KeyboardMessage(WinVirtualKeyCode, RepetitionCount, KeyUp, ScanCode));
            }
        }

        /// <summary>
        /// These three fields, together with storedMessages, are read and written only under
        /// outboundLock.
        /// </summary>
        private BinaryWriter outgoingStreamWriter;
        private IOutboundHandler outboundHandler;
        private ScreenProtocol lastMode;

        private object outboundLock = new object();
        private const int MAX_STORED_MESSAGES = 1024;
        private Queue<IMessageStorage> storedMessages = new Queue<IMessageStorage>();
    }
}
