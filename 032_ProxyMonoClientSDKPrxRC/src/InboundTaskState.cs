/*
 * Holds the stream, display and screen mode shared with the inbound task. The mode starts as DOS,
 * and Display can be cleared at shutdown.
 */
namespace Proxy.Mono.ClientSDK.PrxRC
{
	public class InboundTaskState
	{
		private RingBufferStreamWithReadTracking readStream;
		private PrxGraphicsDisplay display;
		private ScreenProtocol currentMode;

		public InboundTaskState(RingBufferStreamWithReadTracking ReadStream, PrxGraphicsDisplay Display) {
			readStream = ReadStream;
			display = Display;
			currentMode = ScreenProtocol.DOS;
		}

		public RingBufferStreamWithReadTracking ReadStream { 
			get {
				return readStream;
			}
		}

		public PrxGraphicsDisplay Display {
			get {
				return display;
			}
			set {
				display = value;
			}
		}

		public ScreenProtocol CurrentMode {
			get {
				return currentMode;
			}
			set {
				currentMode = value;
			}
		}
	}
}
