using AuthServer.Providers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Proxy.Identity.PIMInterfaceAbstract;

namespace AuthServer.Controllers
{
    /// <summary>
    /// The directory queries of the gateway's identity library (bearer token of scope api.identity),
    /// answered by the enabled providers that own the authority.
    /// </summary>
    [Route("api")]
    [ApiController]
    [Authorize(Policy = "ProxyUserMgmtAPI")]
    public class ProxyAPIController : Controller
    {
        private readonly ILogger<ProxyAPIController> _logger;

        public ProxyAPIController(ILogger<ProxyAPIController> logger)
        {
            _logger = logger;
        }

        private static IEnumerable<BaseProvider> Enabled => GlobalState.StartupConfiguration.Providers.Where(p => p.GetProviderSettings().Enabled);

        /// <summary>
        /// The enabled providers whose authorities include the given one; all of them for an empty one.
        /// </summary>
        private static IEnumerable<BaseProvider> ProvidersFor(string? authority)
        {
            return Enabled.Where(p => string.IsNullOrEmpty(authority) || new AuthServer.CoreServices.ProviderCollection { p }
                .GetAccountAuthorities(true).Contains(authority, StringComparer.OrdinalIgnoreCase));
        }

        [HttpGet("AccountAuthorities")]
        public List<string> AccountAuthorities()
        {
            return GlobalState.StartupConfiguration.Providers.GetAccountAuthorities(true);
        }

        [HttpGet("ComputerAuthorities")]
        public async Task<List<string>> ComputerAuthorities()
        {
            List<string> authorities = new List<string>();
            foreach (BaseProvider provider in Enabled)
            {
                string? list = await (provider.GetDirectoryServices()?.GetComputerAuthorities() ?? Task.FromResult<string>(null!));
                authorities.AddRange((list ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            return authorities.Distinct().ToList();
        }

        [HttpGet("SearchForAccounts")]
        public async Task<PIMAccountCollection> SearchForAccounts(string? Authority, string? SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            PIMAccountCollection accounts = new PIMAccountCollection();
            foreach (BaseProvider provider in ProvidersFor(Authority))
            {
                BaseProviderDirectory? directory = provider.GetDirectoryServices();
                if (directory != null)
                {
                    accounts.AddRange(await directory.SearchForAccountsAsync(Authority ?? string.Empty, SearchText ?? string.Empty, Flags, SizeLimit) ?? new PIMAccountCollection());
                }
            }
            _logger.LogInformation("SearchForAccounts({authority}, {text}, {flags}) found {count}", Authority, SearchText, Flags, accounts.Count);
            return accounts;
        }

        [HttpGet("DistinguishedNameForComputer")]
        public async Task<string> DistinguishedNameForComputer(string? Authority, string? MachineName)
        {
            foreach (BaseProvider provider in ProvidersFor(Authority))
            {
                string? dn = await (provider.GetDirectoryServices()?.GetDistinguishedNameForComputer(Authority ?? string.Empty, MachineName ?? string.Empty) ?? Task.FromResult(string.Empty));
                if (!string.IsNullOrEmpty(dn)) return dn;
            }
            return string.Empty;
        }

        [HttpGet("MembershipsForComputer")]
        public async Task<string> MembershipsForComputer(string? Authority, string? MachineName)
        {
            foreach (BaseProvider provider in ProvidersFor(Authority))
            {
                string? memberships = await (provider.GetDirectoryServices()?.GetMembershipsForComputer(Authority ?? string.Empty, MachineName ?? string.Empty) ?? Task.FromResult(string.Empty));
                if (!string.IsNullOrEmpty(memberships)) return memberships;
            }
            return string.Empty;
        }
    }
}
