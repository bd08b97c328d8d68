/*
 * Backs the anonymous error pages. Index looks up the error context for an IdentityServer error id
 * and, when there is none, turns a numeric HTTP status from the query into a generic message.
 * UnsupportedModel shows the message returned for an unsupported browser. Both fill the shared
 * ViewModel, whose Error stays null when there is nothing to report.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Hosting;

namespace AuthServer.Pages.Error
{
    [AllowAnonymous]
    public class Index : PageModel
    {
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IWebHostEnvironment _environment;

        public ViewModel View { get; set; } = new ViewModel();
            
        public Index(IIdentityServerInteractionService interaction, IWebHostEnvironment environment)
        {
            _interaction = interaction;
            _environment = environment;
        }

        public async Task OnGet(string? errorId, string? httpresult)
        {
            var message = await _interaction.GetErrorContextAsync(errorId);

            if (message == null && httpresult != null)
            {
                int intvalue = 0;
                // A non-numeric httpresult leaves message null, so View.Error stays null. "404"
                // gives the message "HTTP status 404".
                if (int.TryParse(httpresult, out intvalue))
                {
                    message = new ErrorMessage { Error = $"HTTP status {intvalue}" };
                }
            }

            if (message != null)
            {
                View.Error = message;

                if (!_environment.IsDevelopment())
                {
                    // only show in development
                    View.Error.ErrorDescription = null;
                }
            }
        }
    }

    [AllowAnonymous]
    public class UnsupportedModel : PageModel
    {
        public void OnGet()
        {
            // A non-null return is used as the text to show. Null leaves the default ViewModel
            // with no error.
            var error = BrowserHelpers.IsSupportedBrowser(HttpContext);
            if (error != null)
            {
                View = new ViewModel(error);
            }
        }

        public ViewModel View { get; set; } = new ViewModel();
    }

    public class ViewModel
    {
        public ViewModel()
        {
        }

        public ViewModel(string error)
        {
            Error = new ErrorMessage { Error = error };
        }

        public ErrorMessage? Error { get; set; }
    }
}
