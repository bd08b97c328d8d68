/*
 * Gathers the string keys under which session values are stored and looked up, as public const
 * members so every caller uses one spelling per key. The class holds only constants, so it is used
 * through its type name, and an instance would carry nothing. Because const values are copied into
 * each calling assembly at compile time, changing a value needs those callers rebuilt, or old and
 * new spellings will no longer meet.
 */
namespace Proxy.Entity.Common
{
	/// <summary>
	/// Constants for the Keyword properties
	/// </summary>
	public class SessionConstants
	{
		/// <summary>
		/// Keys for gateway and host context entries. Each value is distinct; two constants sharing
		/// one string would read and write the same stored entry.
		/// </summary>
		public const string GATEWAYCONNECTION = "GATEWAYCONNECTION";
		public const string GATEWAYCONTEXT = "GATEWAYCONTEXT";
		public const string GATEWAYNAME = "GATEWAYNAME";
		public const string GATEWAYDISPLAYNAME = "GATEWAYDISPLAYNAME";
		public const string GATEWAYPROTOCOL = "GATEWAYPROTOCOL";
		public const string INTERNALADDRESS = "INTERNALADDRESS";
		public const string HOSTCONTEXT = "HOSTCONTEXT";
		public const string DISABLEDNAVIGATIONLINKS = "DISABLEDNAVIGATIONLINKS";
		public const string SECONDARYNAVIGATIONSECTIONID = "SECONDARYNAVIGATIONSECTIONID";
		public const string LOCALTIMEOFFSET = "LOCALTIMEOFFSET";
		public const string LASTLOGINTIME = "LASTLOGINTIME";
		public const string HOMEURL = "HOMEURL";
		public const string NOTIFICATIONDATA = "NOTIFICATIONDATA";
		public const string CUSTOMERNAME = "CUSTOMERNAME";
		public const string LASTINTERACTION = "LASTINTERACTION";
		public const string USERINACTIVETIME = "USERINACTIVETIME";
		public const string PROXYACCOUNTS = "PROXYACCOUNTS";
		public const string TOKENSIDID = "TOKENSIDID";
		/// <summary>
		/// This key's value is mixed case, unlike the upper-case keys around it, so any
		/// case-sensitive lookup must use exactly this spelling.
		/// </summary>
		public const string UserCategory = "UserCategory";
		/// <summary>
		/// Keys named for the signed-in user's name, identity id, SIDs, tokens, primary workstation
		/// and groups; LOGGEDINUSERGROUPS and LOGGEDINUSERGROUPSCOUNT sit further down with the
		/// same prefix.
		/// </summary>
		public const string LOGGEDINUSERNAME = "LOGGEDINUSERNAME";
		public const string AUTHENTICATEDUSERNAME = "AUTHENTICATEDUSERNAME";
		public const string LOGGEDINUSERIDENTITYID = "LOGGEDINUSERIDENTITYID";
		public const string LOGGEDINUSERSID = "LOGGEDINUSERSID";
		public const string LOGGEDINUSERGROUPSSIDLIST = "LOGGEDINUSERGROUPSSIDLIST";
		public const string LOGGEDINACCESSTOKEN = "LOGGEDINACCESSTOKEN";
		public const string LOGGEDINREFRESHTOKEN = "LOGGEDINREFRESHTOKEN";
		public const string LOGGEDINUSERPRIMARYWORKSTATION = "LOGGEDINUSERPRIMARYWORKSTATION";
		public const string LOGGEDINUSERPRIMARYGROUPS = "LOGGEDINUSERPRIMARYGROUPS";
		public const string LOGOFFREDIRECTERROR = "LOGOFFREDIRECTERROR";
		public const string LOGOFFTIME = "LOGOFFTIME";
		public const string GATEWAYLICENSEMODEL = "GATEWAYLICENSEMODEL";
		public const string IDS_NONE = "IDS_NONE";
		public const string IDS_PERM_DENIED = "IDS_PERM_DENIED";
		public const string USERCATEGORYEDIT = "USERCATEGORYEDIT";
		public const string LICENSEEXPIRATIONMESSAGE = "LICENSEEXPIRATIONMESSAGE";
		/// <summary>
		/// Three keys for the automatic suspend warning, the suspend timeout and the
		/// logout-after-suspend entries.
		/// </summary>
		public const string AUTOSUSPENDWARNING = "AUTOSUSPENDWARNING";
		public const string AUTOSUSPENDTIMEOUT = "AUTOSUSPENDTIMEOUT";
		public const string AUTOLOGOUTPASTSUSPENDTIMEOUT = "AUTOLOGOUTPASTSUSPENDTIMEOUT";
		public const string SESSIONDIRECTORYSEARCHER = "SESSIONDIRECTORYSEARCHER";
		public const string GATEWAYACCESS = "GATEWAYACCESS";
		public const string AUTORECORDINGACCESS = "AUTORECORDINGACCESS";
		public const string GATEWAYSETTINGS = "GATEWAYSETTINGS";
		public const string HOSTSETTINGS = "HOSTSETTINGS";
		/// <summary>
		/// Security keys come in pairs such as HOSTSECURITY and PROXYHOSTSECURITY; the two members
		/// of each pair have different values and so address separate entries.
		/// </summary>
		public const string GROUPSECURITY = "GROUPSECURITY";
		public const string PROXYGROUPSECURITY = "PROXYGROUPSECURITY";
		public const string HOSTSECURITY = "HOSTSECURITY";
		public const string PROXYHOSTSECURITY = "PROXYHOSTSECURITY";
		public const string REMOTEHOSTSECURITY = "REMOTEHOSTSECURITY";
		public const string TSUSERSSECURITY = "TSUSERSSECURITY";
		public const string PROXYREMOTEHOSTSECURITY = "PROXYREMOTEHOSTSECURITY";
		public const string PROXYTSUSERSSECURITY = "PROXYTSUSERSSECURITY";
		public const string GATEWAYSECURITY = "GATEWAYSECURITY";
		public const string PROXYGATEWAYSECURITY = "PROXGATEWAYSECURITY";
		public const string USERGATEWAYSECURITY = "USERGATEWAYSECURITY";
		public const string ACTIVERECORDINGSPOPUP = "ACTIVERECORDINGSPOPUP";
		public const string RECORDINGIDHASH = "RECORDINGIDHASH";
		public const string TOPTENUSERHOSTS = "TOPTENUSERHOSTS";
		public const string USERGROUPCACHE = "USERGROUPCACHE";
		public const string BROWSERIPADDRESS = "BROWSERIPADDRESS";
		public const string BROWSERINFO = "BROWSERINFO";
		public const string CLICKONCEREADY = "CLICKONCEREADY";
		public const string WEBRCREADY = "WEBRCREADY";
		public const string MAXMANAGEDHOSTSHD = "MAXMANAGEDHOSTSHD";
		public const string ISMODLICENSED = "ISMODLICENSED";
		public const string LOCATIONHREF = "LOCATIONHREF";
		public const string CUSTOMLOGO = "CUSTOMLOGO";
		public const string CUSTOMMENUIMAGES = "CUSTOMMENUIMAGES";
		public const string USERDATETIMEFORMAT = "USERDATETIMEFORMAT";
		public const string PROXYAUTORECORDINGSECURITY = "PROXYAUTORECORDINGSECURITY";
		public const string LOGGEDINUSERGROUPS = "LOGGEDINUSERGROUPS";
		public const string LOGGEDINUSERGROUPSCOUNT = "LOGGEDINUSERGROUPSCOUNT";
		public const string SUBSCRIPTIONNAME = "SUBSCRIPTIONNAME";
		/// <summary>
		/// Four keys named for whether recording, automatic recording, remote terminal and remote
		/// management are supported.
		/// </summary>
		public const string ISRECORDINGSUPPORTED = "ISRECORDINGSUPPORTED";
		public const string ISAUTORECORDINGSUPPORTED = "ISAUTORECORDINGSUPPORTED";
		public const string ISREMOTETERMINALSUPPORTED = "ISREMOTETERMINALSUPPORTED";
		public const string ISREMOTEMANAGEMENTSUPPORTED = "ISREMOTEMANAGEMENTSUPPORTED";
		public const string TRIGGERRULEEDIT = "TRIGGERRULEEDIT";
		public const string TRIGGERPARAMEDIT = "TRIGGERPARAMEDIT";
		public const string GATEWAYCERTHEALTH = "GATEWAYCERTHEALTH";

		/// <summary>
		/// These two values differ in case from their constant names, so code that matches keys
		/// case-sensitively must use the values written here, not the upper-case names.
		/// </summary>
		public const string UACLIENTHINTS = "UAClientHints";
		public const string RETURNURLAFTERINIT = "ReturnURLAfterInit";
	}
}
