using System;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// Contains information about the PlaybackTimeKeeper's state change
    /// </summary>
    public class PlaybackTimeKeeperStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="NewState">New state</param>
        public PlaybackTimeKeeperStateChangeEventArgs(PlaybackTimeKeeperStateEnum NewState)
        {
            // Only the new state is carried, and subscribers must track the previous one
            // themselves.
            this.State = NewState;
        }

        /// <summary>
        /// New state
        /// </summary>
        public PlaybackTimeKeeperStateEnum State { get; protected set; }
    }
}
