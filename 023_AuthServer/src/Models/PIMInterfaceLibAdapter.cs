/*
 * Puts Azure AD in front of the local machine and domain directory behind one set of calls. The
 * constructor turns the startup configuration into access flags for the local directory interface,
 * and both clients live as long as the adapter. Account searches try Azure AD first and fall back
 * to the local side only when it returns null; authority lists combine both sources, and computer
 * lookups go only to the local side.
 */
using System.Threading.Tasks;
using Proxy.Identity.PIMInterfaceLib;


namespace AuthServer.Models
{
    public class PIMInterfaceLibAdapter
    {
        public PIMInterfaceLibAdapter()
        {
            // initialize implementations
            PIMLocalAccessFlags localAccessFlags = 0;
            // Turning off PreferUPNname sets the bypass flag, which makes domain user names take
            // the NETBIOS\sAMAccountName form instead of the UPN.
            if (!GlobalState.StartupConfiguration.PreferUPNname)
            {
                localAccessFlags |= PIMLocalAccessFlags.BypassLDAPNameConversions;
            }

            if (GlobalState.StartupConfiguration.RequireLDAPS)
            {
                localAccessFlags |= PIMLocalAccessFlags.RequireLDAPS;
            }
            impl_ = new LocalMachineDirectoryInterface(localAccessFlags);
            aadimpl_ = new AzureADGraphClient();
        }

        public async Task<string> GetAccountAuthorities()
        {
            // Azure AD authorities come first; local ones are appended only when local domain
            // authentication is enabled, with a comma only if the Azure AD list is non-empty.
            string authorities = aadimpl_.GetAccountAuthorities();
            if (GlobalState.StartupConfiguration.UseLocalDomainAuthentication)
            {
                if (authorities.Length > 0)
                {
                    authorities += ",";
                }
                authorities += await impl_.GetAccountAuthorities();
            }
            return authorities;
        }
        public async Task<string> GetComputerAuthorities()
        {
            string computerAuthorities = await impl_.GetComputerAuthorities();
            return computerAuthorities;
        }
        public async Task<IPIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchText,
                                                                        PIMSearchFlags Flags, int SizeLimit)
        {
            // See if these accounts are in Azure AD
            IPIMAccountCollection aadAccountCollection =
                await aadimpl_.SearchForAccountsAsync(Authority, SearchText, Flags, SizeLimit);
            // Any non-null collection from Azure AD, even an empty one, ends the search without
            // consulting the local directory.
            if (aadAccountCollection != null)
            {
                return aadAccountCollection;
            }

            PIMAccountCollection accountCollection =
                await impl_.SearchForAccounts(Authority, SearchText, Flags, SizeLimit);

            return accountCollection;
        }

        public async Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName)
        {
            string distinguishedName = await impl_.GetDistinguishedNameForComputer(Authority, MachineName);
            return distinguishedName;
        }
        public async Task<string> GetMembershipsForComputer(string Authority, string MachineName)
        {
            string memberships = await impl_.GetMembershipsForComputer(Authority, MachineName);
            return memberships;
        }

        private LocalMachineDirectoryInterface impl_;
        private AzureADGraphClient aadimpl_;
    }
}
