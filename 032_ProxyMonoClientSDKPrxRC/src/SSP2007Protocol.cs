/*
 * Wire definitions for the SSP2007 screen protocol: opcodes for screen, pointer, metadata and
 * video messages, picture type values, and header structs for screen rectangles, pointer shapes,
 * metadata and display configuration. Structs marked Pack = 1 have no padding between their
 * fields. RECT derives Width and Height by subtraction, so a rect from (10,20) to (110,70) is 100
 * by 50.
 */
using System;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    public class SSP2007Protocol
    {
        /// <summary>
        /// Codes are grouped by high nibble: 0x2x screen setup and completion, 0x3x screen data,
        /// 0x4x pointer, metadata and move-rect, 0x5x video and monitor.
        /// </summary>
        public enum Opcode
        {

            OPC_SSP2007_ENABLE              =   0x20,
            OPC_SSP2007_SETDESKTOPCLIPRGN   =   0x21,
            OPC_SSP2007_SCREENCOMPLETE      =   0x22,
            OPC_SSP2007_SCREENDATA          =   0x30,
            OPC_SSP2007_START_PARTIAL_SCREENDATA        =   0x31,
            OPC_SSP2007_CONTINUE_PARTIAL_SCREENDATA     =   0x32,
            OPC_SSP2007_SCREENDATA_CACHED               =   0x33,
            OPC_SSP2007_START_PATTERN_PARTIAL_SCREENDATA =   0x34,
            OPC_SSP2007_CONTINUE_PATTERN_PARTIAL_SCREENDATA =   0x35,

            OPC_SSP2007_POINTER_POSITION    =   0x40,
            OPC_SSP2007_POINTER_SHAPE       =   0x41,
            OPC_SSP2007_POINTER_SHAPE_CACHED=   0x42,
            OPC_SSP2007_METADATA            =   0x43,
            OPC_SSP2007_MOVE_RECT           =   0x44,

            OPC_SSP2007_VIDEO_ENABLE        =   0x50,
            OPC_SSP2007_CURRENT_MONITOR     =   0x51,
            OPC_SSP2007_VIDEO_MEDIAPACKET   =   0x52,
            OPC_SSP2007_SUPPORTS_MULTI_MONITOR    = 0x53,
            OPC_SSP2007_SUPPORTS_MONITOR_SWITCH   = 0x54,
        };

        public enum MetadataOpcode
        {
            METAOPC_SSP2007_CARET_POSITION		=	0x20,
        }

        /// <summary>
        /// Used as the Flags field of SSP2007_POINTER_POSITION.
        /// </summary>
        [Flags]public enum MOUSE_CONTROL_FLAGS : uint
        {
            MOUSE_CONTROL_SAME_AS_MASTER					= 0x00000001
        }

        /// <summary>
        /// The value packs two parts: the low bits hold one encoding from 1 to 6, counted rather
        /// than bitwise, and the top four bits hold independent flags; e.g. 0x80000003 is JPEG with
        /// SCREEN_SEND_COMPLETED. HasFlag(PICTURETYPE_BMP) is also true for JPEG (3) and HEXTILE
        /// (5), so compare the encoding bits for equality.
        /// </summary>
        [Flags]
        public enum PICTURE_TYPE : uint
        {
            PICTURETYPE_CLEAR_BUFF		    =0x10000000, 
            PICTURETYPE_CLEAR_SCREEN		=0x20000000, 
            PICTURETYPE_PUT_THROUGH_BUFF    =0x40000000, 
            SCREEN_SEND_COMPLETED			=0x80000000, 
            PICTURETYPE_BMP				    =0x000000001, 
            PICTURETYPE_BMP_XOR				=0x000000002, 
            PICTURETYPE_JPEG				=0x000000003, 
            PICTURETYPE_HDPHOTO				=0x000000004,
            PICTURETYPE_HEXTILE				=0x000000005,
            PICTURETYPE_JPEG2000			=0x000000006,
        }

        /// <summary>
        /// Packed to exactly two bytes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)] 
        public struct SSP2007_BOOLEAN_FLAG
        {
            public ushort Flag;
        };

        /// <summary>
        /// Packed wrapper around one RECT of four ints, 16 bytes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct SSP2007_CARET_POSITION
        {
            public RECT CaretRect;
        };

        /// <summary>
        /// Eight uint fields in declared order, 32 bytes in all.
        /// </summary>
        public struct SSP2007_DISPLAY_CONFIG
        {
            public uint nProtocolVersion;
            public uint dpHorzRes;
            public uint dpVertRes;
            public uint nBitsPerPixel;
            public uint nCacheElements;
            public uint nCursorCacheElements;
            public uint reserved_one;
            public uint reserved_two;
        };

        /// <summary>
        /// Pack = 1 keeps DataSize right after the two-byte opcode, so the header is 6 bytes rather
        /// than 8 with default alignment.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)] 
	    public struct SSP2007_METADATA
	    {
            public ushort MetadaOpcode;
		    public uint DataSize;
	    };

        /// <summary>
        /// Source point and destination rectangle, the same pair PrxGraphicsDisplay.MoveRect takes.
        /// </summary>
        public struct SSP2007_MOVE_RECT
        {
            public POINT from;
            public RECT to;
        }

        public struct SSP2007_POINTER_POSITION
        {
            public uint PosX;
            public uint PosY;
            public MOUSE_CONTROL_FLAGS Flags;
        }

        public struct SSP2007_POINTER_SHAPE
        {
            public SSP2007_POINTER_POSITION hdr;
            public SSP2007_POINTER_SHAPE_DATA data;
        }

        /// <summary>
        /// Starts with the same position header as SSP2007_POINTER_SHAPE but carries only a shapeID
        /// in place of full shape data.
        /// </summary>
        public struct SSP2007_POINTER_SHAPE_CACHED
        {
            public SSP2007_POINTER_POSITION hdr;
            public int shapeID;
        }

        /// <summary>
        /// Describes mono and color planes separately; csDataSize is a ushort, so it cannot exceed
        /// 65535.
        /// </summary>
        public struct SSP2007_POINTER_SHAPE_DATA
        {
            public int shapeID;
            public ushort isColorCursor;
            public ushort csHotX;
            public ushort csHotY;
            public ushort csWidth;
            public ushort csHeight;
            public ushort csMonoWidthBytes;
            public byte csMonoPlanes;
            public byte csMonoBitsPixel;
            public ushort csColorWidthBytes;
            public byte csColorPlanes;
            public byte csColorBitsPixel;
            public ushort csDataSize;
        }

	    public struct SSP2007_SCREEN_PARTIAL_RECT_CONTINUE
	    {
            public uint PartSize;
	    };

        /// <summary>
        /// Same fields as SSP2007_SCREEN_RECT plus a trailing PartSize.
        /// </summary>
        public struct SSP2007_SCREEN_PARTIAL_RECT_START
        {
            public uint RectSize;
            public PICTURE_TYPE PictureType;
            public RECT RectInfo;
            public uint ulBitmapID;	
            public uint PartSize;
        }

        public struct SSP2007_SCREEN_RECT
        {
            public uint  RectSize;
            public PICTURE_TYPE  PictureType;
            public RECT RectInfo;
            public uint ulBitmapID;	
        }

        /// <summary>
        /// csBits is an array reference, so copying this struct shares the same pixel bytes.
        /// </summary>
        public struct CURSORSHAPE16
        {
            public short csHotX, csHotY;				
            // Size of the cursor image in pixels
            public short csWidth, csHeight;			
            public short csMaskWidthBytes;
            public byte csPlanes, csBitsPixel;	
            public byte[] csBits;
        }

        public struct POINT
        {
            public int X, Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        public struct RECT
        {
            public int Left, Top, Right, Bottom;

            public RECT(int L, int T, int R, int B)
            {
                Left = L;
                Top = T;
                Right = R;
                Bottom = B;
            }

            public int Width
            {
                // No ordering check, so a rect with Right below Left gives a negative width.
                get { return Right - Left; }
            }
            public int Height
            {
                get { return Bottom - Top; }
            }
        }

        /// <summary>
        /// Up to 128 cached pointer shapes.
        /// </summary>
        public const int SSP2007_MAXIMUM_CACHED_POINTERS = 128;
    }
}
