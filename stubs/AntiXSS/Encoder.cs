// Stand-in for the AntiXSS library's Microsoft.Security.Application.Encoder: HTML encoding that
// keeps letters, digits, spaces and ". , - _" and writes every other character as an entity, and
// LDAP encoding of search filter values (RFC 4515) and distinguished name values (RFC 4514).
using System.Text;

namespace Microsoft.Security.Application
{
    public static class Encoder
    {
        /// <summary>
        /// With useNamedEntities the markup characters are written as &amp;lt; &amp;gt; &amp;amp;
        /// &amp;quot;, otherwise as numeric references like every other encoded character.
        /// </summary>
        public static string HtmlEncode(string input, bool useNamedEntities)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            StringBuilder sb = new StringBuilder(input.Length * 2);
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                string name = c == '<' ? "lt" : c == '>' ? "gt" : c == '&' ? "amp" : c == '"' ? "quot" : null;
                if (name != null && useNamedEntities)
                {
                    sb.Append('&').Append(name).Append(';');
                }
                else if (char.IsLetterOrDigit(c) || c == ' ' || ".,-_".IndexOf(c) >= 0)
                {
                    sb.Append(c);
                }
                else if (char.IsHighSurrogate(c) && i + 1 < input.Length && char.IsLowSurrogate(input[i + 1]))
                {
                    sb.Append("&#").Append(char.ConvertToUtf32(c, input[++i])).Append(';');
                }
                else
                {
                    sb.Append("&#").Append((int)c).Append(';');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A value for an LDAP search filter: \ * ( ) NUL, other control characters and every
        /// non-ASCII character become \xx escapes of their UTF-8 bytes.
        /// </summary>
        public static string LdapFilterEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            StringBuilder sb = new StringBuilder(input.Length * 2);
            foreach (byte b in Encoding.UTF8.GetBytes(input))
            {
                if (b < 0x20 || b > 0x7e || b == '\\' || b == '*' || b == '(' || b == ')')
                {
                    sb.Append('\\').Append(b.ToString("x2"));
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }

        public static string LdapDistinguishedNameEncode(string input)
        {
            return LdapDistinguishedNameEncode(input, true, true);
        }

        /// <summary>
        /// A value for a distinguished name: , + " \ &lt; &gt; ; = get a backslash, control and
        /// non-ASCII characters become \xx escapes of their UTF-8 bytes; a leading '#' or space and a
        /// trailing space are escaped when the two flags ask for it.
        /// </summary>
        public static string LdapDistinguishedNameEncode(string input, bool useInitialCharacterRules, bool useFinalCharacterRule)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            StringBuilder sb = new StringBuilder(input.Length * 2);
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = bytes[i];
                if (",+\"\\<>;=".IndexOf((char)b) >= 0
                    || (useInitialCharacterRules && i == 0 && (b == '#' || b == ' '))
                    || (useFinalCharacterRule && i == bytes.Length - 1 && b == ' '))
                {
                    sb.Append('\\').Append((char)b);
                }
                else if (b < 0x20 || b > 0x7e)
                {
                    sb.Append('\\').Append(b.ToString("x2"));
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }
    }
}
