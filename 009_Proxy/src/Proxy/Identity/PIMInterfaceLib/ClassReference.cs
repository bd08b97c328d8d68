/*
 * Declares COM-visible interfaces and enums for account lookup, configuration and token handling,
 * each with a fixed GUID so native callers can bind to it. IPIMInterface is the COM entry point:
 * it exposes an IPIMConfiguration, searches that return an IPIMAccountCollection of IPIMAccount
 * items, and token validation and refresh. IPIMInterfaceImpl is a managed, Task-based counterpart
 * that mirrors many IPIMInterface members and adds directory operations returning ApiResult. Only
 * contracts are declared here; no behaviour is implemented.
 */
using Proxy.Identity.PIMInterfaceAbstract;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading.Tasks;

// These resemble the structures used in the C++ side, so have to be kept in synch.

namespace Proxy.Identity.PIMInterfaceLib
{
	/// <summary>
	/// COM clients bind by this GUID, so changing it breaks callers built against the old value.
	/// </summary>
	[ComVisible(true)]
	[Guid("F6323553-2910-11E2-A0AC-005056C00008")]
	public interface IPIMAccount
	{
		string name { get; }
		string authority { get; }

		string friendlyName { get; }
		string emailAddress { get; }
		string accountID { get; }

		bool isGroup { get; }
	};

	[ComVisible(true)]
	[Guid("F6323554-2910-11E2-A0AC-005056C00008")]
	public interface IPIMAccountCollection
	{
		[DispId(1)]
		int Count { get; }
		/// <summary>
		/// DISPID_NEWENUM (-4) lets automation clients enumerate the collection with For Each.
		/// </summary>
		[DispId(-4)]
		IEnumerator _NewEnum();
		/// <summary>
		/// DispId 0 makes Item the default member, so scripting callers can write
		/// collection(index); varIndex arrives as a VARIANT of any automation type.
		/// </summary>
		[DispId(0)]
		IPIMAccount Item([In] [MarshalAs(UnmanagedType.Struct)] object varIndex);

		/// <summary>
		/// Takes the same VARIANT index as Item and reports a bool instead of returning an account.
		/// </summary>
		[DispId(101)]
		bool isItem([In][MarshalAs(UnmanagedType.Struct)] object varIndex);
	};

	[ComVisible(true)]
	[System.Runtime.InteropServices.Guid("F6323750-2910-11E2-A0AC-005056C00008")]
	public enum PIMLocalAccessFlags
	{
		/// <summary>
		/// The values are single bits and can be combined, for example 3 means both UseLDAPS and
		/// PreferSAMAccountName.
		/// </summary>
		None = 0,
		UseLDAPS = 0x00000001,
		PreferSAMAccountName = 0x00000002
	};

	[ComVisible(true)]
	[Guid("F6323552-2910-11E2-A0AC-005056C00008")]
	public interface IPIMConfiguration
	{
		PIMLocalAccessFlags localAccessFlags { get; set; }
		string serverURL { get; set; }
		string PIMAPIClient { get; set; }

		string PIMAPIKey { get; set; }

		/// <summary>
		/// Write-only: a caller can hand over a log sink but cannot read it back.
		/// </summary>
		Proxy.Interface.Log.IParentDiagnosticLogSink Logger { set; }
	}

	[ComVisible(true)]
	[Guid("F6323751-2910-11E2-A0AC-005056C00008")]
	public enum PIMSearchFlags
	{
		/// <summary>
		/// There is no zero member; setting both bits gives the value 3.
		/// </summary>
		Users = 0x00000001,
		Groups = 0x00000002
	};

	[ComVisible(true)]
	[Guid("F63235B9-2910-11E2-A0AC-005056C00008")]
	public interface IPIMInterface
	{
		IPIMConfiguration configuration { get; }

		string accountAuthorities { get; }
		string computerAuthorities { get; }

		IPIMAccountCollection SearchForAccounts(
			string Authority,
			string SearchText,
			[MarshalAs(UnmanagedType.U4)] PIMSearchFlags Flags,
			int SizeLimit);

		string GetDistinguishedNameForComputer(string Authority, string MachineName);

		string GetPIMOperationMode { get; }

		/// <summary>
		/// Returns the account and passes its group memberships back through the out string.
		/// </summary>
		IPIMAccount ValidateToken(
			string accessToken,
			string refreshToken,
			out string groupMemberships
			);

		/// <summary>
		/// Returns a string and passes the refreshed token back through refreshTokenOut.
		/// </summary>
		string RefreshToken(
			string refreshTokenIn,
			out string refreshTokenOut);

		PRXCMNLib.IProxyNamedValues GetPIMSignonInfo();

		string GetPIMPreferUPNname { get; }
		string GetPIMRequireLDAPS { get; }

		string GetMembershipsForComputer(string Authority, string MachineName);
		void ForceGarbageCollection();
	};

	// You can't create a managed implementation of an interface with out and default parameters, so we'll
	// use this as a standin.
	public interface IPIMInterfaceImpl
	{
		/// <summary>
		/// Each member returns a Task, so callers must await it to get the value or see a failure.
		/// </summary>
		Task<string> GetAccountAuthorities();
		Task<string> GetComputerAuthorities();

		Task<PIMAccountCollectionNet> SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit);

		Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName);

		Task<string> GetPIMOperationMode();

		Task<string> GetPIMPreferUPNname();
		Task<string> GetPIMRequireLDAPS();

		Task<PRXCMNLib.IProxyNamedValues> GetPIMSignonInfo();

		Task<string> GetMembershipsForComputer(string Authority, string MachineName);

		// Directory API

		PIMDiscoveryInformation GetDiscoveryInformation();

		Task<ApiResult<string>> GetDirectoryAuthority();
		/// <summary>
		/// Optional group parameters default to null, so callers may leave them out.
		/// </summary>
		Task<ApiResult<string[]>> GetUsersInDirectory(string group = null);
		Task<ApiResult<DirectoryUserInfo[]>> GetUsersExInDirectory(string group = null);
		Task<ApiResult<DirectoryUserInfo>> GetUserDetailsInDirectory(string username);
		Task<ApiResult<string[]>> GetSecurityGroupsInDirectory();
		Task<ApiResult<string>> CreateSecGroupInDirectory(string group);
		Task<ApiResult<bool>> DeleteSecGroupInDirectory(string group);
		Task<ApiResult<string>> CreateUserInDirectory(string username, string subscription = null);
		Task<ApiResult<bool>> DeleteUserInDirectory(string username);
		Task<ApiResult<bool>> AddSecGroupMembershipInDirectory(string group, string username);
		Task<ApiResult<bool>> RemoveSecGroupMembershipInDirectory(string group, string username);
	};
}
