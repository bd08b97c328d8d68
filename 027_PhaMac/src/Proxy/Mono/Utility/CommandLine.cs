using System;
using System.Collections.Specialized;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace Proxy.Mono.Utility
{
    public class CommandLine
    {
        private StringDictionary Parameters;

        /// <summary>
        /// Parses -name, --name, -name=value or -name:value style switches; only the first value
        /// for a given name is kept, later duplicates are ignored.
        /// </summary>
        public CommandLine(string[] Args)
        {
            Parameters = new StringDictionary();
            // Split with a count of 3 on the leading dashes gives 1 part for a plain value, 2 for
            // a bare switch, and 3 for a switch with a value in the same token.
            Regex Spliter = new Regex(@"^-{1,2}|(?<=^-{1,2}[^=:]+)[=:]",RegexOptions.IgnoreCase|RegexOptions.Compiled);
            
            // Strips one optional leading and trailing quote, so "abc" and 'abc' both become abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",RegexOptions.IgnoreCase|RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;

            // Valid parameters forms:
            // {-,--}param( ((",')value(",')))
            // Examples: 
            // -param1 value1 --param2 -param3 "Test-:-work" 
            foreach(string Txt in Args)
            {
                // Look for new parameters (- or --)
                Parts = Spliter.Split(Txt,3);

                switch(Parts.Length)
                {

                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A value is kept only when a switch is pending; a stray value with none
                        // pending is dropped.
                        if(Parameter != null)
                        {
                            if(!Parameters.ContainsKey(Parameter)) 
                            {
                                Parts[0] = 
                                    Remover.Replace(Parts[0], "$1");

                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter=null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if(Parameter!=null)
                        {
                            // A switch followed directly by another switch is recorded as "true".
                            if(!Parameters.ContainsKey(Parameter)) 
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        break;

                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if(Parameter != null)
                        {
                            if(!Parameters.ContainsKey(Parameter)) 
                                Parameters.Add(Parameter, "true");
                        }

                        // The pending switch is cleared below, so a following plain token is not
                        // taken as its value.
                        Parameter = Parts[1];

                        // Remove possible enclosing characters (",')
                        if(!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }

                        Parameter=null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if(Parameter != null)
            {
                // A trailing switch with no value is recorded as "true".
                if(!Parameters.ContainsKey(Parameter)) 
                    Parameters.Add(Parameter, "true");
            }
        }

        public string this [string Param]
        {
            get
            {
                // StringDictionary returns null for an absent key and ignores key case.
                return Parameters[Param];
            }
        }
    }
}
