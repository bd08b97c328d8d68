/*
 * Answers directory queries for the Windows provider by sending each request to one of two
 * searchers built from the same settings: an Active Directory searcher when the authority carries
 * a DNS name, and a local-machine searcher when it does not. Authority strings look like "NETBIOS
 * (dns.name)" or a bare machine name. GetAllAuthorities produces that form and ParseAuthority
 * splits it back apart. SearchForAccountsAsync turns raw LDAP or WinNT entries into PIMAccount
 * objects, groups before users, under one size cap shared by both. Errors raised while searching
 * or mapping are logged, and the caller gets the results gathered so far.
 */
using Microsoft.Security.Application;
using Proxy.Identity.PIMInterfaceAbstract;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Authentication;
using System.Linq;
using System.Threading.Tasks;
using System.DirectoryServices.ActiveDirectory;

namespace AuthServer.Providers
{
    public class WindowsProviderDirectory : BaseProviderDirectory
    {
        /// <summary>
        /// Shared with both searchers; this class reads RequireLDAPS and PreferUPNname from it and
        /// delegates the configuration test to it.
        /// </summary>
        private WindowsProviderSettingsModel settings_ = null;
        /// <summary>
        /// Supplies local WinNT searches and the machine name that is listed last among the
        /// authorities.
        /// </summary>
        private WindowsProviderDirectoryLocalMachine localSearcher_ = null;
        /// <summary>
        /// Its DomainHash, filled during its construction, maps NetBIOS names to DNS names and
        /// drives GetAllAuthorities.
        /// </summary>
        private WindowsProviderDirectoryAD ldapSearcher_ = null;

        /// <summary>
        /// Both searchers are created here, so constructing this object runs the AD searcher's
        /// domain discovery queries; failures there are logged inside that constructor rather than
        /// thrown.
        /// </summary>
        public WindowsProviderDirectory(WindowsProviderSettingsModel settings)
        {
            settings_ = settings;
            localSearcher_ = new WindowsProviderDirectoryLocalMachine(settings);
            ldapSearcher_ = new WindowsProviderDirectoryAD(settings);
        }

        /// <summary>
        /// Success is signalled by an empty string; any non-empty text from the settings check is
        /// returned unchanged as the error.
        /// </summary>
        public override Task<string> TestClientApplicationAccess()
        {
            string errorText = settings_.TestSettingsConfiguration();
            if (!string.IsNullOrEmpty(errorText))
            {
                return Task.FromResult(errorText);
            }
            // Success. 
            return Task.FromResult(String.Empty);
        }

        /// <summary>
        /// The task completes with a null string for any userid.
        /// </summary>
        public override Task<string> GetUserGroups(string userid)
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Builds the list on a thread-pool thread; the result is the same string
        /// GetComputerAuthorities returns.
        /// </summary>
        public override async Task<string> GetAccountAuthorities()
        {
            string result = await Task.Run(() => {
                return GetAllAuthorities();
            });
            return result;
        }

        public override async Task<string> GetComputerAuthorities()
        {
            string result = await Task.Run(() =>
            {
                return GetAllAuthorities();
            });
            return result;
        }

        /// <summary>
        /// Example: DomainHash {CORP: corp.example.com, LAB: lab.example.com} with machine WS01
        /// gives "CORP (corp.example.com),LAB (lab.example.com),WS01". With no domains discovered,
        /// the result is just "WS01". Domain order follows the dictionary's enumeration order.
        /// </summary>
        private string GetAllAuthorities()
        {
            string result = String.Empty;
            foreach(string netbiosName in ldapSearcher_.DomainHash.Keys)
            {
                // A comma goes before every entry after the first, so the list never has a
                // trailing separator.
                if(!string.IsNullOrEmpty(result))
                {
                    result += ",";
                }
                result += netbiosName + " (" + ldapSearcher_.DomainHash[netbiosName] + ")";
            }
            // The comma before the machine name is added only when at least one domain was listed.
            if (!string.IsNullOrEmpty(result))
            {
                result += ",";
            }
            result += localSearcher_.MachineName;
            return result;
        }

        /// <summary>
        /// Splits on both parentheses. "CORP (corp.example.com)" gives "CORP ", "corp.example.com"
        /// and "", so NetBIOS is CORP and DNS is corp.example.com. A bare "WS01" gives a single
        /// word, so dnsName keeps the caller's initial value.
        /// </summary>
        private void ParseAuthority(string Authority, ref string netBIOSName, ref string dnsName)
        {
            string[] words = Authority.Split(parens);
            netBIOSName = words[0].Trim(' ');
            if (words.Length > 1)
            {
                dnsName = words[1].Trim(' ');
            }
        }

        public override Task<PIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            // Zero means MAX_LIMIT; any other value outside 1..MAX_LIMIT throws directly from this
            // call, because the method is not async and the exception is not wrapped in the
            // returned task.
            if (SizeLimit == 0)
            {
                SizeLimit = SearchConstants.MAX_LIMIT;
            }
            else if (SizeLimit < 1 || SizeLimit > SearchConstants.MAX_LIMIT)
            {
                throw new Exception("Limit " + SizeLimit.ToString() + " out of bounds.");
            }

            // One collection serves both the group and user passes, so SizeLimit caps their
            // combined count.
            PIMAccountCollection results = new PIMAccountCollection();
            string authorityNetBIOSName = "";
            string authorityDnsName = "";
            ParseAuthority(Authority, ref authorityNetBIOSName, ref authorityDnsName);

            LogManager.PrxLog.WriteInfo("LocalMachineInterface::SearchForAccounts('{0}', '{1}', {2}, {3}) NetBIOS={4}, DNS={5}",
                Authority, SearchText, Flags.ToString(), SizeLimit, authorityNetBIOSName, authorityDnsName);

            // A non-empty DNS part selects the domain LDAP path; a bare authority such as the
            // machine name selects the local WinNT path.
            if (authorityDnsName != "")
            {
                // Declared outside the try so the finally block can dispose whichever collections
                // were actually obtained.
                SearchResultCollection groupSearchResults = null;
                SearchResultCollection userSearchResults = null;
                try
                {
                    // Groups are collected before users. For example, with SizeLimit 10 and 10
                    // matching groups, the user search still runs but the count check below admits
                    // none of its rows.
                    if ((Flags & PIMSearchFlags.ePIMSearchFlag_Groups) != 0)
                    {
                        // The same limit is passed to the LDAP search, so the server returns at
                        // most SizeLimit rows per pass.
                        groupSearchResults = ldapSearcher_.SearchGroup(authorityDnsName, SearchText, authorityNetBIOSName, settings_.RequireLDAPS, SizeLimit);
                        if (groupSearchResults != null)
                        {
                            if (SizeLimit == 0 || results.Count < SizeLimit)
                            {
                                foreach (SearchResult sr in groupSearchResults)
                                {
                                    PIMAccount account = new PIMAccount();
                                    account.isGroup = true;
                                    // Group names are qualified with the authority's NetBIOS name,
                                    // e.g. CORP\Admins. The name and SID reads are not guarded
                                    // individually, so an entry missing either throws to the outer
                                    // catch and ends the whole search.
                                    account.name = authorityNetBIOSName + "\\" + sr.Properties["name"][0].ToString();
                                    account.friendlyName = sr.Properties["name"][0].ToString();
                                    // Mail is optional; reading index 0 of an absent attribute
                                    // throws, and the address becomes empty.
                                    try
                                    {
                                        account.emailAddress = sr.Properties["mail"][0].ToString();
                                    }
                                    catch (Exception)
                                    {
                                        account.emailAddress = string.Empty;
                                    }
                                    // objectSid arrives as a binary SID; SecurityIdentifier
                                    // converts it to its S-1-... string form.
                                    account.accountID = new SecurityIdentifier((byte[])sr.Properties["objectsid"][0], 0).ToString();
                                    account.authority = Authority;

                                    results.Add(account);
                                    // Stops adding groups as soon as the shared cap is reached.
                                    if(results.Count >= SizeLimit)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if ((Flags & PIMSearchFlags.ePIMSearchFlag_Users) != 0)
                    {
                        // The user search runs only when the Users flag is set, independently of
                        // the group pass.
                        userSearchResults = ldapSearcher_.SearchUser(authorityDnsName, SearchText, authorityNetBIOSName, settings_.RequireLDAPS, SizeLimit);
                        if (userSearchResults != null)
                        {
                            if (SizeLimit == 0 || results.Count < SizeLimit)
                            {
                                foreach (SearchResult sr in userSearchResults)
                                {
                                    PIMAccount account = new PIMAccount();

                                    // Each user attribute is read inside its own try with an
                                    // empty-string fallback, so one incomplete entry does not
                                    // abort the loop.
                                    object sAMObject = string.Empty;
                                    try { 
                                        sAMObject = sr.Properties["samaccountname"]?[0] ?? string.Empty;
                                    } catch (Exception){ }
                                    string sAM = sAMObject.ToString();
                                    if(!settings_.PreferUPNname)
                                    { 
                                        account.name = authorityNetBIOSName + "\\" + sAM;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            account.name = sr.Properties["userprincipalname"][0].ToString();
                                        }
                                        catch(Exception)
                                        {
                                            account.name = authorityNetBIOSName + "\\" + sAM;
                                        }
                                    }
                                    // The friendly name falls back in order: displayName, then cn,
                                    // then the account name chosen above.
                                    object displayNameObject = string.Empty;
                                    try
                                    { 
                                        displayNameObject = sr.Properties["displayname"]?[0] ?? string.Empty;
                                    } catch(Exception){}
                                    var displayName = displayNameObject.ToString();
                                    if(string.IsNullOrEmpty(displayName))
                                    {
                                        try
                                        {
                                            displayName = (sr.Properties["cn"]?[0] ?? string.Empty).ToString();
                                        }
                                        catch(Exception @ex){ /* ignore */ }
                                    }
                                    if(string.IsNullOrEmpty(displayName))
                                    {
                                        displayName = account.name ?? string.Empty;
                                    }
                                    account.friendlyName = displayName;
                                    try
                                    {
                                        account.emailAddress = sr.Properties["mail"][0].ToString();
                                    }
                                    catch (Exception)
                                    {
                                        account.emailAddress = string.Empty;
                                    }
                                    try
                                    { 
                                        // A user without a readable SID is still returned, with an
                                        // empty accountID.
                                        account.accountID = new SecurityIdentifier((byte[])sr.Properties["objectsid"][0], 0).ToString();
                                    }
                                    catch(Exception)
                                    {
                                        account.accountID = string.Empty;
                                    }
                                    account.authority = Authority;

                                    results.Add(account);
                                    // The cap counts groups already added, so the user pass may
                                    // add fewer than SizeLimit users.
                                    if (results.Count >= SizeLimit)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure; accounts mapped before the exception stay in results and
                    // are returned.
                    LogManager.PrxLog.WriteError("LocalMachineInterface::SearchForAccounts threw exception:");
                    LogManager.PrxLog.WriteException(ex);
                }
                finally
                {
                    // SearchResultCollection is disposable, so both collections are released
                    // whether or not mapping finished.
                    if(groupSearchResults != null)
                    {
                        groupSearchResults.Dispose();
                        groupSearchResults = null;
                    }

                    if (userSearchResults != null)
                    {
                        userSearchResults.Dispose();
                        userSearchResults = null;
                    }
                }
            }
            else
            {
                // The local path works on DirectoryEntry lists returned by the WinNT searcher, not
                // on LDAP result collections.
                try
                {
                    if ((Flags & PIMSearchFlags.ePIMSearchFlag_Groups) != 0)
                    {
                        // Passes the already normalized SizeLimit, so the searcher never receives
                        // zero here.
                        List<DirectoryEntry> groupnames = localSearcher_.SearchGroup(SearchText, SizeLimit);
                        if (groupnames != null)
                        {
                            if (SizeLimit == 0 || results.Count < SizeLimit)
                            {
                                foreach (DirectoryEntry de in groupnames)
                                {
                                    PIMAccount account = new PIMAccount();
                                    
                                    // Result account name doesn't appear to contain domain or machine prefix, needs to be added
                                    account.name = localSearcher_.MachineName + "\\" + (de.Properties["name"]?[0] ?? string.Empty).ToString();
                                    // Local groups get no email address, and the qualified
                                    // MACHINE\name doubles as the friendly name.
                                    account.friendlyName = account.name;
                                    // A group entry without a readable SID throws here, and the
                                    // catch below ends the search with the results gathered so
                                    // far.
                                    account.accountID = new SecurityIdentifier((byte[])de.Properties["objectsid"]?[0], 0).ToString();
                                    account.authority = Authority;

                                    results.Add(account);
                                    if (results.Count >= SizeLimit)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if ((Flags & PIMSearchFlags.ePIMSearchFlag_Users) != 0)
                    {
                        List<DirectoryEntry> userEntries = localSearcher_.SearchUser(SearchText, SizeLimit);
                        if (userEntries != null)
                        {
                            if (SizeLimit == 0 || results.Count < SizeLimit)
                            {
                                foreach (DirectoryEntry de in userEntries)
                                {
                                    PIMAccount account = new PIMAccount();
                                    // Users missing a name or a SID are skipped rather than ending
                                    // the loop.
                                    object tmpname = de.Properties["name"]?[0];
                                    object tmpsid = de.Properties["objectsid"]?[0];

                                    if (tmpname != null && tmpsid != null)
                                    {
                                        // Account name doesn't appear to contain domain or machine prefix, needs to be added
                                        account.name = localSearcher_.MachineName + "\\" + tmpname.ToString();
                                        account.friendlyName = account.name;
                                        // Each user kept here has both a name and a SID, so this
                                        // conversion receives a byte array for every user it
                                        // processes.
                                        account.accountID = new SecurityIdentifier((byte[])tmpsid, 0).ToString();
                                        account.authority = Authority;

                                        results.Add(account);
                                        if (results.Count >= SizeLimit)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Local search failures are logged the same way and leave the partial results
                    // in place.
                    LogManager.PrxLog.WriteError("LocalMachineInterface::SearchForAccounts threw exception:");
                    LogManager.PrxLog.WriteException(ex);
                }
            }

            // The method completes synchronously; the task only wraps the finished collection.
            return Task.FromResult(results);
        }

        public override Task<string> GetDistinguishedNameForComputer(string dnsname, string MachineName)
        {
            string dn = "";
            try
            {
                string authorityNetBIOSName = "";
                string authorityDnsName = "";
                ParseAuthority(dnsname, ref authorityNetBIOSName, ref authorityDnsName);

                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + authorityNetBIOSName))
                {
                    // RequireLDAPS adds SecureSocketsLayer to the Secure and ReadonlyServer flags
                    // used in both modes.
                    rootDSE.AuthenticationType = settings_.RequireLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;
                    using (DirectorySearcher searcher = new DirectorySearcher(rootDSE))
                    {
                        StringCollection attrToLoad = new StringCollection();
                        searcher.PropertiesToLoad.AddRange(new string[] { "distinguishedName" });

                        // MachineName is filter-encoded, so characters such as * or ( are matched
                        // literally instead of altering the filter.
                        string filter = String.Format("( &(objectCategory=Computer)(name={0}))", Encoder.LdapFilterEncode(MachineName));

                        searcher.Filter = filter;
                        searcher.SearchScope = SearchScope.Subtree;
                        searcher.SizeLimit = 25;

                        // FindOne yields the first matching computer; a null result leaves dn
                        // empty.
                        SearchResult sr = searcher.FindOne();
                        if (sr != null)
                        {

                            // attribute exists?
                            ResultPropertyValueCollection attrs = null;
                            // An absent attribute or value leaves dn empty, either through the
                            // null checks or through the outer catch.
                            try
                            {
                                attrs = sr.Properties["distinguishedName"];
                            }
                            catch (Exception) { }

                            // attribute has a value?
                            string value = attrs?[0]?.ToString();
                            if (value != null)
                            {
                                dn = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("LocalMachineInterface::GetDistinguishedNameForComputer threw exception:");
                LogManager.PrxLog.WriteException(ex);
            }
            return Task.FromResult(dn);
        }
        /// <summary>
        /// Returns the computer's memberOf values, group distinguished names, joined with
        /// semicolons; e.g. two groups give "CN=A,...;CN=B,...". The result is empty when the
        /// computer is not found or an error occurs.
        /// </summary>
        public override Task<string> GetMembershipsForComputer(string dnsname, string MachineName)
        {
            string memberOf = "";

            LogManager.PrxLog.WriteInfo("LocalMachineInterface::GetMembershipsForComputer(Authority={0}, Machine={1})", dnsname, MachineName);

            try
            {
                string authorityNetBIOSName = "";
                string authorityDnsName = "";
                // Only the NetBIOS part of the parsed authority is used as the LDAP host.
                ParseAuthority(dnsname, ref authorityNetBIOSName, ref authorityDnsName);

                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + authorityNetBIOSName))
                {
                    rootDSE.AuthenticationType = settings_.RequireLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;
                    using (DirectorySearcher searcher = new DirectorySearcher(rootDSE))
                    {
                        StringCollection attrToLoad = new StringCollection();
                        searcher.PropertiesToLoad.AddRange(new string[] { "memberOf" });

                        string filter = String.Format("( &(objectCategory=Computer)(name={0}))", Encoder.LdapFilterEncode(MachineName));
                        searcher.Filter = filter;
                        searcher.SearchScope = SearchScope.Subtree;
                        searcher.SizeLimit = 25;

                        // When no computer matches, the membership string stays empty.
                        SearchResult sr = searcher.FindOne();
                        if (sr != null)
                        {
                            // The flag places a semicolon before every value after the first, so
                            // the string has no leading or trailing separator.
                            bool doDelim = false;
                            foreach (string prop in (ReadOnlyCollectionBase)sr.Properties["memberOf"])
                            {
                                if (doDelim) { memberOf += ";"; }
                                memberOf += prop.ToString();
                                doDelim = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("LocalMachineInterface::GetMembershipsForComputer threw exception:");
                LogManager.PrxLog.WriteException(ex);
            }
            return Task.FromResult(memberOf);
        }

        /// <summary>
        /// These split characters are used by ParseAuthority on "NAME (dns)" strings.
        /// </summary>
        private static char[] parens = { '(', ')' };

    }
}
