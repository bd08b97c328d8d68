/*
 * Answers directory queries for accounts and computers, routing each call either to an LDAP domain
 * search or to a search of the local machine's own accounts. Callers pass an authority string in
 * the form GetAllAuthorities produces: a NetBIOS name with its DNS name in parentheses, or the
 * bare machine name. ParseAuthority splits it, and a non-empty DNS part selects the LDAPSearcher
 * while an empty one selects the LocalSearcher. Both searchers are created once in the constructor
 * and shared by every call. Search failures are logged and become empty or partial results.
 */
using Proxy.Identity.PIMInterfaceLib;


namespace AuthServer.Models
{
    using System;
    using System.Collections.Specialized;
    using System.DirectoryServices;
    using System.Threading.Tasks;
    using System.Security.Principal;
    using System.Security.Cryptography.X509Certificates;

    public class LocalMachineDirectoryInterface
    {
        /// <summary>
        /// The RequireLDAPS bit is handed to the LDAP searcher here and is also read again for each
        /// direct DirectoryEntry bind, so both paths follow the same stored flags.
        /// </summary>
        public LocalMachineDirectoryInterface(PIMLocalAccessFlags LocalAccessFlags)
        {
            localAccessFlags_ = LocalAccessFlags; 
            localSearcher_ = new LocalSearcher();
            ldapSearcher_ = new LDAPSearcher((localAccessFlags_ & PIMLocalAccessFlags.RequireLDAPS) != 0);
        }

        /// <summary>
        /// Runs GetAllAuthorities on the thread pool and returns that task, so the caller can await
        /// the listing.
        /// </summary>
        public Task<string> GetAccountAuthorities()
        {
            return Task.Run(() =>
            {
                return GetAllAuthorities();
            });
        }

        public Task<string> GetComputerAuthorities()
        {
            // Same result for accounts and machines
            return Task.Run(() =>
            {
                return GetAllAuthorities();
            });
        }

        /// <summary>
        /// Builds a comma-separated list of every known domain as its NetBIOS name followed by its
        /// DNS name in parentheses, and always appends the local machine name last. For example,
        /// domains DOM (dom.local) and LAB (lab.local) on machine HOST give "DOM (dom.local),LAB
        /// (lab.local),HOST"; with no domains the result is just "HOST". ParseAuthority later
        /// splits this parenthesised form apart again.
        /// </summary>
        private string GetAllAuthorities()
        {
            string authorities = string.Empty;

            // Display the available domains

            foreach (string NetBIOSName in ldapSearcher.DomainHash.Keys)
            {
                // A comma is written only before the second and later entries, so the list never
                // starts with a separator.
                if (!string.IsNullOrEmpty(authorities)) 
                { 
                    authorities += ","; 
                }
                authorities += NetBIOSName + " (" + ldapSearcher.DomainHash[NetBIOSName] + ")";
            }

            // The separator before the machine name is added only when at least one domain was
            // written.
            if (!string.IsNullOrEmpty(authorities)) 
            { 
                authorities += ","; 
            }
            // The machine name carries no parentheses, which is what later marks it as the local
            // authority.
            authorities += localSearcher.MachineName;

            return authorities;
        }

        private LocalSearcher localSearcher
        {
            get { return localSearcher_; }
        }

        private LDAPSearcher ldapSearcher
        {
            get { return ldapSearcher_; }
        }

        /// <summary>
        /// Splits on both '(' and ')', so "DOM (dom.local)" yields "DOM ", "dom.local" and an empty
        /// tail; trimming gives netBIOSName "DOM" and dnsName "dom.local". A bare "HOST" yields a
        /// single part, so dnsName keeps the empty string every caller passes in.
        /// </summary>
        private void ParseAuthority(string Authority, ref string netBIOSName, ref string dnsName)
        {
            string[] authorityParts = Authority.Split(parens);
            netBIOSName = authorityParts[0].Trim(' ');
            if (authorityParts.Length > 1) 
            { 
                dnsName = authorityParts[1].Trim(' '); 
            }
        }

        /// <summary>
        /// Returns matching groups and users for one authority, collecting groups first so they can
        /// use up the shared SizeLimit before any user is added. The only exception that escapes is
        /// the limit check, thrown directly before any task exists; failures during the search are
        /// logged, and the accounts gathered up to that point are returned in an already-completed
        /// task.
        /// </summary>
        public Task<PIMAccountCollection> SearchForAccounts(string Authority, string SearchText,
                                                            PIMSearchFlags Flags, int SizeLimit)
        {
            // A SizeLimit of 0 means SearchConstants.MAX_LIMIT; any other value must lie between 1
            // and MAX_LIMIT inclusive.
            if (SizeLimit == 0) SizeLimit = SearchConstants.MAX_LIMIT;
            else if (SizeLimit < 1 || SizeLimit > SearchConstants.MAX_LIMIT)
            {
                throw new System.Exception("Limit " + SizeLimit.ToString() + " out of bounds.");
            }

            PIMAccountCollection accountCollection = new PIMAccountCollection();
            // Passed to the LDAP searcher as its preferUPN argument; it is true exactly when the
            // RequireLDAPS flag is set.
            bool preferUPNname = ((localAccessFlags_ & PIMLocalAccessFlags.RequireLDAPS) != 0);

            string netBIOSName = "";
            string dnsName = "";
            ParseAuthority(Authority, ref netBIOSName, ref dnsName);
            LogManager.PrxLog.WriteInfo("LocalMachineInterface::SearchForAccounts('{0}', '{1}', {2}, {3}) NetBIOS={4}, DNS={5}",
                Authority, SearchText, Flags.ToString(), SizeLimit, netBIOSName, dnsName);
            
            // A DNS part from the parentheses marks a domain authority, and its absence means the
            // local machine authority.
            if (dnsName != "")
            {
                // This is a domain authority, use the domain searcher instead

                SearchResultCollection userCollection = null;
                // Both collections are declared outside the try so the finally block can dispose
                // whichever ones were created, even after an exception.
                SearchResultCollection groupCollection = null;
                try
                {
                    // The group search runs only when the caller asked for groups in Flags, and
                    // the user search below is checked separately, so both can run in one call.
                    if ((Flags & PIMSearchFlags.ObjectTypeGroups) != 0)
                    {
                        groupCollection = ldapSearcher.SearchGroup(dnsName, SearchText, netBIOSName, preferUPNname, SizeLimit);
                        if (groupCollection != null)
                        {
                            if (SizeLimit == 0 || accountCollection.Count < SizeLimit)
                            {
                                foreach (SearchResult groupResult in groupCollection)
                                {
                                    PIMAccount account = new PIMAccount();
                                    account.isGroup = true;
                                    // Group names always take the NETBIOS\name form, such as
                                    // DOM\Admins, regardless of the UPN flags.
                                    account.name = netBIOSName + "\\" + groupResult.Properties["name"][0].ToString();
                                    account.friendlyName = groupResult.Properties["name"][0].ToString();
                                    // A group with no mail value leaves the indexing to throw, and
                                    // the address falls back to an empty string.
                                    try
                                    {
                                        account.emailAddress = groupResult.Properties["mail"][0].ToString();
                                    }
                                    catch (Exception)
                                    {
                                        account.emailAddress = string.Empty;
                                    }
                                    // Converts the binary objectsid value to its S-1-... string
                                    // form; unlike in the user branch, a failure here is not
                                    // caught locally and ends the whole search through the outer
                                    // handler.
                                    account.accountID = new SecurityIdentifier((byte[])groupResult.Properties["objectsid"][0], 0).ToString();
                                    account.authority = Authority;

                                    accountCollection.Add(account);
                                    // Stops once the shared count reaches SizeLimit; with a limit
                                    // of 3 and three groups found, the user search is still issued
                                    // but its loop is skipped because the count check before it
                                    // fails.
                                    if (accountCollection.Count >= SizeLimit) 
                                    { 
                                        break; 
                                    }
                                }
                            }
                        }
                    }

                    // Users are appended after any groups into the same collection and count
                    // against the same SizeLimit.
                    if ((Flags & PIMSearchFlags.ObjectTypeUsers) != 0)
                    {
                        userCollection = ldapSearcher.SearchUser(dnsName, SearchText, netBIOSName, preferUPNname, SizeLimit);
                        if (userCollection != null)
                        {
                            if (SizeLimit == 0 || accountCollection.Count < SizeLimit)
                            {
                                foreach (SearchResult userResult in userCollection)
                                {
                                    PIMAccount account = new PIMAccount();

                                    var sAMAccountName = userResult.Properties["samaccountname"]?[0] ?? string.Empty;
                                    string sAMAccountNameText = sAMAccountName.ToString();
                                    if ((localAccessFlags_ & PIMLocalAccessFlags.BypassLDAPNameConversions) != 0)
                                    {
                                        account.name = netBIOSName + "\\" + sAMAccountNameText;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            account.name = userResult.Properties["userprincipalname"][0].ToString();
                                        }
                                        catch (Exception)
                                        {
                                            account.name = netBIOSName + "\\" + sAMAccountNameText;
                                        }
                                    }

                                    // The friendly name falls back in order from displayName to cn
                                    // to the account name chosen above; the Count checks avoid
                                    // indexing an empty values list.
                                    var displayNameValues = userResult.Properties["displayname"];
                                    var displayName = (displayNameValues != null && displayNameValues.Count > 0 ? displayNameValues[0] : null) ?? string.Empty;
                                    string displayNameText = displayName.ToString();
                                    if (string.IsNullOrEmpty(displayNameText))
                                    {
                                        var cnValues = userResult.Properties["cn"];
                                        var cn = (cnValues != null && cnValues.Count > 0 ? cnValues[0] : null) ?? string.Empty;
                                        displayNameText = cn.ToString();
                                    }
                                    if (string.IsNullOrEmpty(displayNameText))
                                    {
                                        displayNameText = account.name ?? string.Empty;
                                    }
                                    account.friendlyName = displayNameText;

                                    try
                                    {
                                        account.emailAddress = userResult.Properties["mail"][0].ToString();
                                    }
                                    catch (Exception)
                                    {
                                        account.emailAddress = string.Empty;
                                    }
                                    // A user whose SID cannot be read is still returned with an
                                    // empty accountID, whereas a group in the same state stops the
                                    // search.
                                    try
                                    {
                                        account.accountID = new SecurityIdentifier((byte[])userResult.Properties["objectsid"][0], 0).ToString();
                                    }
                                    catch (Exception)
                                    {
                                        account.accountID = string.Empty;
                                    }
                                    account.authority = Authority;
                                    accountCollection.Add(account);
                                    if (accountCollection.Count >= SizeLimit) 
                                    { break; }
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // The error is logged, not rethrown, so the caller still receives the accounts
                    // added before the failure.
                    LogManager.PrxLog.WriteError("LocalMachineInterface::SearchForAccounts threw exception:");
                    LogManager.PrxLog.WriteException(x);
                }
                finally
                {
                    // Disposing each SearchResultCollection releases the resources held by its
                    // search, on both success and failure.
                    if (groupCollection != null)
                    {
                        groupCollection.Dispose();
                        groupCollection = null;
                    }
                    if (userCollection != null)
                    {
                        userCollection.Dispose();
                        userCollection = null;
                    }
                }
            }
            else
            {
                // This is the local machine authority, use the local searcher
                try
                {
                    // Local accounts come from LocalSearcher over the WinNT provider, which also
                    // applies SizeLimit on its own side.
                    if ((Flags & PIMSearchFlags.ObjectTypeGroups) != 0)
                    {
                        var groupCollection_computer = localSearcher.SearchGroup(SearchText, SizeLimit);
                        if (groupCollection_computer != null)
                        {
                            if (SizeLimit == 0 || accountCollection.Count < SizeLimit)
                            {
                                foreach (DirectoryEntry groupResult in groupCollection_computer)
                                {
                                    PIMAccount account = new PIMAccount();
                                    // Local names take the MACHINE\name form, for example
                                    // HOST\Administrators, and the friendly name is the same
                                    // string.
                                    account.name = localSearcher.MachineName + "\\" + (groupResult.Properties["name"]?[0] ?? string.Empty).ToString();
                                    account.friendlyName = account.name;
                                    account.accountID = new SecurityIdentifier((byte[])groupResult.Properties["objectsid"]?[0], 0).ToString();
                                    account.authority = Authority;
                                    accountCollection.Add(account);
                                    if (accountCollection.Count >= SizeLimit) { break; }
                                }
                            }
                        }
                    }

                    // Local users are added after local groups and share the same count limit.
                    if ((Flags & PIMSearchFlags.ObjectTypeUsers) != 0)
                    {
                        var userCollection = localSearcher.SearchUser(SearchText, SizeLimit);
                        if (userCollection != null)
                        {
                            if (SizeLimit == 0 || accountCollection.Count < SizeLimit)
                            {
                                foreach (DirectoryEntry userResult in userCollection)
                                {
                                    PIMAccount account = new PIMAccount();
                                    var name = userResult.Properties["name"]?[0];
                                    var objectsid = userResult.Properties["objectsid"]?[0];
                                    // Users lacking either a name or a SID are skipped and do not
                                    // count towards SizeLimit.
                                    if (name != null && objectsid != null)
                                    {
                                        account.name = localSearcher.MachineName + "\\" + name.ToString();
                                        account.friendlyName = account.name;
                                        account.accountID = new SecurityIdentifier((byte[])objectsid, 0).ToString();
                                        account.authority = Authority;
                                        accountCollection.Add(account);
                                        if (accountCollection.Count >= SizeLimit) { break; }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    LogManager.PrxLog.WriteError("LocalMachineInterface::SearchForAccounts threw exception:");
                    LogManager.PrxLog.WriteException(x);
                }
            }

            // The search has already run synchronously on the caller's thread; Task.FromResult
            // only wraps the finished collection.
            return Task.FromResult(accountCollection);
        }

        public Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName)
        {
            string distinguishedName = "";
            try
            {
                string netBIOSName = "";
                string dnsName = "";
                ParseAuthority(Authority, ref netBIOSName, ref dnsName);
                // The using blocks dispose the bind and the searcher even when the search throws.
                using (DirectoryEntry domainRoot = new DirectoryEntry("LDAP://" + netBIOSName))
                {
                    // With RequireLDAPS set, Encryption is added to Secure and ReadonlyServer;
                    // otherwise only Secure and ReadonlyServer are used.
                    domainRoot.AuthenticationType = (localAccessFlags_ & PIMLocalAccessFlags.RequireLDAPS) != 0 ?
                        AuthenticationTypes.Secure | AuthenticationTypes.Encryption |
                            AuthenticationTypes.ReadonlyServer :
                        AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                    using (DirectorySearcher searcher = new DirectorySearcher(domainRoot))
                    {
                        StringCollection props = new StringCollection();
                        searcher.PropertiesToLoad.AddRange(new[] { "distinguishedName" });
                        // The machine name is passed through the LDAP searcher's escaping before
                        // it is placed in a filter that matches computer objects by name.
                        string filter = String.Format("( &(objectCategory=Computer)(name={0}))", ldapSearcher.EscapeInputString(MachineName));
                        searcher.Filter = filter;
                        searcher.SearchScope = SearchScope.Subtree;
                        searcher.SizeLimit = 25;
                        // FindOne returns the first matching entry, or null when there is none.
                        SearchResult streetResult = searcher.FindOne();
                        if (streetResult != null)
                        {
                            // A missing attribute or a missing first value leaves
                            // distinguishedName as the empty string.
                            var distinguishedNameResult = streetResult.Properties["distinguishedName"] ?? null;
                            var distinguishedNameResultText = distinguishedNameResult?[0]?.ToString();
                            if (distinguishedNameResultText != null)
                            {
                                distinguishedName = distinguishedNameResultText;
                            }
                         }
                    }
                }
            }
            catch (Exception x)
            {
                LogManager.PrxLog.WriteError("LocalMachineInterface::GetDistinguishedNameForComputer threw exception:");
                LogManager.PrxLog.WriteException(x);
            }
            return Task.FromResult(distinguishedName);
        }
        /// <summary>
        /// Returns the fixed string "domain", whatever flags the instance was built with.
        /// </summary>
        public Task<string> GetPIMOperationMode()
        {
            string operationMode = "domain";
            return Task.FromResult(operationMode);
        }
        /// <summary>
        /// Always returns "True" (from bool.ToString), independent of localAccessFlags_.
        /// </summary>
        public Task<string> GetPIMPreferUPNname()
        {
            bool preferUPN = true;
            return Task.FromResult(preferUPN.ToString());
        }
        /// <summary>
        /// Always returns "False", independent of the RequireLDAPS bit held in localAccessFlags_.
        /// </summary>
        public Task<string> GetPIMRequireLDAPS()
        {
            bool requireLDAPS = false;
            return Task.FromResult(requireLDAPS.ToString());
        }

        public Task<ProxySDKv10.IProxyNamedValues> GetPIMSignonInfo()
        {
            // Should no longer be calling this
            LogManager.PrxLog.WriteError("LocalMachineInterface::GetPIMSignonInfo no one should be calling this!");
            throw new Exception("ERROR in GetPIMSignonInfo");
        }

        /// <summary>
        /// Returns the memberOf values of the named computer joined by semicolons, for example
        /// "CN=A,DC=dom;CN=B,DC=dom", or an empty string when the computer is not found, has no
        /// memberships or the lookup fails. Binding and filtering follow the same steps as
        /// GetDistinguishedNameForComputer.
        /// </summary>
        public Task<string> GetMembershipsForComputer(string Authority, string MachineName)
        {
            string memberships = "";
            try
            {
                string netBIOSName = ""; string dnsName = "";
                ParseAuthority(Authority, ref netBIOSName, ref dnsName);
                using (DirectoryEntry domainRoot = new DirectoryEntry("LDAP://" + netBIOSName))
                {
                    domainRoot.AuthenticationType = (localAccessFlags_ & PIMLocalAccessFlags.RequireLDAPS) != 0 ?
                        AuthenticationTypes.Secure | AuthenticationTypes.Encryption |
                            AuthenticationTypes.ReadonlyServer :
                        AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                    using (DirectorySearcher searcher = new DirectorySearcher(domainRoot))
                    {
                        StringCollection props = new StringCollection();
                        searcher.PropertiesToLoad.AddRange(new[] { "memberOf" });
                        string filter = String.Format("( &(objectCategory=Computer)(name={0}))", ldapSearcher.EscapeInputString(MachineName));
                        searcher.Filter = filter;
                        searcher.SearchScope = SearchScope.Subtree;
                        searcher.SizeLimit = 25;
                        SearchResult streetResult = searcher.FindOne();
                        if (streetResult != null)
                        {
                            // The flag becomes true after the first value is written, so a
                            // semicolon is placed before every later value but not the first.
                            bool first = false;
                            foreach (string group in streetResult.Properties["memberOf"])
                            {
                                if (first) { memberships += ";"; }
                                memberships += group.ToString();
                                first = true;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                LogManager.PrxLog.WriteError("LocalMachineInterface::GetMembershipsForComputer threw exception:");
                LogManager.PrxLog.WriteException(x);
            }
            return Task.FromResult(memberships);
        }

        /**
         * Private members
         */

        static char[] parens = new[] { '(', ')' };

        /// <summary>
        /// Set once in the constructor; only the RequireLDAPS and BypassLDAPNameConversions bits
        /// are read in this class.
        /// </summary>
        PIMLocalAccessFlags localAccessFlags_;     // Properties from the PIM Configuration
        LocalSearcher localSearcher_;              // The searcher for local authority
        LDAPSearcher ldapSearcher_;                // The searcher for domain authority account searches
    }
}
