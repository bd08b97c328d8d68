/*
 * Shared data shapes: name/value pairs grouped into rows and lists, plus string constants and
 * enums for component types and user categories. A new row already holds an empty property list,
 * so callers can add pairs to it right away.
 */
using System.Collections.Generic;

namespace Proxy
{
	/// <summary>
	/// Both fields are public and set without checks, so a null name or value is stored as given.
	/// </summary>
	public class ProxyNameValuePair
	{
		public ProxyNameValuePair(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name;
		public string Value;
	}

	 /// <summary>
	 /// Behaves as a plain list, so it keeps insertion order, allows repeated names and offers no
	 /// lookup by name.
	 /// </summary>
	 public class ProxyNameValuePairCollection 
		: System.Collections.Generic.List<ProxyNameValuePair>
   {
	    public ProxyNameValuePairCollection()
	    {
	    }
   }
	
	
	public class ProxyRow
	{
		public ProxyRow()
		{
			// Starting with an empty collection means a new row's Properties is never null.
			this.Properties = new ProxyNameValuePairCollection();
		}

		public ProxyNameValuePairCollection Properties;
	}

  public class ProxyRowCollection
    : System.Collections.Generic.List<ProxyRow>
  {
    public ProxyRowCollection()
    {
    }
  }

	#region Constant classes
	public class NetSessionMgrLimits
	{

		public const string CREDENTIALS_ACCESS_TOKEN_FOLLOWS = "[<Token>]|";
		public const string CREDENTIALS_ACCESS_TOKEN_FOLLOWS_NOPIPE = "[<Token>]";
	}

	public class CommonNames
	{
		public const string TERMINAL_CLIENT_APPNAME = "PROXY Pro Web Terminal Connection";
	}
	#endregion


	public enum ProxyComponentType
	{
		/// <summary>
		/// Must be -1 to support old standard where Gateway had a 
		/// ComponentType of -1.
		/// </summary>
		compTypeOther = -1,
		compTypeGateway = 0,
		compTypeWebConsole,
		compTypeAuthMgr,
		compTypeTerminalClient,
		/// <summary>
		/// TerminalClient is a second name for value 3.
		/// </summary>
		TerminalClient = compTypeTerminalClient
	}

	public enum ProxyUserCategory
	{
		usercatUnknown = -1,
		usercatSystem,
		usercatAdministrator,
		usercatMaster,
		usercatPersonal,
	usercatLimitedAdmin,
		usercatGlobalUser,
	usercatSubscriptionAdmin,
		usercatServerAdmin,
		usercatLimitedSubAdmin,
		/// <summary>
		/// usercatLast has value 4, while the members after it run from 5 to 8.
		/// </summary>
		usercatLast = usercatLimitedAdmin,
		// The names the Authentication Manager (023) uses for the same categories, plus the three it adds.
		None = usercatUnknown, SysInternal = usercatSystem, SysAdministrator = usercatAdministrator, SysUser = usercatMaster,
		SysMeUser = usercatPersonal, SysLimitedAdministrator = usercatLimitedAdmin, GlobalUser = usercatGlobalUser,
		SubscriptionAdministrator = usercatSubscriptionAdmin, ServerAdministrator = usercatServerAdmin,
		/// <summary>
		/// These three continue after SubscriptionLimitedAdministrator, which is 8.
		/// </summary>
		SubscriptionLimitedAdministrator = usercatLimitedSubAdmin, AdminUser = 9, Trustee = 10, Denied = 11
	}
}
