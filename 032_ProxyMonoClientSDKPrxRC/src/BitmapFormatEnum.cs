/*
 * Flags enum whose low 16 bits pick one pixel layout and whose high 16 bits carry modifiers such
 * as byte order.
 */
using System;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    [Flags]
    public enum BitmapFormatEnum : uint
    {
        RGB16Bit    = 0x1,
        RGB24Bit    = 0x2,
        RGB32Bit    = 0x4,
        RGB32BitAlphaNoneSkipFirst = 0x8,
        BigEndian	= 0x10000000,

        FormatMask	= 0xFFFF,
        FlagMask	= 0xFFFF0000,

        // The names of the web client (039).
        BitmapFormat565 = RGB16Bit,
        BitmapFormat888 = RGB24Bit,
        BitmapFormatARGB = RGB32Bit
    }
}
