using System;

namespace Proxy.Mono.ClientSDK.EvvorioRC
{
#pragma warning disable 1591

    /// <summary>
    /// Protocol constants for this remote-control client.
    /// </summary>
    public class EvvorioRCConst
    {
        #region CURSORDISP
        /// <summary>
        /// cursor same as master, no cursor
        /// </summary>
        public const UInt32 CURSOR_SAME_AS_MASTER = 0x80000000;
        #endregion
    }

#pragma warning restore 1591
}
