/*
 * Loads strings from the assembly's embedded "Proxy.Common.ProxyWeb" resources for a caller-chosen
 * culture, using "en-US" when no locale is given.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Proxy.Common.Resources
{
    public class Localize
    {
        private ResourceManager m_ResMan;

        public Localize()
        {
            m_ResMan =
                (new ResourceManager(
                     "Proxy.Common.ProxyWeb",
                     Assembly.GetExecutingAssembly()));

        }

        public string LocalizeString(string name, string locale)
        {
            if (string.IsNullOrEmpty(locale))
            {
                locale = "en-US";
            }
            // Passing true applies the user's overridden culture settings; a name with no resource
            // entry returns null.
            return (m_ResMan.GetString(name, new CultureInfo(locale,true)));
        }
    }
}
