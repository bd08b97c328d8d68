namespace Proxy.Mono.Host.PhServer
{
        /// <summary>
        /// In C++, these StatusReportMessageFlags were defined as macros as thus:
        /// #define PHNT_NEW_REPORT     0x00080000
        /// #define       PHNT_CONFIGURATION  0x00000001
        /// #define       PHNT_STARTUP            0x00000002
        /// #define       PHNT_USER                       0x00000004
        /// #define       PHNT_STATUS                     0x00000008
        /// #define       PHNT_SHUTDOWN           0x00000010
        /// #define       PHNT_EPMAP              0x00000020
        /// #define       PHNT_RESEND                     0x00000028
        /// </summary>
        public enum StatusReportEventFlags : int
        {
               /// <summary>
               /// Values mirror the bits listed above, for example shutdown 16 is 0x10, so they can
               /// be passed as the uint dwEvent arguments unchanged.
               /// </summary>
               startup = 2,
               user = 4,
               statuschange = 8, 
               shutdown = 16, 
               /// <summary>
               /// resend is 40, which is 0x28, the value listed above for PHNT_RESEND; it equals
               /// shutdown | statuschange in bits, so testing for either flag alone also matches
               /// resend.
               /// </summary>
               resend = 40,
        }
} /* end namespace */
