/*
 * Two extra mouse button identifiers, with values 1 and 2.
 */
namespace Proxy.Mono.ClientSDK.PrxRC
{
    public enum XButton
    {
        XBUTTON1	=	0x0001,
        XBUTTON2	=	0x0002
    }
}
