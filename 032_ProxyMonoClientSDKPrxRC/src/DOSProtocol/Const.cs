/*
 * Fixed limits of 160 for text screen width and height.
 */
namespace Proxy.Mono.ClientSDK.PrxRC.DOSProtocol
{
    public class Const
    {
        public const int MAX_TEXTSCREEN_WIDTH = 160;
        public const int MAX_TEXTSCREEN_HEIGHT = 160;
    }
}
