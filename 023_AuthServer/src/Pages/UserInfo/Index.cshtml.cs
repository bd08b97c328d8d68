/*
 * Builds the label/value pairs the user information page shows for the signed-in user. OnGet
 * authenticates the current request and reads single claims from the resulting principal through
 * LookupClaim. It then appends pairs in a fixed display order: identity claims, then the user
 * category as display text plus its raw number, then the client IP address tagged internal or
 * external. UserInfoPairs starts empty for each page instance and is filled only by OnGet.
 */
using AuthServer.CoreServices;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Proxy;
using System.Security.Claims;

namespace AuthServer.Pages.UserInfo
{

    [Authorize(Policy = "AuthMgrFunctionality")]
    public class IndexModel : PageModel
    {

        public AuthenticateResult? View { get; set; }


        // LookupClaim
        private string LookupClaim(ClaimsPrincipal principal, string claimName)
        {
            // Takes the first claim of the requested type; a missing claim gives an empty string
            // instead of null, so every value added below is a non-null string.
            string value = principal.Claims.FirstOrDefault(x => x.Type == claimName)?.Value ?? string.Empty;
            return value;
        }

        // Configurable list of pairs
        public List<KeyValuePair<string, string>> UserInfoPairs = [];

        // AccountName
        public string accountName { get; set; } = string.Empty;



        // onget
        public async Task<IActionResult> OnGet()
        {
            // Authenticates against the default scheme to obtain the principal whose claims are
            // listed.
            View = await HttpContext.AuthenticateAsync();

            accountName = LookupClaim(View.Principal, Config.claimTypesAccountName);


            // display category pretty
            int UserCategoryInt = 0;
            // A missing or non-numeric category claim fails the parse and falls back to 0; for
            // example "3" gives 3, while an absent claim gives 0.
            if (!int.TryParse(LookupClaim(View.Principal, Config.claimTypesProxyUserCategory), out UserCategoryInt)) UserCategoryInt = 0;
            // The integer is cast to the enum whether or not it names a defined member; the raw
            // number is kept for the label below.
            ProxyUserCategory UserCategory = (ProxyUserCategory)UserCategoryInt;
            // For example, category 2 is shown as its display text followed by " (2)".
            string UserCategoryName = $"{Settings.GetUserCategoryDisplay(UserCategory)} ({UserCategoryInt})";


            // common to show
            UserInfoPairs.Add(new KeyValuePair<string, string>("Account Id", LookupClaim(View.Principal, "sub")));
            UserInfoPairs.Add(new KeyValuePair<string, string>("Account Name", accountName));
            UserInfoPairs.Add(new KeyValuePair<string, string>("Authority", LookupClaim(View.Principal, Config.claimTypesPIMauthority)));
            UserInfoPairs.Add(new KeyValuePair<string, string>("Email Address", LookupClaim(View.Principal, Config.claimTypesEmailaddress)));
            UserInfoPairs.Add(new KeyValuePair<string, string>("Friendly Name", LookupClaim(View.Principal, Config.claimTypesDisplayName)));
            // LookupClaim returns only the first matching claim, so when groups arrive as several
            // claims, only one appears here.
            UserInfoPairs.Add(new KeyValuePair<string, string>("Group Membership", LookupClaim(View.Principal, Config.claimTypesGroups)));
            UserInfoPairs.Add(new KeyValuePair<string, string>("User Category", UserCategoryName));
            UserInfoPairs.Add(new KeyValuePair<string, string>("Token ID", LookupClaim(View.Principal, Config.claimTypesProxyTokenID)));




            // add robust Client IP address evaluation
            var directIpAddress = Request.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "";
            // Only the first X-Forwarded-For value is read, and an absent header becomes an empty
            // string. Both addresses go to EvaluateClientIpAddress, whose result is the address
            // that is displayed and classified.
            var forwardedForHeader = Request.Headers["X-Forwarded-For"].FirstOrDefault() ?? "";
            string clientIpAddress = GlobalState.EvaluateClientIpAddress(forwardedForHeader, directIpAddress);
            // The result only chooses the "(internal)" or "(external)" suffix shown after the
            // address.
            bool internalNetwork = GlobalState.IsIPAddressLocal(string.Empty, clientIpAddress);

            // client IP address spec
            if (internalNetwork)
            {
                UserInfoPairs.Add(new KeyValuePair<string, string>("Client IP Address", clientIpAddress + " (internal)"));
            }
            else
            {
                UserInfoPairs.Add(new KeyValuePair<string, string>("Client IP Address", clientIpAddress + " (external)"));
            }





            // Renders the page after UserInfoPairs and accountName have been filled.
            return Page();
        }
    }
}
