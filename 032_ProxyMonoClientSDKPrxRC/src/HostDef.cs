/*
 * Defines the numeric codes the DOS-style host protocol uses: input request types, screen command
 * opcodes, message box IDs and flags, host OS modes and display modes. HostVersionInfo holds a
 * host's platform, product and four-part version and classifies the platform from the high byte of
 * its ID.
 */
using System;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    public class HostDef
    {
        // outstream input requests
        public enum InputRequest : int
        {
            REQ_KEYBD_EVENT = 0, // outstream keyboard event
            REQ_MOUSE_EVENT = 1,
            REQ_EXEC_LAUNCH = 2,
            REQ_REBOOT = 3,
            REQ_DELAY = 4,
            REQ_SUPPRESS = 5,
            REQ_SCANCODE_EVENT = 6,
            REQ_BLANKING = 7,
            REQ_EXEC_EXTRAINFO = 8,
            REQ_WIN_KEYBD_EVENT = 17, // outstream keyboard event
            REQ_WIN_MOUSE_EVENT = 18,
        }


        /// <summary>
        /// Opcodes are read as single bytes from the host stream, so each value fits in 0 to 255;
        /// they are not listed in numeric order.
        /// </summary>
        public enum Cmd : int
        {
            // From host
            CMD_ROWDATA = 0,
            CMD_SCROLLUP = 1, // ScrollUp
            CMD_SCROLLDOWN = 2, // ScrollDown
            CMD_EOS = 3,       // EndOfScreen
            CMD_CURSORPOS = 128,     // SetCursorPosition
            CMD_CURSORMODE = 129,
            CMD_SWITCH_WIN_TO_TEXT = 144,
            CMD_SWITCH_TEXT_TO_WIN = 145,

            CMD_BLOCKDATA = 16, // generic, any blockdata
            CMD_PAL_START = 17,
            CMD_PAL_END = 224,
            CMD_BLOCKDATACGA = 19,
            CMD_BLOCKDATA256 = 20,

            //
            CMD_TEXTMODE = 240,     // "Enter Textmode", ScreenBuf_newmode
            CMD_GRAPHICSMODE = 241,

            CMD_DISPMODE = 254, // SetDispMode
            CMD_OSMODE = 255,        // switch to other screen protocol

            //
            CMD_EXEC_ACK = 32,
            CMD_EXEC_DONE = 33,
        }

        [Flags]
        public enum MessageId : int
        {
            /// <summary>
            /// The low 12 bits carry the message number, and the high bits are option flags
            /// combined with it; 0x40000001 is message 1 with the wait-for-connect flag.
            /// </summary>
            MSGBOX_MESSAGEID_MASK = 0xfff,
            MSGID_WAITINGFORPERMISSION = 0x1,
            MSGBOX_WAIT_FOR_CONNECT = 0x40000000,  // OK button offers to wait
            MSGBOX_ALLOW_DISCONNECT = 0x20000000,  // OK button allows host disconnect
            MSGBOX_ALLOW_OK = 0x10000000,  // OK button allows continue
        }

        public enum OSMode : int
        {
            OS_DOS = 0,            // Host running DOS as its OS
            OS_WINDOWS = 1, // Host running Windows
            OS_DOS_VM = 2, //Host is running DOS inside a VM
            OS_SSP2007 = 3 //Simplified Screen Protocol
        }


        public enum DisplayMode : int
        {
            MODE_TD = 0, // textmode
            MODE_GD = 1,
        }

        public HostDef()
        {
        }
    }

    public class HostVersionInfo
    {
        public ushort PlatformId { get; protected set; }
        public ushort ProductId { get; protected set; }
        public ushort MajorVersion { get; protected set; }
        public ushort MinorVersion { get; protected set; }
        public ushort MaintenanceVersion { get; protected set; }
        public ushort BuildNumber { get; protected set; }

        /// <summary>
        /// SoftwareVersion must have at least four entries, in the order major, minor, maintenance,
        /// build; fewer entries make the constructor throw.
        /// </summary>
        public HostVersionInfo(ushort PlatformId, ushort ProductId, ushort[] SoftwareVersion)
        {
            this.PlatformId = PlatformId;
            this.ProductId = ProductId;
            MajorVersion = SoftwareVersion[0];
            MinorVersion = SoftwareVersion[1];
            MaintenanceVersion = SoftwareVersion[2];
            BuildNumber = SoftwareVersion[3];
        }

        public bool IsWindows()
        {
            // Only the high byte of PlatformId counts: below 0xE0 means Windows.
            ushort tmpval = (ushort)(PlatformId & 0xff00);
            return tmpval < 0xE000;
        }

        public bool IsMac()
        {
            // High bytes 0xE0, 0xE1 and 0xE2 mean Mac; 0xE105 is Mac and not Windows, and no ID is
            // both.
            ushort tmpval = (ushort)(PlatformId & 0xFF00);
            return (tmpval == 0xE000) || (tmpval == 0xE100) || (tmpval == 0xE200);
        }
    }
}
