// Stand-in part of the transport: the station name that the transport announces, a template with
// %MACRO% names that are replaced by their values.
using System.Collections.Generic;
using System.Text;

namespace Proxy.Mono.Transport.PrxNetClient
{
    /// <summary>
    /// Example: template "%NAME% (%USER%)" with NAME=pc1 and USER=ann gives "pc1 (ann)". Macro names
    /// are matched without case; an unknown macro, or a lone '%', stays as written.
    /// </summary>
    public class NetworkName
    {
        private readonly Dictionary<string, string> macros = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        private string template = "";

        public void SetTemplate(string value)
        {
            lock (macros)
                template = value ?? "";
        }

        public void SetMacroSubstitution(string name, string value)
        {
            lock (macros)
                macros[name] = value ?? "";
        }

        public override string ToString()
        {
            lock (macros)
            {
                var sb = new StringBuilder();
                int i = 0;
                while (i < template.Length)
                {
                    int end = template[i] == '%' ? template.IndexOf('%', i + 1) : -1;
                    string value;
                    if (end > i && macros.TryGetValue(template.Substring(i + 1, end - i - 1), out value))
                    {
                        sb.Append(value);
                        i = end + 1;
                    }
                    else
                    {
                        sb.Append(template[i++]);
                    }
                }
                return sb.ToString();
            }
        }
    }
}
