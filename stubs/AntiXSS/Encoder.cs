// Stand-in for the AntiXSS library's Microsoft.Security.Application.Encoder: HTML encoding that
// keeps letters, digits, spaces and ". , - _" and writes every other character as an entity.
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
    }
}
