/*
 * Returns an error message for Internet Explorer, found by "trident/" in the User-Agent header, or
 * null otherwise.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace AuthServer
{
    public class BrowserHelpers
    {
        public static string? IsSupportedBrowser(HttpContext ctx)
        {
            var userAgent = ctx.Request.Headers.UserAgent.FirstOrDefault()?.ToLower();

            // A missing header leaves userAgent null, so the check is not true and the request
            // passes.
            if (userAgent?.Contains("trident/") == true)
            {
                return "Internet Explorer is not supported.";
            }

            return null; // Browser is supported
        }
    }
}
