/*
 * Renders a page carrying a caller-supplied redirect target, but only when that target is a local
 * URL.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AuthServer.Pages.Redirect
{
    /// <summary>
    /// Generic redirect to a local URL.
    /// </summary>
    [AllowAnonymous]
    public class IndexModel : PageModel
    {
        public string RedirectUri { get; set; }

        public IActionResult OnGet(string redirectUri)
        {
            // A non-local or missing target never reaches RedirectUri; the user goes to the error
            // page instead.
            if (!Url.IsLocalUrl(redirectUri))
            {
                return RedirectToPage("/Error/Index");
            }

            RedirectUri = redirectUri;
            return Page();
        }
    }
}
