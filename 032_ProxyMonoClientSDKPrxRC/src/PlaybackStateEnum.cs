namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// All possible states of the VMProxyClient connection.
    /// </summary> 
    public enum PlaybackStateEnum
    {
        NoConnection,
        Stopped,
        Playing,
        Paused,
        Seeking
    };
}
