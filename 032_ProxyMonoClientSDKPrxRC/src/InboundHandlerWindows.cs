/*
 * Handles the Windows screen mode by refusing it: InterpretNextCommand always throws
 * UnsupportedScreenModeError.
 */
using System.IO;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	public class InboundHandlerWindows : InboundHandler
	{
		public InboundHandlerWindows (Stream InStream, PrxGraphicsDisplay Display) {
		}

		public ScreenProtocol InterpretNextCommand (){
			throw new UnsupportedScreenModeError ();
		}
	}
}
