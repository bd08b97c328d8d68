/*
 * Defines the terminal messages of the client protocol and their byte framing. Each message sets
 * msg_type from MSGTYPE_APPDATA. It serializes as a five-byte header, one type byte and a
 * four-byte payload length, followed by the payload. Deserialize takes only the payload, with
 * offset and length pointing past the header, so a caller must strip the header and dispatch on
 * the type byte first. Integers go through BitConverter, so their byte order is the machine's own.
 */
using System;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    public static class ClientProtocolExt
    {    
        /// <summary>
        /// One type byte plus a four-byte length; CPTerminalConfiguration writes at the literal
        /// offsets 5 and 9, so changing this needs matching edits there.
        /// </summary>
        public static int HeaderSize=5;
        public static string MSG_TYPE_NAME = "msg_type";

        /// <summary>
        /// Each value is written as the single type byte, so values must stay within 0 to 255.
        /// </summary>
        public enum MSGTYPE_APPDATA
        {
            ADTerminalDataText = 50,
            ADTerminalConfiguration = 51,
            ADTerminalError = 52,
            ADTerminalReset = 53
        }
    }

    public class CPTerminalDataText : Proxy.WebApps.ClientSDK.WebApps.CPMessage
    {
        public CPTerminalDataText(string terminalDataText)
        {
            msg_type = (int)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalDataText;
            terminal_data_text = terminalDataText;
        }

        public string terminal_data_text { get; private set; }

        public byte[] Serialize()
        {
            // A null terminal_data_text throws here.
            byte[] terminal_data_text_byte = System.Text.Encoding.UTF8.GetBytes(terminal_data_text);

            // Example: "hi" is 2 UTF-8 bytes, giving a 7-byte buffer: byte 50, the length 2 in
            // four bytes, then the text.
            byte[] buffer = new byte[ClientProtocolExt.HeaderSize + terminal_data_text_byte.Length];

            buffer[0] = (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalDataText;
            // The header length is the UTF-8 byte count, not the character count.
            Array.Copy(BitConverter.GetBytes(terminal_data_text_byte.Length), 0, buffer, 1, 4);
            Array.Copy(terminal_data_text_byte, 0, buffer, ClientProtocolExt.HeaderSize, terminal_data_text_byte.Length);

            return buffer;
        }

        public static CPTerminalDataText Deserialize(byte[] buffer, int offset, int length)
        {
            // The whole payload is the text; an empty payload yields an empty string.
            return new CPTerminalDataText(System.Text.Encoding.UTF8.GetString(buffer, offset, length));
        }
    }

    public class CPTerminalConfiguration : Proxy.WebApps.ClientSDK.WebApps.CPMessage
    {
        public CPTerminalConfiguration(int _width, int _height)
        {
            msg_type = (int)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalConfiguration;
            width = _width;
            height = _height;
        }

        public byte[] Serialize()
        {
            // The payload is width then height, four bytes each, making 13 bytes with the header.
            byte[] buffer = new byte[ClientProtocolExt.HeaderSize + 8];

            buffer[0] = (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalConfiguration;
            Array.Copy(BitConverter.GetBytes(8), 0, buffer, 1, 4);            
            Array.Copy(BitConverter.GetBytes(width), 0, buffer, 5, 4);
            Array.Copy(BitConverter.GetBytes(height), 0, buffer, 9, 4);

            return buffer;
        }

        public static CPTerminalConfiguration Deserialize(byte[] buffer, int offset, int length)
        {
            // Only a minimum is checked; bytes past the first eight are ignored.
            if (length < 8)
                throw new ArgumentException("Invalid length of CPTerminalConfiguration message");

            return new CPTerminalConfiguration(
                BitConverter.ToInt32(buffer, offset),
                BitConverter.ToInt32(buffer, offset+4));
        }

        public int width { get; private set; }
        public int height { get; private set; }
    }

    public class CPTerminalError : Proxy.WebApps.ClientSDK.WebApps.CPMessage
    {
        public CPTerminalError(int errorCode, string errorText)
        {
            msg_type = (int)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalError;
            error_code = errorCode;
            error_text = errorText;
        }

        public byte[] Serialize()
        {
            byte[] error_text_buffer = System.Text.Encoding.UTF8.GetBytes(error_text);
            // Example: error text "ok" gives 5 + 4 + 4 + 2 = 15 bytes, with a header length of 10.
            byte[] buffer = new byte[ClientProtocolExt.HeaderSize + 4 + 4 + error_text_buffer.Length];

            buffer[0] = (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalError;
            // The header length covers the code, the text length field and the text.
            Array.Copy(BitConverter.GetBytes(8+ error_text_buffer.Length), 0, buffer, 1, 4);
            Array.Copy(BitConverter.GetBytes(error_code), 0, buffer, ClientProtocolExt.HeaderSize, 4);
            Array.Copy(BitConverter.GetBytes((uint)error_text_buffer.Length), 0, buffer, ClientProtocolExt.HeaderSize + 4, 4);
            Array.Copy(error_text_buffer, 0, buffer, ClientProtocolExt.HeaderSize + 8, error_text_buffer.Length);

            return buffer;
        }

        public static CPTerminalError Deserialize(byte[] buffer, int offset, int length)
        {
            if(length<8)
                throw new ArgumentException("Invalid length of CPTerminalError message");

            int error_code = BitConverter.ToInt32(buffer, offset);
            // The text length is read as unsigned, matching the uint written by Serialize.
            uint error_text_len = BitConverter.ToUInt32(buffer, offset + 4);            
            // The declared text must fit in the payload; any extra trailing bytes are ignored.
            if (length < (8 + error_text_len))
                throw new ArgumentException("Invalid length of CPTerminalError message");

            string error_text = System.Text.Encoding.UTF8.GetString(buffer, offset + 8, (int)error_text_len);
            return new CPTerminalError(error_code, error_text);
        }

        public int error_code { get; private set; }
        public string error_text { get; private set; }
    }

    public class CPTerminalReset : Proxy.WebApps.ClientSDK.WebApps.CPMessage
    {
        public CPTerminalReset()
        {
            msg_type = (int)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalReset;
        }

        public byte[] Serialize()
        {
            // Reset has no payload: only the header, with length 0.
            byte[] buffer = new byte[ClientProtocolExt.HeaderSize];

            buffer[0] = (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalReset;
            Array.Copy(BitConverter.GetBytes(0), 0, buffer, 1, 4);

            return buffer;
        }
        public static CPTerminalReset Deserialize(byte[] buffer, int offset, int length)
        {
            // Only an empty payload is accepted, matching the zero length written by Serialize.
            if (length != 0)
                throw new ArgumentException("Invalid length of CPTerminalReset message");

            return new CPTerminalReset();
        }
    }
}
