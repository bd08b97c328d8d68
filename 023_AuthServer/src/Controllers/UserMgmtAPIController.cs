/*
 * Exposes HTTP GET endpoints under api/usermgmt, behind the ProxyUserMgmtAPI authorization policy,
 * that read the directory authority, list and read users and security groups, create and delete
 * them, and change group membership. Every action looks up the provider with id "entraid" in the
 * startup configuration. All except GetAuthority then get that provider's extended directory
 * services, forward the call, log, and return the service's ApiResult unchanged. A missing
 * provider or service gives a non-retryable NO_PROVIDER failure. Any exception is logged and
 * turned into a failure whose code and message come from ExtractGraphError.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Graph.Models.ODataErrors;
using Proxy.Identity.PIMInterfaceAbstract;

namespace AuthServer.Controllers
{
    [Route("api/usermgmt")]
    [ApiController]
    [Authorize(Policy = "ProxyUserMgmtAPI")]
    public class UserMgmtAPIController : Controller
    {
        private readonly ILogger<ProxyAPIController> _logger;
        /// <summary>
        /// Provider id used by every action to pick the directory provider, so changing it points
        /// all endpoints at a different configured provider.
        /// </summary>
        private static readonly string HardcodedProviderID = "entraid";

        public UserMgmtAPIController(ILogger<ProxyAPIController> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns the first authority configured for the directory provider.
        /// </summary>
        [HttpGet("Authority")]
        public ApiResult<string> GetAuthority()
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                // A null provider or an empty authority list yields an empty string, which is
                // still returned through Ok rather than Fail, so callers must treat "" as meaning
                // no authority.
                string authority = provider?.GetProviderSettings().AuthoritiesList.FirstOrDefault() ?? string.Empty;
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::GetAuthority => '{0}'", authority);
                return ApiResult<string>.Ok(authority);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::GetAuthority exception:");
                LogManager.PrxLog.WriteException(ex);
                // GetAuthority does no Graph call of its own, but an exception is mapped the same
                // way as in the other actions so every endpoint reports errors in one shape.
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<string>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Extracts the underlying Graph ODataError code and message if present,
        /// otherwise returns the original exception message with EXCEPTION code.
        /// </summary>
        private static (string code, string message) ExtractGraphError(Exception ex)
        {
            if (ex is ODataError odata)
            {
                // An ODataError without an Error payload still counts as a Graph error: the code
                // falls back to GRAPH_ERROR and the message to the exception's own text.
                string code = odata.Error?.Code ?? "GRAPH_ERROR";
                string msg = odata.Error?.Message ?? ex.Message;
                return (code, msg);
            }
            // Walks the InnerException chain recursively, taking only the first inner exception at
            // each level. A deeper result is preferred only when it found a Graph error, meaning
            // its code is not EXCEPTION. Example: an outer exception wrapping an ODataError with
            // code Request_ResourceNotFound returns that code and its message. A chain with no
            // ODataError returns EXCEPTION with the outermost message.
            if (ex.InnerException != null)
            {
                var inner = ExtractGraphError(ex.InnerException);
                if (inner.code != "EXCEPTION") return inner; // prefer deep inner Graph error
            }
            return ("EXCEPTION", ex.Message);
        }

        /// <summary>
        /// Lists users, optionally limited to one group, by passing groupname, possibly null,
        /// straight to the directory service.
        /// </summary>
        [HttpGet("Users")]
        public async Task<ApiResult<string[]>> GetUsers(string? groupname = null)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    // A missing provider or service is reported with FailNoRetry, while exceptions
                    // use Fail, so callers can tell a configuration gap from an operational error.
                    return ApiResult<string[]>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }

                var lcRES = await svc.GetUsers(groupname);
                // The null-conditional chain logs 0 when the result or its Data is null instead of
                // throwing before the return.
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::GetUsers({0}) returning {1} users", groupname ?? "", lcRES?.Data?.Length ?? 0);
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::GetUsers exception:");
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<string[]>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Same flow as GetUsers, but the service returns DirectoryUserInfo records instead of
        /// plain strings.
        /// </summary>
        [HttpGet("UsersEx")]
        public async Task<ApiResult<DirectoryUserInfo[]>> GetUsersEx(string? groupname = null)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<DirectoryUserInfo[]>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }

                var lcRES = await svc.GetUsersEx(groupname);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::GetUsersEx({0}) returning {1} users", groupname ?? "", lcRES?.Data?.Length ?? 0);
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::GetUsersEx exception:");
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<DirectoryUserInfo[]>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Looks up one user by name and returns the service's result unchanged when one is found.
        /// </summary>
        [HttpGet("UserDetails")]
        public async Task<ApiResult<DirectoryUserInfo>> GetUserDetails(string username)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<DirectoryUserInfo>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcUser = await svc.GetUserDetails(username);
                // Only a null result is mapped to NOT_FOUND, using the retryable Fail. A non-null
                // result whose Data is null passes through and logs an empty ID.
                if (lcUser == null)
                {
                    LogManager.PrxLog.WriteInfo("UserMgmtAPIController::GetUserDetails({0}) - user not found", username);
                    return ApiResult<DirectoryUserInfo>.Fail("NOT_FOUND", $"User '{username}' not found");
                }
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::GetUserDetails({0}) - found ID={1}", username, lcUser?.Data?.ObjectId);
                return lcUser;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::GetUserDetails exception:");
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<DirectoryUserInfo>.Fail(gCode, gMsg);
            }
        }

        // -----------------------------------------------------------------
        // Security Group Management Endpoints
        // -----------------------------------------------------------------
        [HttpGet("SecGroups")]
        public async Task<ApiResult<string[]>> GetSecGroups()
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<string[]>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                // Returns every security group name the service reports; this takes no filter
                // argument.
                var lcRES = await svc.GetSecGroups();
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::GetSecGroups returning {0} groups", lcRES.Data?.Length ?? 0);
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::GetSecGroups exception:");
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<string[]>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Although this changes the directory, it is routed as GET, so groupname is bound from the
        /// query string like the read-only actions.
        /// </summary>
        [HttpGet("CreateSecGroup")]
        public async Task<ApiResult<string>> CreateSecGroup(string groupname)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<string>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcRES = await svc.CreateSecGroup(groupname);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::CreateSecGroup({0}) result={1}", groupname, lcRES.ToString());
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::CreateSecGroup({0}) exception:", groupname);
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<string>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Deletes the named security group; the bool payload and failure codes come from the
        /// service, or from ExtractGraphError when the call throws.
        /// </summary>
        [HttpGet("DeleteSecGroup")]
        public async Task<ApiResult<bool>> DeleteSecGroup(string groupname)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<bool>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcRES = await svc.DeleteSecGroup(groupname);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::DeleteSecGroup({0}) result={1}", groupname, lcRES.ToString());
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::DeleteSecGroup({0}) exception:", groupname);
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<bool>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// The CreateUser route delegates to InviteUser, passing username and subscription through
        /// unchanged.
        /// </summary>
        [HttpGet("CreateUser")]
        public async Task<ApiResult<string>> CreateUser(string username, string subscription)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<string>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcRES = await svc.InviteUser(username, subscription);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::CreateUser({0}) result={1}", username, lcRES.ToString());
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::CreateUser({0}) exception:", username);
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<string>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Removes the named user through the directory service, with the same NO_PROVIDER and
        /// exception mapping as the other actions.
        /// </summary>
        [HttpGet("DeleteUser")]
        public async Task<ApiResult<bool>> DeleteUser(string username)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<bool>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcRES = await svc.DeleteUser(username);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::DeleteUser({0}) result={1}", username, lcRES.ToString());
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::DeleteUser({0}) exception:", username);
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<bool>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Arguments are forwarded in group-then-user order, matching the service method's
        /// parameter order.
        /// </summary>
        [HttpGet("AddSecGroupMembership")]
        public async Task<ApiResult<bool>> AddSecGroupMembership(string groupname, string username)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<bool>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcRES = await svc.AddSecGroupMembership(groupname, username);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::AddSecGroupMembership({0}, {1}) result={2}", groupname, username, lcRES.ToString());
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::AddSecGroupMembership({0}, {1}) exception:", groupname, username);
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<bool>.Fail(gCode, gMsg);
            }
        }

        /// <summary>
        /// Mirror of AddSecGroupMembership, forwarding the same group-then-user arguments to the
        /// removal call.
        /// </summary>
        [HttpGet("RemoveSecGroupMembership")]
        public async Task<ApiResult<bool>> RemoveSecGroupMembership(string groupname, string username)
        {
            try
            {
                var provider = GlobalState.StartupConfiguration.Providers.GetProviderById(HardcodedProviderID, true);
                var svc = provider?.GetExtendedDirectoryServices();
                if (provider == null || svc == null)
                {
                    return ApiResult<bool>.FailNoRetry("NO_PROVIDER", "Directory provider not configured");
                }
                var lcRES = await svc.RemoveSecGroupMembership(groupname, username);
                LogManager.PrxLog.WriteInfo("UserMgmtAPIController::RemoveSecGroupMembership({0}, {1}) result={2}", groupname, username, lcRES.ToString());
                return lcRES;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("UserMgmtAPIController::RemoveSecGroupMembership({0}, {1}) exception:", groupname, username);
                LogManager.PrxLog.WriteException(ex);
                var (gCode, gMsg) = ExtractGraphError(ex);
                return ApiResult<bool>.Fail(gCode, gMsg);
            }
        }
    }
}
