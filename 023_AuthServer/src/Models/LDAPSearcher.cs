/*
 * Searches Active Directory over LDAP for users and security groups, and maps the NetBIOS names of
 * the host's domain and its trusted domains to DNS names. The constructor finds the computer's
 * domain, logs its trusts and calls DiscoverDomains, which fills DomainHash and
 * CurrentNetBIOSName; if the host is not in a domain these stay empty. SearchUser and SearchGroup
 * do not read that state, except that SearchGroup compares its target against CurrentDomainName to
 * pick a filter. Both strip a caller-supplied NetBIOS prefix, escape the text with
 * EscapeInputString and run a prefix-match subtree search capped by a limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

using Proxy.Identity.PIMInterfaceLib;
using Proxy.Identity.Log;

namespace AuthServer.Models
{
    public class LDAPSearcher
    {
        /// <summary>
        /// DNS name of the computer's domain; empty when the host is not domain-joined or the
        /// lookup failed.
        /// </summary>
        public string CurrentDomainName { get; private set; }
        /// <summary>
        /// NetBIOS name of the current domain, set by DiscoverDomains only when some DomainHash
        /// entry maps to CurrentDomainName; otherwise it stays empty.
        /// </summary>
        public string CurrentNetBIOSName { get; private set; }

        // The DomainHash maps a domain netbiosname to a known domainname
        public Dictionary<string,string> DomainHash { get => domainHash_;  }

        /// <summary>
        /// Keys are NetBIOS names and values are DNS names. Keys use the dictionary's default
        /// case-sensitive comparer, so adding a second entry with the same NetBIOS name throws.
        /// </summary>
        private Dictionary<string, string> domainHash_ = new Dictionary<string, string>();

        private Dictionary<string, string> translator { get => translator_; }

        /// <summary>
        /// Built once per instance; maps each single character that EscapeInputString replaces to
        /// its LDAP filter hex escape.
        /// </summary>
        private Dictionary<string,string> translator_ = CreateTranslator();

        /// <summary>
        /// useLDAPS selects SSL binding instead of secure negotiated binding for every
        /// DirectoryEntry opened during discovery. It is not stored, so each search method takes
        /// its own flag.
        /// </summary>
        public LDAPSearcher(bool useLDAPS)
        {
            CurrentDomainName = String.Empty;
            CurrentNetBIOSName = String.Empty;

            // Uses recommended practices from MSDN
            // https://learn.microsoft.com/en-us/dotnet/api/system.directoryservices.activedirectory.domain.gettrustrelationships?view=dotnet-plat-ext-7.0
            // https://learn.microsoft.com/en-us/dotnet/api/system.directoryservices.activedirectory.trustrelationshipinformationcollection?redirectedfrom=MSDN&view=dotnet-plat-ext-7.0

            try
            {
                // Throws ActiveDirectoryObjectNotFoundException when the host is not joined to a
                // domain. The first catch turns that into a warning and leaves both names empty.
                var domain = Domain.GetComputerDomain();   // This requires this host to be a member of a domain.

                CurrentDomainName = domain.Name;
                CurrentNetBIOSName = String.Empty;

                LogManager.PrxLog.WriteInfo("LDAPSearcher(useLDAPS={0}) running in domain {1} looking for related domains", useLDAPS.ToString(), CurrentDomainName);
                // Trust relationships are only logged here; DomainHash is filled from the
                // directory's trustedDomain objects in DiscoverDomains.
                TrustRelationshipInformationCollection relations = domain.GetAllTrustRelationships();
                foreach (TrustRelationshipInformation relation in relations)
                {
                    LogManager.PrxLog.WriteInfo("- relationship source={0} target={1} type={2} direction={3}", relation.SourceName, relation.TargetName, relation.TrustType, relation.TrustDirection );
                }

                // Runs after CurrentDomainName is set, because discovery binds to that domain's
                // RootDSE.
                DiscoverDomains(useLDAPS);

            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                LogManager.PrxLog.WriteWarning("This computer is not joined to a domain.");
            }
            catch(Exception ex) 
            { 
                // Any other failure is logged. Searches that name their domain explicitly still
                // work, since they do not depend on the discovered state.
                LogManager.PrxLog.WriteWarning ("LDAPSearcher::LDAPSearcher");
                LogManager.PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Returns matching user objects with only the listed attributes loaded. A limit of 0 means
        /// SearchConstants.MAX_LIMIT; any other value outside 1..MAX_LIMIT throws, for example 1001
        /// or -5. Exceptions from binding or searching reach the caller unchanged.
        /// </summary>
        public SearchResultCollection? SearchUser(string domainName, string text, string netBiosName, bool useLDAPS, int limit)
        {
            if (limit == 0)
            {
                limit = SearchConstants.MAX_LIMIT;
            }
            else if (limit > SearchConstants.MAX_LIMIT || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            SearchResultCollection? result;

            try
            {
                // Binding to the domain's DNS name lets the directory service choose a server for
                // that domain; ReadonlyServer permits a read-only domain controller.
                using (var searchRoot = new DirectoryEntry("LDAP://" + domainName))
                {
                    searchRoot.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                    using (DirectorySearcher d = new DirectorySearcher(searchRoot))
                    {
                        // Reference: https://learn.microsoft.com/en-us/windows/win32/adschema/c-user
                        StringCollection userValues = new StringCollection();

                        // Whitelist only the fields we want back.
                        d.PropertiesToLoad.AddRange(new string[] { "samaccountname", "userprincipalname", "displayname", "name", // This is the Common-Name
                        "objectsid", "mail", "cn"});

                        // At this point, text may have the NetBIOS name in it - "QA\mark" Let's substring that off.
                        if (text.StartsWith(netBiosName + "\\", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Example: netBiosName QA and text QA\mark give mark. When netBiosName
                            // is empty, any text starting with a backslash loses that one
                            // character.
                            text = text.Substring(netBiosName.Length + 1);
                        }

                        // If they ask for a user named '*', convert to '' (empty).
                        if (text.Equals("*")) text = string.Empty;

                        // The escaped text is followed by a wildcard, so this is a prefix match on
                        // account name, UPN, common name, given name or surname. Text jo matches
                        // samAccountName jo*; empty text matches every user that has any one of
                        // those attributes.
                        string filter = string.Format("( &(&(objectCategory=person)(objectClass=user)) (|(samAccountName={0}*)(userPrincipalName={0}*)(cn={0}*)(givenName={0}*)(sn={0}*)) )", EscapeInputString(text));
                        d.Filter = filter;
                        d.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                        // The server returns at most this many entries.
                        d.SizeLimit = limit;
                        result = d.FindAll();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Fills DomainHash in two stages: first the current domain's NetBIOS name from its
        /// crossRef object in the configuration partition, then each trusted domain's flatName and
        /// trustPartner from CN=System. A failure in the trust stage is caught separately, so the
        /// current domain's entry is kept. Any earlier failure leaves DomainHash empty after Clear.
        /// </summary>
        private void DiscoverDomains(bool useLDAPS)
        {

            // The DomainHash is established by
            // querying AD for trusted domains and 
            // populates the domainHash to be used in
            // later queries. _DomainHash gets [<NETBIOS>,<FQDN>]

            try
            {
                LogManager.PrxLog.WriteInfo("DiscoverDomains... useLDAPS={0}", useLDAPS.ToString());
                // This needs to support discovering trusted domains for the current domain
                domainHash_.Clear();

                // https://learn.microsoft.com/en-us/dotnet/api/system.directoryservices.activedirectory.domain.gettrustrelationships?view=dotnet-plat-ext-7.0

                // Grab something on the object relative to the DirectorySearcher...
                LogManager.PrxLog.WriteInfo("Reading Current Domain");
                // RootDSE supplies the naming contexts used to build the later paths; without it
                // neither the Partitions nor the System container can be located.
                using (var root = new DirectoryEntry("LDAP://" + CurrentDomainName + "/RootDSE"))
                {
                    LogManager.PrxLog.WriteInfo(string.Format("Connecting to: {0}", "LDAP://" + CurrentDomainName + "/RootDSE"));
                    root.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                    // Get the default naming context, or start of the tree.
                    //context holds current domain distinguishied name
                    string? root_ = (string?)root.Properties["defaultNamingContext"].Value;
                    LogManager.PrxLog.WriteInfo("root={0}", root_);

                    // Get the configuration context entry.
                    string? configContext = (string?)root.Properties["configurationNamingContext"].Value;
                    LogManager.PrxLog.WriteInfo("configContext={0}", configContext);

                    // Bind to the partition entry.
                    using (var rootObj = new DirectoryEntry("LDAP://CN=Partitions," + configContext))
                    {
                        rootObj.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                        LogManager.PrxLog.WriteInfo("rootObj path={0}", rootObj.Path);

                        // Create a search object.
                        var nbSearch = new DirectorySearcher(rootObj);
                        // Only direct children of CN=Partitions are searched, so a one-level scope
                        // is enough.
                        nbSearch.SearchScope = System.DirectoryServices.SearchScope.OneLevel;
                        nbSearch.PropertiesToLoad.Add("netbiosname");
                        // Matches the crossRef whose dnsRoot equals the current domain's DNS name
                        // and that has a NetBIOS name.
                        nbSearch.Filter = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", CurrentDomainName);

                        // There should be one object here.
                        SearchResult? nbresult = nbSearch.FindOne();

                        if (nbresult != null)
                        {
                            var netBiosName = nbresult.Properties["netbiosname"][0].ToString();
                            LogManager.PrxLog.WriteInfo("netbiosname={0}, CurrentDomainName={1}", netBiosName, CurrentDomainName);
                            if (!String.IsNullOrEmpty(netBiosName))
                            {
                                // Added right after Clear, so this first key cannot collide with
                                // an existing one.
                                domainHash_.Add(netBiosName, CurrentDomainName);
                            }
                        }

                    }

                    try
                    {
                        LogManager.PrxLog.WriteInfo("Search Trusted Domain(s)");
                        // Bind to the "System" portion of the tree.
                        using (var searchParent = new DirectoryEntry("LDAP://CN=System," + root_))
                        {
                            searchParent.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                            LogManager.PrxLog.WriteInfo("searchParent path={0}", searchParent.Path);

                            // Grab the values from the trustedDomain objects -- but only on the first level
                            using (var searchDomains = new DirectorySearcher(searchParent))
                            {
                                // Reference: https://learn.microsoft.com/en-us/windows/win32/adschema/c-trusteddomain
                                StringCollection dnsRoots = new StringCollection();

                                // Whitelist only the fields we want back.
                                searchDomains.PropertiesToLoad.AddRange(new string[] { "flatName", "trustPartner" });

                                // Each trustedDomain object under CN=System describes one trust.
                                // flatName is its NetBIOS name and trustPartner is its DNS name.
                                string filter = "(objectClass=trustedDomain)";
                                searchDomains.Filter = filter;
                                searchDomains.SearchScope = System.DirectoryServices.SearchScope.OneLevel;

                                // Find all objects in the search area.
                                SearchResultCollection src = searchDomains.FindAll();
                                // Populate the domainHash
                                if (src != null)
                                {
                                    LogManager.PrxLog.WriteInfo("Result collection has " + src.Count.ToString() + " members.");
                                    foreach (SearchResult sr in src)
                                    {
                                        try
                                        {

                                            // If reading either value throws, the catch below logs
                                            // it and skips only this entry. The same happens when
                                            // Add finds the NetBIOS name already present.
                                            var flatName = sr.Properties["flatName"]?[0] ?? string.Empty;
                                            var trustPartner = sr.Properties["trustPartner"]?[0] ?? string.Empty;

                                            LogManager.PrxLog.WriteInfo("trusted domain netbiosname={0}, dnsname={1}", flatName.ToString(), trustPartner.ToString());
                                            domainHash_.Add(flatName.ToString(), trustPartner.ToString());
                                        }
                                        catch (Exception ex1)
                                        {
                                            LogManager.PrxLog.WriteWarning("Error reading domain information");
                                            LogManager.PrxLog.WriteException(ex1);
                                        }
                                    }
                                }
                            }

                        }

                    }
                    catch (System.Exception ex2)
                    {
                        LogManager.PrxLog.WriteWarning("LDAPSearcher::DiscoverDomains::TrustedDomain - Error looking up trusted domains");
                        LogManager.PrxLog.WriteException(ex2);
                    }

                    // Any key whose value equals CurrentDomainName, including a trust entry,
                    // yields the NetBIOS name. The comparison is ordinal and case-sensitive, so a
                    // DNS name that differs only in case is not matched.
                    foreach (var domainName in domainHash_.Values)
                    {
                        // If we're the current domain, get the NetBios Name.
                        if (CurrentDomainName.Equals(domainName))
                        {
                            // First returns the earliest matching key in enumeration order. If
                            // several keys map to the current domain, every pass assigns that same
                            // key.
                            CurrentNetBIOSName = domainHash_.Where(kvp => kvp.Value.Equals(domainName)).First().Key;
                            LogManager.PrxLog.WriteInfo("CurrentNetBIOSName={0}", CurrentNetBIOSName);
                        }
                    }
                }

                LogManager.PrxLog.WriteInfo("DiscoverDomains.....");
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning ("LDAPSearcher::DiscoverDomains - Error looking up trusted domains");
                LogManager.PrxLog.WriteException(ex);
            }
        }


        /// <summary>
        /// Only these five characters are escaped; EscapeInputString copies every other character
        /// unchanged.
        /// </summary>
        private static Dictionary<string, string> CreateTranslator()
        {
            Dictionary<string, string> translator = new Dictionary<string, string>();

            translator.Add("=", @"\3d");
            translator.Add(@"\", @"\5c");
            translator.Add(@"/", @"\2f");
            translator.Add("(", @"\28");
            translator.Add(")", @"\29");

            return translator;
        }

        /// <summary>
        /// Replaces each character found in the translator with its hex escape, one character at a
        /// time. For example, a(b)=c becomes a\28b\29\3dc. Empty input gives an empty string.
        /// </summary>
        public string EscapeInputString(String inVal)
        {
            StringBuilder buffer1 = new StringBuilder();


            foreach (char ch in inVal)
            {
                if (translator.ContainsKey(ch.ToString()))
                    buffer1.Append(translator[ch.ToString()]);
                else
                    buffer1.Append(ch);
            }

            return buffer1.ToString();
        }

        /// <summary>
        /// Same contract as SearchUser for prefix stripping and exceptions, but returns groups. A
        /// limit of 0 means SearchConstants.MAX_LIMIT; values above 1000 or below 1 throw.
        /// </summary>
        public SearchResultCollection? SearchGroup(string domainName, string text, string netBiosName, bool useLDAPS, int limit)
        {
            if (limit == 0)
            {
                limit = SearchConstants.MAX_LIMIT;
            }
            else if (limit > 1000 || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            SearchResultCollection? result;

            try
            {
                using (var searchRoot = new DirectoryEntry("LDAP://" + domainName))
                {
                    searchRoot.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                    using (DirectorySearcher d = new DirectorySearcher(searchRoot))
                    {
                        // Reference: https://learn.microsoft.com/en-us/windows/win32/adschema/c-group
                        StringCollection userValues = new StringCollection();

                        // Whitelist only the fields we want back.
                        d.PropertiesToLoad.AddRange(new string[] { "samaccountname", "name", // This is the Common-Name
                        "objectsid", "mail", "cn"});

                        // At this point, text may have the NetBIOS name in it - "QA\mark" Let's substring that off.
                        if (text.StartsWith(netBiosName + "\\", StringComparison.CurrentCultureIgnoreCase))
                        {
                            text = text.Substring(netBiosName.Length + 1);
                        }

                        // If they ask for a group named '*', convert to '' (empty).
                        if (text.Equals("*")) text = string.Empty;

                        // The OID is the LDAP bitwise-AND matching rule, so groupType must contain
                        // every bit of the given value. int.MinValue is the security-enabled bit
                        // 0x80000000 and is formatted as -2147483648. OR-ing in 2 adds the
                        // global-scope bit, and OR-ing in 8 adds the universal-scope bit.
                        string filter = string.Empty;

                        // In the host's own domain every security-enabled group qualifies,
                        // including domain-local ones. In other domains only global and universal
                        // security groups are returned.
                        if (CurrentDomainName.Equals(domainName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Any security-enabled group
                            filter = string.Format("( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={0}) (|(samAccountName={1}*)(cn={1}*)) )", int.MinValue, EscapeInputString(text));
                        }
                        else
                        {
                            // Global or universal security groups
                            filter = string.Format("( |( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={0}) (|(samAccountName={2}*)(cn={2}*)) ) ( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={1}) (|(samAccountName={2}*)(cn={2}*)) ) )", int.MinValue | 2, int.MinValue | 8, EscapeInputString(text));
                        }

                        d.Filter = filter;
                        d.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                        // Caps the number of returned groups.
                        d.SizeLimit = limit;

                        result = d.FindAll();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }


    }
}
