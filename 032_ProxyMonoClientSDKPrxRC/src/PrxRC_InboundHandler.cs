namespace Proxy.Mono.ClientSDK.PrxRC
{
    public interface InboundHandler
    {
        /// <summary>
        /// Processes one command and reports which protocol the host is speaking.
        /// </summary>
        ScreenProtocol InterpretNextCommand();
    }

    /// <summary>
    /// Protocol that the remote host is speaking
    /// </summary>
    public enum ScreenProtocol
    {
        DOS,
        UMSC,
        Windows,
        VNC
    }
}
