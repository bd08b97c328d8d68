using System;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// Contains information that the PlaybackTimeKeeper's Position has changed
    /// </summary>
    public class PlaybackTimeKeeperPositionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="LastRenderedPosition">The last rendered position of the playback process</param>
        /// <param name="VirtualizedPosition">The position of the playback process based on the last 
        ///     rendered position and media play rate.</param>
        public PlaybackTimeKeeperPositionChangedEventArgs(TimeSpan LastRenderedPosition, TimeSpan VirtualizedPosition)
        {
            // Both positions are stored as given, with no check that VirtualizedPosition is
            // derived from LastRenderedPosition.
            this.LastRenderedPosition = LastRenderedPosition;
            this.VirtualizedPosition = VirtualizedPosition;
        }

        /// <summary>
        /// The last rendered position of the playback process
        /// </summary>
        public TimeSpan LastRenderedPosition { get; protected set; }

        /// <summary>
        /// The position of the playback process based on the last rendered position and media play rate.
        /// </summary>
        public TimeSpan VirtualizedPosition { get; protected set; }
    }
}
