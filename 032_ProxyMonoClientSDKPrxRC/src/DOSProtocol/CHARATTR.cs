/*
 * One text screen cell: a character byte followed by its attribute byte.
 */
namespace Proxy.Mono.ClientSDK.PrxRC.DOSProtocol
{
    public struct CHARATTR
    {
        public byte ch;
        public byte attr;
    }
}
