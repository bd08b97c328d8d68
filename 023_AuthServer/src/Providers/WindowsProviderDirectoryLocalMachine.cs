using Proxy.Identity.PIMInterfaceAbstract;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;

namespace AuthServer.Providers
{
    public class WindowsProviderDirectoryLocalMachine
    {
        private WindowsProviderSettingsModel settings_;
        /// <summary>
        /// Read once from Environment; used in the WinNT path and as the MACHINE\ prefix the caller
        /// puts on account names.
        /// </summary>
        public string MachineName { get; private set; }
        public WindowsProviderDirectoryLocalMachine(WindowsProviderSettingsModel settings)
        {
            settings_ = settings;
            MachineName = Environment.MachineName;
        }

        public List<DirectoryEntry> SearchUser(string text, int limit)
        {
            List<DirectoryEntry> result = new List<DirectoryEntry>();

            // Zero means MAX_LIMIT; any other value outside 1..1000 throws before enumeration
            // starts.
            if (limit == 0)
            {
                limit = SearchConstants.MAX_LIMIT;
            }
            else if (limit > 1000 || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            try
            {
                string localMachinePath = "WinNT://" + MachineName + ",Computer";

                // Trailing asterisks are dropped and everything up to the first backslash is
                // removed, so "WS01\adm*" becomes "adm"; empty text then matches every user.
                if (text.EndsWith("*"))
                {
                    text = text.TrimEnd(new char[] { '*' });
                }

                if (text.IndexOf("\\") != -1)
                {
                    text = text.Substring(text.IndexOf("\\") + 1);
                }

                // WinNT Service does not support wildcard characters.
                // Use the following information to derive all objects and ...
                // .. filter in code...
                String search = text.ToLower();

                // find matching authorisation
                int count = 0;
                // All local users are enumerated and filtered in code, so the cost grows with the
                // number of accounts, not with the limit.
                using (DirectoryEntry localDir = new DirectoryEntry(localMachinePath))
                {
                    // Restricts enumeration to User objects, skipping groups and services.
                    localDir.Children.SchemaFilter.Add("User");

                    foreach (DirectoryEntry child in localDir.Children)
                    {
                        if(!string.IsNullOrEmpty(child.Name))
                        {
                            // A name match is added and continue skips the FullName test, so no
                            // user is added twice.
                            if (child.Name.ToLower().StartsWith(search) == true)
                            {
                                result.Add(child);

                                count++;
                                if (count >= limit)
                                {
                                    break;
                                }
                                continue; // no need to check more conditions
                            }
                        }

                        // If name searching fails, check the 'fullname'...
                        string fullNameObject = child.Properties["FullName"].Value?.ToString();
                        // Users whose name did not match are tested on FullName; e.g. search "ad"
                        // matches a user named u1 whose FullName is "Admin One".
                        if(string.IsNullOrEmpty(fullNameObject)){
                            continue; // go to the next account
                        }

                        if(fullNameObject.ToLower().StartsWith(search) == true){
                            result.Add(child);

                            count++;
                            if (count >= limit){
                                break;
                            }
                            continue;
                        }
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
        /// Uses the same limit rule and text trimming as SearchUser but matches groups on Name
        /// only, lower-casing the text for each child.
        /// </summary>
        public List<DirectoryEntry> SearchGroup(string text, int limit)
        {
            List<DirectoryEntry> result = new List<DirectoryEntry>();

            if (limit == 0)
            {
                limit = SearchConstants.MAX_LIMIT;
            }
            else if (limit > 1000 || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            try
            {
                string localMachinePath = "WinNT://" + MachineName + ",Computer";

                if (text.EndsWith("*"))
                {
                    text = text.TrimEnd(new char[] { '*' });
                }

                // find matching authorisation
                using (DirectoryEntry localDir = new DirectoryEntry(localMachinePath))
                {
                    localDir.Children.SchemaFilter.Add("Group");

                    if (text.IndexOf("\\") != -1)
                    {
                        text = text.Substring(text.IndexOf("\\") + 1);
                    }

                    int count = 0;
                    foreach (DirectoryEntry child in localDir.Children)
                    {
                        // Each group's name is compared case-insensitively as a prefix, and
                        // enumeration stops once count reaches the limit.
                        if (child.Name.ToLower().StartsWith(text.ToLower()) == true)
                        {
                            result.Add(child);

                            count++;
                            if (count >= limit)
                            {
                                break;
                            }
                        }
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
