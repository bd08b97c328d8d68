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
        Seeking,

        // The names of the web client (039).
        PlaybackStateNoConnection = NoConnection,
        PlaybackStateStopped = Stopped,
        PlaybackStatePlaying = Playing,
        PlaybackStatePaused = Paused,
        PlaybackStateSeeking = Seeking
    };
}
