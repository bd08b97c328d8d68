/*
 * Holds one shared constant, the first supported protocol version, set to 3.
 */
namespace Proxy.Mono.Common.MediaDataStream
{
    public class ProtocolVesions
    {
        public static readonly int FirstSupportedVersion = 3;
    }
}
