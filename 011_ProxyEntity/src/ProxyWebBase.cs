/*
 * Base for web view models, giving subclasses display-text helpers that pass straight through to
 * ProxyUtils.
 */
using System.Data.Common;

using Proxy.Common.Constants;
using Proxy.Common.Enums;
using Proxy.Common.Exceptions;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using static Proxy.Log.LogManager;

namespace Proxy.Entity
{
    public abstract class ProxyWebBase : ProxyBase
    {

        /// <summary>
        /// The hosting flag is supplied by the caller, so the same category can produce different
        /// text.
        /// </summary>
        protected string GetUserCategoryDisplay(UserCategoryEnum userCategory, bool IsOperationHosted)
        {
            return ProxyUtils.GetUserCategoryDisplay(userCategory, IsOperationHosted);
        }

        protected string GetAccountTypeDisplay(ProxyAccountType accountType)
        {
            return ProxyUtils.GetAccountTypeDisplay(accountType);
        }

    }
}
