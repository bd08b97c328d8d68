/*
 * Home page model, open to anonymous users. It exposes the IdentityServer version, an optional
 * license and the brand name. If the browser check returns anything, it sends the user to the
 * unsupported-browser page instead.
 */
using Duende.IdentityServer;
using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Reflection;
using BrandInfo = BrandInfoManaged.Resource1;

namespace AuthServer.Pages.Home
{
    [AllowAnonymous]
    public class Index : PageModel
    {
        /// <summary>
        /// The license parameter defaults to null, so the page still builds when none is supplied.
        /// </summary>
        public Index(IdentityServerLicense license = null)
        {
            License = license;
        }
        /// <summary>
        /// Drops build metadata after '+', so "7.1.0+abc" becomes "7.1.0". If the attribute is
        /// missing, the null chain yields "unavailable".
        /// </summary>
        public string Version =>
            typeof(Duende.IdentityServer.Hosting.IdentityServerMiddleware).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+').First() ?? "unavailable";
        public IdentityServerLicense License { get; }
        public string BrandName => BrandInfo.ProductName;

        public IActionResult OnGet()
        {
            // Any non-null result from the check means a redirect; only a null result renders the
            // page.
            if (BrowserHelpers.IsSupportedBrowser(HttpContext) != null)
            {
                return RedirectToPage("/Error/Unsupported");
            }
            return Page();
        }
    }
}
