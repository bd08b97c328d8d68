using System;

namespace Proxy.Identity.PIMInterfaceAbstract
{
    /// <summary>
    /// The JSON envelope of every api/usermgmt answer: Success with Data, or an error code and
    /// message. NoRetry marks an error that asking again will not mend (a configuration fault).
    /// </summary>
    public class ApiResult<T>
    {
        public bool Success { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool NoRetry { get; set; }
        public T Data { get; set; }

        public static ApiResult<T> Ok(T data)
        {
            return new ApiResult<T> { Success = true, Data = data };
        }

        public static ApiResult<T> Fail(string code, string message)
        {
            return new ApiResult<T> { Success = false, ErrorCode = code, ErrorMessage = message };
        }

        public static ApiResult<T> FailNoRetry(string code, string message)
        {
            return new ApiResult<T> { Success = false, ErrorCode = code, ErrorMessage = message, NoRetry = true };
        }

        public override string ToString()
        {
            return Success ? "Ok(" + Data + ")" : "Fail(" + ErrorCode + ": " + ErrorMessage + ")";
        }
    }

    /// <summary>
    /// A directory user as the user management API lists it. UserName is the name under which the
    /// client library reads Name.
    /// </summary>
    public class DirectoryUserInfo
    {
        public DirectoryUserInfo(string Name, string UserType, string ExternalUserState, DateTime? ExternalUserStateChangeDateTime, string Mail, string UserPrincipalName, string ObjectId)
        {
            this.Name = Name;
            this.UserType = UserType;
            this.ExternalUserState = ExternalUserState;
            this.ExternalUserStateChangeDateTime = ExternalUserStateChangeDateTime;
            this.Mail = Mail;
            this.UserPrincipalName = UserPrincipalName;
            this.ObjectId = ObjectId;
        }

        public string Name { get; }
        public string UserName => Name;
        public string UserType { get; }
        public string ExternalUserState { get; }
        public DateTime? ExternalUserStateChangeDateTime { get; }
        public string Mail { get; }
        public string UserPrincipalName { get; }
        public string ObjectId { get; }
        public string[] Groups { get; set; }
    }
}
