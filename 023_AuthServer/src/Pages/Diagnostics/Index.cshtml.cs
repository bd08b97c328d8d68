/*
 * Shows the current user's authentication result for diagnostics, open only to callers that meet
 * the named authorization policy. OnGet authenticates with the default scheme and passes the
 * result to ViewModel, which also decodes a list of client identifiers kept in the authentication
 * properties.
 */
using System.Buffers.Text;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AuthServer.Pages.Diagnostics
{
    [Authorize(Policy = "AuthMgrFunctionality")]
    public class Index : PageModel
    {
        public ViewModel View { get; set; } = null!;

        public async Task<IActionResult> OnGet()
        {
            var result = await HttpContext.AuthenticateAsync();

            View = new ViewModel(result);
            return Page();
        }
    }

    public class ViewModel
    {
        public ViewModel(AuthenticateResult result)
        {
            AuthenticateResult = result;
            // client_list holds Base64Url text of a UTF-8 JSON string array. When the key is
            // missing, or the JSON is the literal null, Clients is an empty sequence rather than
            // null.
            if (result?.Properties?.Items.TryGetValue("client_list", out var encoded) == true && encoded != null)
            {
                var bytes = Base64Url.DecodeFromChars(encoded);
                var json = Encoding.UTF8.GetString(bytes);

                var clients = JsonSerializer.Deserialize<string[]>(json);
                Clients = clients ?? Enumerable.Empty<string>();
            }
            else
            {
                Clients = Enumerable.Empty<string>();
            }
        }

        public AuthenticateResult AuthenticateResult { get; }
        public IEnumerable<string> Clients { get; }
    }
}
