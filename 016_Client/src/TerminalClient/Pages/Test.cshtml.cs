/*
 * Keeps connection settings in browser cookies and turns form posts into redirects to a terminal
 * host. OnGet copies the cookies into ViewData for the page, and OnGetSaveSettings writes them
 * back from query values. The two post handlers build a query string holding Base64-encoded
 * credentials and redirect to a path on the chosen host. If building that URL throws, they render
 * the page again instead.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace TerminalClient.Pages
{
    public class TestModel : PageModel
    {
        public void OnGet()
        {
            // A cookie that was never saved reads as null, so the view gets null for that key.
            ViewData["hostname"   ] = HttpContext.Request.Cookies["hostname"];
            ViewData["hostname2"  ] = HttpContext.Request.Cookies["hostname2"];
            ViewData["protocol"   ] = HttpContext.Request.Cookies["protocol"];
            ViewData["protocol2"  ] = HttpContext.Request.Cookies["protocol2"];
            ViewData["port"       ] = HttpContext.Request.Cookies["port"];
            ViewData["port2"      ] = HttpContext.Request.Cookies["port2"];
            ViewData["gateway"    ] = HttpContext.Request.Cookies["gateway"];
            ViewData["station"    ] = HttpContext.Request.Cookies["station"];
            ViewData["username"   ] = HttpContext.Request.Cookies["username"];
            ViewData["username2"  ] = HttpContext.Request.Cookies["username2"];
        }
        public JsonResult OnGetSaveSettings(string hostname, string hostname2, string protocol, string protocol2, string port, string port2, string gateway
            , string station, string username, string username2)
        {
            // Every cookie written by this call shares this one-year lifetime, counted from the
            // server's local time.
            var cookieOptions = new CookieOptions
            {
                Expires = DateTime.Now.AddYears(1),
            };
            // Null arguments become empty strings, so each key is always written and replaces any
            // earlier value.
            HttpContext.Response.Cookies.Append("hostname", hostname ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("hostname2", hostname2 ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("gateway", gateway ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("station", station ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("protocol", protocol ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("protocol2", protocol2 ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("port", port ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("port2", port2 ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("username", username ?? "", cookieOptions);
            HttpContext.Response.Cookies.Append("username2", username2 ?? "", cookieOptions);

            // The response body is only a JSON null; the cookies set on the response are what
            // matters to the caller.
            return new JsonResult(null);
        }
        public IActionResult OnPostConnectToHostViaGateway(string hostname, string protocol, string port, string gateway, string hostkey, bool minui
            , string username, string password)
        {
            try
            {
                // QueryBuilder URL-encodes each value, and its ToString adds the leading question
                // mark.
                var redirectURL = new Microsoft.AspNetCore.Http.Extensions.QueryBuilder();
                redirectURL.Add("gateway", gateway);
                redirectURL.Add("hostkey", hostkey);
                // Encoding.GetBytes throws on a null username or password, which sends control to
                // the catch below.
                redirectURL.Add("username", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username)));
                redirectURL.Add("password", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)));
                // bool.ToString gives "True" or "False", so these values arrive as capitalised
                // words.
                redirectURL.Add("remote", true.ToString());
                redirectURL.Add("minui", minui.ToString());

                // The URL starts with two slashes, so the browser keeps the current scheme;
                // hostname h, protocol SSH and port 22 give //h/ssh:22?gateway=...
                return new RedirectResult($"//{hostname}/{protocol.ToLower()}:{port}{redirectURL.ToString()}");
            }
            catch (Exception)
            {
                // Page() renders this page without running OnGet, so ViewData holds none of the
                // cookie values.
                return Page();
            }
        }
        /// <summary>
        /// Builds the same redirect as the gateway handler, but with a station value in place of
        /// gateway and host key.
        /// </summary>
        public IActionResult OnPostConnectToHost(string hostname, string protocol, string port, string station, bool minui
            , string username, string password)
        {
            try
            {
                var redirectURL = new Microsoft.AspNetCore.Http.Extensions.QueryBuilder();
                redirectURL.Add("station", station);
                redirectURL.Add("username", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username)));
                redirectURL.Add("password", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)));
                redirectURL.Add("remote", true.ToString());
                redirectURL.Add("minui", minui.ToString());

                return new RedirectResult($"//{hostname}/{protocol.ToLower()}:{port}{redirectURL.ToString()}");
            }
            catch (Exception)
            {
                return Page();
            }
        }
    }
}
