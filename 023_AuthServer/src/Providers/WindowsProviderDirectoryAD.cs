/*
 * Searches Active Directory for users and groups and, during construction, discovers which domains
 * this computer can reach. The constructor finds the computer's domain, logs its trust
 * relationships and calls DiscoverDomains. DiscoverDomains fills domainHash_ with NetBIOS-to-DNS
 * pairs for the current domain and for each trustedDomain object, then derives CurrentNetBIOSName
 * from that map. SearchUser and SearchGroup bind to a DNS domain name, strip an optional NETBIOS\
 * prefix, build a prefix-match LDAP filter and hand the raw SearchResultCollection to the caller,
 * who disposes it. Discovery errors are logged and can leave the map partly filled, while search
 * errors propagate.
 */
using Microsoft.Security.Application;
using Proxy.Identity.PIMInterfaceAbstract;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.Linq;
using System.Security.Authentication;
using System.Security.Principal;
namespace AuthServer.Providers
{
    public class WindowsProviderDirectoryAD
    {
        private WindowsProviderSettingsModel settings_;
        /// <summary>
        /// Holds the computer's DNS domain name, set in the constructor; it stays empty when the
        /// computer's domain cannot be found.
        /// </summary>
        public string CurrentDomainName { get; private set; }
        /// <summary>
        /// Stays empty unless DiscoverDomains finds the current domain's DNS name among the map
        /// values.
        /// </summary>
        public string CurrentNetBIOSName { get; private set; }

        /// <summary>
        /// Returns the live map rather than a copy; keys are NetBIOS names and values are DNS
        /// names.
        /// </summary>
        public Dictionary<string, string> DomainHash
        {
            get
            {
                return domainHash_;
            }
        }

        private Dictionary<string, string> domainHash_ = new Dictionary<string, string>();
        private Dictionary<string, string> translator_ = CreateTranslator();
        private Dictionary<string, string> translator
        {
            get
            {
                return translator_;
            }
        }

        /// <summary>
        /// Every exception from domain lookup and discovery is caught and logged here, so a
        /// computer outside a domain yields an object with empty names and an empty DomainHash.
        /// </summary>
        public WindowsProviderDirectoryAD(WindowsProviderSettingsModel settings)
        {
            settings_ = settings;

            // Set before the try, so both properties are non-null even when the domain lookup
            // fails.
            CurrentDomainName = String.Empty;
            CurrentNetBIOSName = String.Empty;
            
            try
            {
                System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                CurrentDomainName = domain.Name;
                // The NetBIOS name is filled in later by DiscoverDomains, once the crossRef lookup
                // has run.
                CurrentNetBIOSName = String.Empty;
                
                LogManager.PrxLog.WriteInfo("LDAPSearcher(useLDAPS={0}) running in domain {1} looking for related domains", settings_.RequireLDAPS.ToString(), CurrentDomainName);
                
                // Output some debug information
                System.DirectoryServices.ActiveDirectory.TrustRelationshipInformationCollection relationships = domain.GetAllTrustRelationships();
                // Trust relationships are only logged here; the map itself is built from LDAP
                // queries in DiscoverDomains.
                foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation relationship in relationships)
                {
                    LogManager.PrxLog.WriteInfo("- relationship source={0} target={1} type={2} direction={3}", relationship.SourceName, relationship.TargetName, relationship.TrustType, relationship.TrustDirection);
                }
                // Runs only after GetComputerDomain succeeds, because discovery needs
                // CurrentDomainName to locate the RootDSE.
                DiscoverDomains(settings_.RequireLDAPS);
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {
                LogManager.PrxLog.WriteWarning("LDAPSearcher: This computer is not joined to a domain.");
            }
            catch (AuthenticationException authEx)
            {
                // The process identity is logged because permission to read domain data depends on
                // the account the service runs under.
                LogManager.PrxLog.WriteWarning("LDAPSearcher: Error discovering domains, user may not have privileges to read the domains in forest.");
                // Report the account that is running the process.
                LogManager.PrxLog.WriteWarning("LDAPSearcher: AuthenticationMgr service account is: {0}\\{1}", System.Environment.UserDomainName, System.Environment.UserName);
                LogManager.PrxLog.WriteWarning("LDAPSearcher: Error reason is: {0}", authEx.Message);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("LDAPSearcher::LDAPSearcher");
                LogManager.PrxLog.WriteException(ex);
            }
        }

        public SearchResultCollection SearchUser(string domainName, string text, string netBiosName, bool useLDAPS, int limit)
        {
            // Zero means MAX_LIMIT; other values outside 1..MAX_LIMIT throw before any connection
            // is made.
            if (limit == 0)
            {
                limit = SearchConstants.MAX_LIMIT;
            }
            else if(limit > SearchConstants.MAX_LIMIT || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            SearchResultCollection results;
            try 
            {
                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Encoder.LdapDistinguishedNameEncode(domainName)))
                {
                    rootDSE.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;
                    using (DirectorySearcher searcher = new DirectorySearcher(rootDSE))
                    {
                        StringCollection attrToLoad = new StringCollection();
                        searcher.PropertiesToLoad.AddRange(new string[] { "samaccountname", "userprincipalname", "displayname", "name", "objectsid", "mail", "cn" });

                        if (text.StartsWith(netBiosName + "\\", StringComparison.CurrentCultureIgnoreCase))
                        {
                            text = text.Substring(netBiosName.Length + 1);
                        }

                        // A lone * becomes empty, so the * appended in the filter then matches
                        // every user.
                        if (text.Equals("*"))
                        {
                            text = string.Empty;
                        }

                        // The encoded text becomes a prefix match on samAccountName,
                        // userPrincipalName, cn, givenName and sn for person/user objects; e.g.
                        // "us" yields (samAccountName=us*) and so on. Encoding runs after the *
                        // check, so only a lone * acts as a wildcard.
                        string filter = String.Format("( &(&(objectCategory=person)(objectClass=user)) (|(samAccountName={0}*)(userPrincipalName={0}*)(cn={0}*)(givenName={0}*)(sn={0}*)) )", Encoder.LdapFilterEncode(text));
                        searcher.Filter = filter;
                        searcher.SearchScope = SearchScope.Subtree;
                        // The server-side size limit keeps the returned collection at or below the
                        // validated limit.
                        searcher.SizeLimit = limit;

                        results = searcher.FindAll();
                    }
                }
            }
            catch(Exception)
            {
                // Rethrows the original exception unchanged, so the caller's catch logs it.
                throw;
            }
            return results;
        }

        /// <summary>
        /// Applies the same limit rule, with 1000 written literally as the upper bound, and the
        /// same prefix and * handling as SearchUser.
        /// </summary>
        public SearchResultCollection SearchGroup(string domainName, string text, string netBiosName, bool useLDAPS, int limit)
        {
            if (limit == 0)
            {
                limit = SearchConstants.MAX_LIMIT;
            }
            else if (limit > 1000 || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            SearchResultCollection results;
            try
            {
                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Encoder.LdapDistinguishedNameEncode(domainName)))
                {
                    rootDSE.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;
                    using (DirectorySearcher searcher = new DirectorySearcher(rootDSE))
                    {
                        StringCollection attrToLoad = new StringCollection();
                        searcher.PropertiesToLoad.AddRange(new string[] { "samaccountname", "name", "objectsid", "mail", "cn" });

                        if(text.StartsWith(netBiosName + "\\", StringComparison.CurrentCultureIgnoreCase))
                        {
                            text = text.Substring(netBiosName.Length+1);
                        }

                        if(text.Equals("*"))
                        {
                            text = string.Empty;
                        }

                        string filter = string.Empty;
                        // The groupType clause depends on whether the searched domain is the
                        // computer's own (compared case-insensitively). The own domain uses a
                        // single clause with int.MinValue; any other domain ORs two clauses, one
                        // per constant, each with the same name prefix match.
                        if (CurrentDomainName.Equals(domainName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            filter = String.Format("( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={0}) (|(samAccountName={1}*)(cn={1}*)) )", int.MinValue, Encoder.LdapFilterEncode(text));
                        }
                        else
                        {
                            filter = String.Format("( |( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={0}) (|(samAccountName={2}*)(cn={2}*)) ) ( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={1}) (|(samAccountName={2}*)(cn={2}*)) ) )",
                                -2147483646,
                                -2147483640,
                                Encoder.LdapFilterEncode(text));
                        }

                        searcher.Filter = filter;
                        searcher.SearchScope = SearchScope.Subtree;
                        searcher.SizeLimit = limit;

                        results = searcher.FindAll();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return results;
        }

        /// <summary>
        /// Rebuilds domainHash_ from scratch. First the current domain's crossRef in the
        /// configuration partition supplies its NetBIOS name; then trustedDomain objects under
        /// CN=System add each trust's flatName and trustPartner. The trust step has its own try, so
        /// a failure there keeps the current domain's entry.
        /// </summary>
        private void DiscoverDomains(bool useLDAPS)
        {
            try
            {
                LogManager.PrxLog.WriteInfo("DiscoverDomains... useLDAPS={0}", useLDAPS.ToString());
                // Clearing first lets a repeated call add entries again without duplicate-key
                // failures from earlier runs.
                domainHash_.Clear();

                LogManager.PrxLog.WriteInfo("Reading Current Domain");

                // The RootDSE of the current domain supplies the naming contexts used to find both
                // the Partitions and System containers.
                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Encoder.LdapDistinguishedNameEncode(CurrentDomainName, true, false) + "/RootDSE"))
                {
                    LogManager.PrxLog.WriteInfo(String.Format("Connecting to: {0}", "LDAP://" + CurrentDomainName + "/RootDSE"));
                    rootDSE.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;
                    
                    // defaultNamingContext is the domain's DN, e.g. DC=corp,DC=example,DC=com, and
                    // is used below to reach CN=System.
                    var root = (string)rootDSE.Properties["defaultNamingContext"]?.Value;
                    LogManager.PrxLog.WriteInfo("root={0}", root);

                    // configurationNamingContext locates CN=Partitions, whose direct children are
                    // the crossRef objects.
                    var configContext = (string)rootDSE.Properties["configurationNamingContext"]?.Value;
                    LogManager.PrxLog.WriteInfo("configContext={0}", configContext);

                    using (DirectoryEntry rootObj = new DirectoryEntry(String.Format("LDAP://{0}", "CN=Partitions," + configContext)))
                    {
                        rootObj.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                        LogManager.PrxLog.WriteInfo("rootObj path={0}", rootObj.Path);

                        DirectorySearcher searcher = new DirectorySearcher(rootObj);
                        searcher.SearchScope = SearchScope.OneLevel;
                        searcher.PropertiesToLoad.Add("netbiosname");
                        // Selects the crossRef whose dnsRoot equals the current domain's name and
                        // that has a NetBIOS name.
                        searcher.Filter = String.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", Encoder.LdapFilterEncode(CurrentDomainName));

                        SearchResult result = searcher.FindOne();
                        if (result != null)
                        {
                            string value = result.Properties["netbiosname"][0].ToString();
                            LogManager.PrxLog.WriteInfo("netbiosname={0}, CurrentDomainName={1}", value, CurrentDomainName);

                            // Only a non-empty NetBIOS name is added, as the key for the current
                            // domain's DNS name.
                            if (!string.IsNullOrEmpty(value))
                            {
                                domainHash_.Add(value, CurrentDomainName);
                            }
                        }
                    }

                    try
                    {
                        LogManager.PrxLog.WriteInfo("Search Trusted Domain(s)");
                        // Trusted domain objects live one level under CN=System of the domain's
                        // default naming context.
                        using (DirectoryEntry searchParent = new DirectoryEntry(String.Format("LDAP://{0}", "CN=System," + root)))
                        {
                            searchParent.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer : AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer;

                            LogManager.PrxLog.WriteInfo("searchParent path={0}", searchParent.Path);
                            using (DirectorySearcher searcher = new DirectorySearcher(searchParent))
                            {
                                StringCollection attrToLoad = new StringCollection();
                                searcher.PropertiesToLoad.AddRange(new string[] { "flatName", "trustPartner" });
                                string condition = "(objectClass=trustedDomain)";

                                searcher.Filter = condition;
                                searcher.SearchScope = SearchScope.OneLevel;
                                System.DirectoryServices.SearchResultCollection results = searcher.FindAll();

                                if (results != null)
                                {
                                    LogManager.PrxLog.WriteInfo("Result collection has " + results.Count.ToString() + " members.");
                                    foreach (SearchResult result in results)
                                    {
                                        try
                                        {
                                            // A missing flatName or trustPartner defaults to
                                            // empty. A repeated key, such as a trust whose NetBIOS
                                            // name is already present, makes Add throw, and the
                                            // catch below logs it and moves on to the next trust.
                                            object netbiosname = result.Properties["flatName"]?[0] ?? string.Empty;
                                            object dnsname = result.Properties["trustPartner"]?[0] ?? string.Empty;

                                            LogManager.PrxLog.WriteInfo("trusted domain netbiosname={0}, dnsname={1}", netbiosname.ToString(), dnsname.ToString());

                                            domainHash_.Add(netbiosname.ToString(), dnsname.ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            LogManager.PrxLog.WriteWarning("Error reading domain information");
                                            LogManager.PrxLog.WriteException(ex);

                                            // Just continue...                                   
                                        }
                                    }
                                }
                            }
                        } // dispose root
                    }
                    catch (Exception ex)
                    {
                        // This is important as customers may not have the privilege to search the forest.
                        LogManager.PrxLog.WriteWarning("LDAPSearcher::DiscoverDomains::TrustedDomain - Error looking up trusted domains");
                        LogManager.PrxLog.WriteException(ex);

                        // Just continue...
                    }

                    // discover the NetBIOS name for the current domain
                    foreach (string domainName in domainHash_.Values)
                    {
                        // Looks up the key belonging to the current domain's value; e.g. {CORP:
                        // corp.example.com} with CurrentDomainName corp.example.com sets
                        // CurrentNetBIOSName to CORP.
                        if (CurrentDomainName.Equals(domainName))
                        {
                            CurrentNetBIOSName = domainHash_.Where(g => g.Value.Equals(domainName)).First().Key;
                            LogManager.PrxLog.WriteInfo("CurrentNetBIOSName={0}", CurrentNetBIOSName);
                        }
                    }
                } // dispose rootDSE
                LogManager.PrxLog.WriteInfo("DiscoverDomains.....");
            }
            catch (Exception ex)
            {
                // This is important as customers may not have the privilege to search the forest.
                LogManager.PrxLog.WriteWarning("LDAPSearcher::DiscoverDomains - Error looking up trusted domains");
                LogManager.PrxLog.WriteException(ex);
            }          
        }

        /// <summary>
        /// Builds a lookup from five special characters to their backslash-hex escaped forms.
        /// </summary>
        private static Dictionary<string, string> CreateTranslator()
        {
            Dictionary<string, string> replacesDictionary = new Dictionary<string, string>();
            replacesDictionary.Add("=", "\\3d");
            replacesDictionary.Add("\\", "\\5c");
            replacesDictionary.Add("/", "\\2f");
            replacesDictionary.Add("(", "\\28");
            replacesDictionary.Add(")", "\\29");

            return replacesDictionary;
        }
    }
}
