namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// All possible states of the Time Keeper
    /// </summary>
    public enum PlaybackTimeKeeperStateEnum
    {
        Stopped,
        Playing,
        Paused,
        Seeking
    };
}
