namespace Proxy.Entity.Common
{
    /// <summary>
    /// Session error details for a failed session event
    /// </summary>
    public class SessionError
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SessionError()
        {
        }

        /// <summary>
        /// public property ErrorCode
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// public property ErrorText
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// public property WorkstationId
        /// </summary>
        public string WorkstationId { get; set; }

        /// <summary>
        /// public property key
        /// </summary>
        public string key { get; set; }
    }
}
