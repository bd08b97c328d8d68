/*
 * Searches the local machine's own user and group accounts through the WinNT directory provider,
 * matching names by case-insensitive prefix. The machine name is read once when the object is
 * created and used for every later search. Both searches return the matching DirectoryEntry
 * objects themselves, which the caller then reads and holds.
 */
using System.Collections.Generic;
using System;
using System.DirectoryServices;


namespace AuthServer.Models
{
    public class LocalSearcher
    {
        public string MachineName { get; private set; }

        public LocalSearcher() 
        {
            MachineName = System.Environment.MachineName;
        }

        public List<DirectoryEntry> SearchUser(String text, int limit)
        {
            List<DirectoryEntry> users = new List<DirectoryEntry>();

            // A limit of 0 means SearchConstants.MAX_LIMIT; otherwise it must be between 1 and
            // 1000, or an exception is thrown before the directory is touched.
            if (limit == 0) limit = SearchConstants.MAX_LIMIT;
            else if (limit > 1000 || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            try
            {
                String machineUri = "WinNT://" + MachineName + ",Computer";
                {
                    // The search text is reduced to a bare lowercase prefix: trailing asterisks
                    // are removed and everything up to the first backslash is dropped, so
                    // "HOST\Adm*" becomes "adm". An empty prefix matches every account.
                    if (text.EndsWith("*"))
                    {
                        text = text.TrimEnd('*');
                    }

                    if (text.IndexOf("\\") != -1)
                    {
                        text = text.Substring(text.IndexOf("\\") + 1);
                    }

                    text = text.ToLower();
                    int returned = 0;
                    using (DirectoryEntry machine = new DirectoryEntry(machineUri))
                    {
                        machine.Children.SchemaFilter.Add("User");
                        // Each user is checked first against its account name and then against its
                        // FullName; a name match continues to the next entry, so no user is added
                        // twice.
                        foreach (DirectoryEntry de in machine.Children)
                        {
                            if (!string.IsNullOrEmpty(de.Name)
                                && de.Name.ToLower().StartsWith(text))
                            {
                                users.Add(de);
                                // The counter ends the loop as soon as limit entries have been
                                // collected.
                                if (++returned >= limit) 
                                { break; }
                                else { continue; }
                            }

                            // If the name doesn't match, then match the full name.
                            var DescriptionObject = de.Properties["FullName"];
                            var DescriptionValue = DescriptionObject?.Value?.ToString();
                            if (!string.IsNullOrEmpty(DescriptionValue)
                            && DescriptionValue.ToLower().StartsWith(text))
                            {
                                users.Add(de);
                                if (++returned >= limit) 
                                { break; }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace, so directory errors
                // reach the caller unchanged.
                throw;
            }
            return users;
        }

        /// <summary>
        /// Works like SearchUser but enumerates Group entries and matches only the account name,
        /// not FullName.
        /// </summary>
        public List<DirectoryEntry> SearchGroup(String text, int limit)
        {
            List<DirectoryEntry> groups = new List<DirectoryEntry>();

            if (limit == 0) limit = SearchConstants.MAX_LIMIT;
            else if (limit > 1000 || limit < 1)
            {
                throw new Exception("Limit " + limit.ToString() + " out of bounds.");
            }

            try
            {
                String machineUri = "WinNT://" + MachineName + ",Computer";
                {
                    if (text.EndsWith("*"))
                    {
                        text = text.TrimEnd('*');
                    }
                    using (DirectoryEntry machine = new DirectoryEntry(machineUri))
                    {
                        machine.Children.SchemaFilter.Add("Group");
                        // The machine or domain prefix is stripped as in SearchUser, so
                        // "HOST\Users" searches for entries starting with "users".
                        if (text.IndexOf("\\") != -1)
                        {
                            text = text.Substring(text.IndexOf("\\") + 1);
                        }
                        int returned = 0;
                        foreach (DirectoryEntry de in machine.Children)
                        {
                            if (de.Name.ToLower().StartsWith(text.ToLower()))
                            {
                                groups.Add(de);
                                if (++returned >= limit) { break; }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
            return groups;
        }
    }
}
