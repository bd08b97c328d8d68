/*
 * Backs the system information page, which only callers meeting the AuthMgrFunctionality policy
 * can reach; OnGet does nothing.
 */
using AuthServer.CoreServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Security.Claims;

namespace AuthServer.Pages.SystemInfo
{
    [Authorize(Policy = "AuthMgrFunctionality")]
    public class IndexModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
