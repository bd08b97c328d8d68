using System;

namespace Proxy.Mono.Utility
{

public class WireUtilities
{

  /// <summary>
  /// Little-endian: bytes 0x34, 0x12 at offset give 0x1234. Reads offset and offset+1.
  /// </summary>
  public static UInt16 ReadWordData(byte[] buffer, int offset)
  {
    return (UInt16)((UInt16)(buffer[offset+1]) << 8 |
                    (UInt16)(buffer[offset])); 
  }

  // 002545CA - 00 25 45 CA - CA 45 25 00
  public static UInt32 ReadDWordData(byte[] buffer, int offset)
  {
    // Little-endian: bytes CA 45 25 00 give 0x002545CA. Reads offset through offset+3.
    return (((UInt32)(buffer[offset+3])) << 24) |
           (((UInt32)(buffer[offset+2])) << 16) |
           (((UInt32)(buffer[offset+1])) << 8) |
           ((UInt32)(buffer[offset]));
  }
}
}
