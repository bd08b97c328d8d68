/*
 * Reads the DOS screen protocol from the host one command at a time and applies it to a text
 * screen built on the graphics display. Each InterpretNextCommand call reads one opcode byte and
 * its payload, then updates the screen or skips data that is not shown, such as palette and block
 * data. A text or graphics mode command creates the screen; row, scroll, cursor and end-of-screen
 * commands are read but ignored until then. The method returns which protocol should read the next
 * command, and an unknown or unexpected opcode throws StreamCorruptException.
 */
using System;
using System.IO;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// Raised when the host's screen data does not follow the protocol; the message text always
    /// starts with the same fixed phrase.
    /// </summary>
    public class StreamCorruptException : Transport.PrxNetClient.PrxNetClientException
    {
        public StreamCorruptException()
            : base("Screen data stream protocol corruption error", true)
        {
        }
        public StreamCorruptException(string MessageDetail)
            : base(string.Format("Screen data stream protocol corruption error: {0}", MessageDetail), true)
        {
        }
    }
    public class InboundHandlerDOS : InboundHandler
    {
        /// <summary>
        /// Debug category passed to every log call in this handler.
        /// </summary>
        private const ulong LOG_INCOMINGBYTES = 0x800000;

        BinaryReader reader;
        PrxGraphicsDisplay display;
        TextHostScreen textScreen;
        /// <summary>
        /// Text mode settings from the last CMD_TEXTMODE; its column count sizes every row read
        /// afterwards.
        /// </summary>
        DOS_TEXTMODE textMode;

        public InboundHandlerDOS(Stream InStream, PrxGraphicsDisplay Display)
        {
            Debug.Log.WriteInfo(LOG_INCOMINGBYTES, "InboundHandlerDOS construct");
            reader = new BinaryReader(InStream);
            display = Display;
            textScreen = null;
        }
        
        /// <summary>
        /// Consumes exactly one command from the stream and returns DOS unless a CMD_OSMODE asks
        /// for the Windows or simplified screen protocol.
        /// </summary>
        public ScreenProtocol InterpretNextCommand()
        {
            ScreenProtocol nextScreenProtocol = ScreenProtocol.DOS;
            HostDef.Cmd cmd = (HostDef.Cmd)(reader.ReadByte());

            Debug.Log.WriteInfo(LOG_INCOMINGBYTES, "InboundHandlerDOS.InterpretNextCommand: opcode = {0} [{1:x}]", cmd.ToString(), cmd);

            switch (cmd)
            {
                case HostDef.Cmd.CMD_ROWDATA:
                    // Host is providing a row of text
                    if (textMode.ncols == 0)
                        throw new StreamCorruptException("InboundHandlerDOS.InterpretNextCommand: Row data has zero column count");
                    // A row holds one entry per column of the current text mode, and it is always
                    // read in full even when no screen exists, so the stream stays aligned.
                    DOS_ROWDATA rowdata = new DOS_ROWDATA(textMode.ncols);
                    rowdata.Deserialize(reader);

                    if (textScreen != null)
                    {
                        textScreen.PutRow(rowdata.row, rowdata.data, 0u, textScreen.Columns);
                    }
                    break;
                case HostDef.Cmd.CMD_SCROLLUP:
                    uint UpCount = reader.ReadByte();
                    if (textScreen != null)
                    {
                        textScreen.ScrollUp(UpCount);
                    }
                    break;
                case HostDef.Cmd.CMD_SCROLLDOWN:
                    uint DownCount = reader.ReadByte();
                    if (textScreen != null)
                    {
                        textScreen.ScrollDown(DownCount);
                    }
                    break;
                case HostDef.Cmd.CMD_EOS:
                    if (textScreen != null)
                    {
                        textScreen.EndOfScreen();
                    }
                    break;
                case HostDef.Cmd.CMD_CURSORPOS:
                    byte col = reader.ReadByte();
                    byte row = reader.ReadByte();
                    if (textScreen != null)
                    {
                        textScreen.PutCursorPosition(col, row);
                    }
                    break;
                case HostDef.Cmd.CMD_CURSORMODE:
                    ushort mode = reader.ReadUInt16();
                    if (textScreen != null)
                    {
                        textScreen.PutCursorMode(mode);
                    }
                    break;
                case HostDef.Cmd.CMD_PAL_START:
                    // Palette entries are skipped. Each byte without the top bit set is followed
                    // by 4 bytes, and a byte with the top bit set ends the list; 01, four bytes,
                    // 80 uses 6 bytes.
                    byte read = reader.ReadByte();
                    while ((read & 0x80) == 0)
                    {
                        reader.ReadBytes(4);
                        read = reader.ReadByte();
                    }
                    break;
                case HostDef.Cmd.CMD_BLOCKDATA:
                case HostDef.Cmd.CMD_BLOCKDATACGA:
                case HostDef.Cmd.CMD_BLOCKDATA256:
                    // Block data is discarded. Bytes 2 and 3 of a 4-byte header give the length,
                    // and that many bytes are skipped in steps of up to 4, so a length of 10 reads
                    // 4, 4 and 2.
                    for (ushort Length = BitConverter.ToUInt16(reader.ReadBytes(4), 2); Length != 0; Length -= Math.Min(Length, (ushort)4))
                    {
                        reader.ReadBytes(Math.Min(Length, (ushort)4));
                    }
                    break;
                // Unexpected from Host
                case HostDef.Cmd.CMD_EXEC_ACK:
                    throw new StreamCorruptException("InboundHandlerDOS.InterpretNextCommand: CMD_EXEC_ACK not supported");
                case HostDef.Cmd.CMD_EXEC_DONE:
                    throw new StreamCorruptException("InboundHandlerDOS.InterpretNextCommand: CMD_EXEC_DONE not supported");
                // End Unexpected from Host
                case HostDef.Cmd.CMD_TEXTMODE:
                    // Rows and columns must each be from 1 to 160; any other count throws before a
                    // screen is built.
                    textMode = new DOS_TEXTMODE();
                    textMode.Deserialize(reader);
                    if (textMode.ncols <= 0 || textMode.ncols > 160 || textMode.nrows <= 0 || textMode.nrows > 160)
                    { // Need text mode column and row counts larger than 0 and smaller than or equal to 160
                        throw new StreamCorruptException(string.Format("Text mode invalid columns or rows: ncols={0} nrows={1}", textMode.ncols, textMode.nrows));
                    }

                    textScreen = new TextHostScreen(display, textMode.mode, textMode.ncols, textMode.nrows); // ScreenBuf_newmode;               
                    break;
                case HostDef.Cmd.CMD_GRAPHICSMODE:
                    // The 7 payload bytes are skipped, and an 80x25 text screen shows a notice at
                    // the top left instead of the graphics.
                    reader.ReadBytes(7);
                    textScreen = new TextHostScreen(display, 3, 80, 25);
                    Debug.Log.WriteDebug(LOG_INCOMINGBYTES, "InboundHandlerDOS.InterpretNextCommand: setting DOS GRAPHICS SCREEN");
                    textScreen.PutMessage(0u, 0u, 15, "The Host screen is currently in a graphics mode.");
                    textScreen.EndOfScreen();
                    break;
                case HostDef.Cmd.CMD_OSMODE:
                    // DOS keeps this handler. Windows and the simplified screen protocol change
                    // the return value, and any other mode throws.
                    HostDef.OSMode osmode = (HostDef.OSMode)reader.ReadByte();
                    if (osmode == HostDef.OSMode.OS_DOS)
                    {
                        Debug.Log.WriteInfo(LOG_INCOMINGBYTES, "InboundHandlerDOS.InterpretNextCommand: Got CMD_OSMODE = OS_DOS\n");
                    }
                    else if (osmode == HostDef.OSMode.OS_WINDOWS)
                    {
                        Debug.Log.WriteInfo(LOG_INCOMINGBYTES, "InboundHandlerDOS.InterpretNextCommand: Got CMD_OSMODE = OS_WINDOWS - switching to Windows mode\n");
                        nextScreenProtocol = ScreenProtocol.Windows;
                    }
                    else if (osmode == HostDef.OSMode.OS_SSP2007)
                    {
                        Debug.Log.WriteInfo(LOG_INCOMINGBYTES, "InboundHandlerDOS.InterpretNextCommand: Got CMD_OSMODE = OS_SSP2007 - switching to Simplified Screen Protocol mode\n");
                        nextScreenProtocol = ScreenProtocol.UMSC;
                    }
                    else
                    {
                        throw new Transport.PrxNetClient.UnsupportedScreenDataProtocolError();
                    }
                    break;
                // Opcodes with no case here, including the window/text switch, display mode and
                // palette end codes, stop decoding.
                default:
                    throw new StreamCorruptException(string.Format("Console protocol: unknown opcode {0:x} not supported!\n", cmd));
            }
            return nextScreenProtocol;
        }
    }
}
