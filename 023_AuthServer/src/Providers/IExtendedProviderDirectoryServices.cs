using Proxy.Identity.PIMInterfaceAbstract;

namespace AuthServer.Providers
{
    //
    // This interface is used to define the methods that are used to manage
    // the security groups in the Extended Provider Directory Service.
    // It defines the methods that are used to create, delete, and manage
    // security groups in the Extended Provider Directory Service.

    public interface IExtendedProviderDirectoryServices   // adaptor class to Graph Data Services Interface
    {
        // Note: This interface is used to define the methods that are used to manage
        //       the security groups and users in the Extended Provider
        //       Directory Service.
        //


        // Get a directory of security groups
        Task<ApiResult<string[]>> GetSecGroups();

        // Create a new Azure security group
        Task<ApiResult<string>> CreateSecGroup(string groupname);

        // Delete a specified Azure security group
        Task<ApiResult<bool>> DeleteSecGroup(string groupname);

        // Get a list of users
        // note: if groupname is null all users are returned.
        //
        Task<ApiResult<string[]>> GetUsers(string? groupname = null);

        // Get Users of a Security Group
        Task<ApiResult<DirectoryUserInfo[]>> GetUsersEx(string? groupname = null);

        // Get detailed information about a user
        Task<ApiResult<DirectoryUserInfo>> GetUserDetails(string username);

        // Invite a user to the Azure tenant
        Task<ApiResult<string>> InviteUser(string emailaddress, string subscription);

        // Delete a specified user from the tenant
        Task<ApiResult<bool>> DeleteUser(string username);

        // Add a Security Group Membership to a user
        Task<ApiResult<bool>> AddSecGroupMembership(string groupname, string username);  // Add Security Group Membership

        // Remove a Security Group Membership from a user
        Task<ApiResult<bool>> RemoveSecGroupMembership(string groupname, string username);  // Remove Security Group Membership
    }
}
