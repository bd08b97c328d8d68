/*
 * A stored message that can send itself through an outbound handler.
 */
namespace Proxy.Mono.ClientSDK.PrxRC
{
    interface IMessageStorage
    {
        void SendMessage(IOutboundHandler outboundHandler);
    }
}
