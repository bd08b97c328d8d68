/*
 * Defines integer identifiers for status items, numbered one to twenty-eight without gaps.
 */
namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// No member has the value 0, so default(StatusID) or an unset field matches no named member.
    /// </summary>
    public enum StatusID
    {
        DID_CMN_IHT_RUNSTATE = 1,
        DID_CMN_IHT_CONNECTNAME = 2,
        DID_CMN_IHT_CONNECTPROTOCOL = 3,
        DID_CMN_IHT_CONNECTADDRESS = 4,
        DID_CMN_IHT_TRAYICONSTATE = 5,
        /// <summary>
        /// Numbering continues across the name groups, so each later group sorts after the earlier
        /// ones.
        /// </summary>
        DID_CMN_IHT2_WORKSTATIONID = 6,
        DID_CMN_IHT2_MACHINE = 7,
        DID_CMN_IHT2_HOSTCRC = 8,
        DID_CMN_IHT2_VERSION = 9,
        DID_CMN_IHT2_USER = 10,
        DID_CMN_IHT2_TRIALEXPIRATION = 11,
        DID_CMN_IHT2_PLATFORM = 12,
        DID_CMN_IHT2_HOSTCAPS = 13,
        DID_CMN_IHT3_MACADDRESSES = 14,
        DID_CMN_IHT4_HOSTVERSION = 15,
        DID_CMN_IHT5_TRANSIENCE = 16,
        DID_CMN_IHT5_TRANSIENTHOSTRECORDINGID = 17,
        DID_CMN_IHT5_SESSIONID = 18,
        DID_CMN_IHT6_TSCLIENTADDR = 19,
        DID_CMN_IHT6_TSCLIENTNAME = 20,
        DID_CMN_IHT7_DISPLAYNAME = 21,
        DID_CMN_IHT7_AUTHENTICATED = 22,
        DID_CMN_IHT7_AUTHPACKAGENAME = 23,
        DID_CMN_IHT8_ISGATEWAYBASED = 24,
        DID_CMN_IHT8_CLIENTWORKSTATIONID = 25,
        DID_CMN_IHT8_CLIENTPROCESSID = 26,
        DID_CMN_IHT8_APPLICATIONID = 27,
        /// <summary>
        /// 28 is the highest defined value; casting a larger int still compiles but yields no named
        /// member.
        /// </summary>
        DID_CMN_IHT9_STATUSREPORTINGSTATE = 28
    }
}
