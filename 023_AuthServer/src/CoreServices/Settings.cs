/*
 * Holds a lazily built, process-wide table that maps setting keys to UIDefinition entries, which
 * tell a global settings form how to label, type, read and write each value on a SettingsModel. It
 * also has a display-name lookup for ProxyUserCategory. PIMSettingProperties builds the table once
 * and caches it, while GetGlobalSettingsUI builds a new, independent dictionary on every call. The
 * getter and setter delegates take object and cast it to SettingsModel, so passing any other type
 * throws InvalidCastException.
 */
using System.Collections.Generic;
using Proxy;

namespace AuthServer.CoreServices
{
    public static class Settings
    {
        /// <summary>
        /// These settings read from the database are for mainly for future use or advanced options.
        /// </summary>
        static Dictionary<string, UIDefinition> _pimProperties = null;

        /// <summary>
        /// Lock object.
        /// </summary>
        private static object syncObjPIM = new object();

        /// <summary>
        ///  Define default PIM settings as table of UI strings and setting types.
        ///  Provides GDI support for globals settings form.
        /// </summary>
        internal static Dictionary<string, UIDefinition> PIMSettingProperties
        {
            // Double-checked initialization. The outer null test skips locking once the table
            // exists, and the inner test stops a second thread that also saw null from building it
            // again after the first one has released the lock.
            get
            {
                if (_pimProperties == null)
                {
                    lock (syncObjPIM)
                    {
                        if (_pimProperties == null)
                        {
                            _pimProperties = GetGlobalSettingsUI();
                        }
                    }
                }
                return _pimProperties;
            }
        }

        /// <summary>
        /// Enumerator of pim settings and default values
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, UIDefinition> GetGlobalSettingsUI()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each new entry needs
            // a key not already used here.
            Dictionary<string, UIDefinition> lcProperties = new Dictionary<string, UIDefinition>();

            // URI entries read and write the SettingsModel string property directly, with no
            // conversion in either delegate.
            lcProperties.Add("IdentityManagerRoot",     new UIDefinition()
            {
                UIName = "Authentication Manager URL",
                UIDescription = "Example: https://servername/auth/",
                UISettingType = UIDataType.isURI,
                UIGetProp = delegate (object m) { return ((SettingsModel)m).IdentityManagerRoot; },
                UIPutProp = delegate (object m, string s) { ((SettingsModel)m).IdentityManagerRoot = (string)s; }
            });

            lcProperties.Add("WebConsoleRootInternal", new UIDefinition()
            {
                UIName = "Web Console URL (internal network)",
                UIDescription = "Example: https://servername/",
                UISettingType = UIDataType.isURI,
                UIGetProp = delegate (object m) { return ((SettingsModel)m).WebConsoleRootInternal; },
                UIPutProp = delegate (object m, string s) { ((SettingsModel)m).WebConsoleRootInternal = (string)s; }
            });

            lcProperties.Add("WebConsoleRootExternal", new UIDefinition()
            {
                UIName = "Web Console URL (external network)",
                UIDescription = "Example: https://servername/",
                UISettingType = UIDataType.isURI,
                UIGetProp = delegate (object m) { return ((SettingsModel)m).WebConsoleRootExternal; },
                UIPutProp = delegate (object m, string s) { ((SettingsModel)m).WebConsoleRootExternal = (string)s; }
            });

            // The key AllowMasterSSO differs from the property it maps to,
            // AllowMasterSingleSignOn. The getter stores bool.ToString(), giving "True" or
            // "False". The setter's Convert.ToBoolean accepts "true" or "false" in any case,
            // returns false for null, and throws FormatException for any other text such as "yes".
            lcProperties.Add("AllowMasterSSO", new UIDefinition()
            {
                UIName = "Allow installed Master to use SSO or explicit credentials for Windows native authentication directly; otherwise, prompt for credentials via Web page login.",
                UIDescription = "Set to TRUE to allow installed Master to SSO with Windows login credentials or to provide explicit Windows credentials; otherwise, requires Web page login. When this setting is enabled, Master may not be able to select other authentication methods. This setting is ignored if Windows native authentication is not enabled.",
                UISettingType = UIDataType.isBoolean,
                UIGetProp = delegate (object m) { return ((SettingsModel)m).AllowMasterSingleSignOn.ToString(); },
                UIPutProp = delegate (object m, string s) { ((SettingsModel)m).AllowMasterSingleSignOn = System.Convert.ToBoolean(s); }
            });

            // Same boolean round trip as AllowMasterSSO, here with the key matching the property
            // name.
            lcProperties.Add("RequireExternalLoginForWC", new UIDefinition()
            {
                UIName = "Require external IdP (e.g. EntraID) authentication for interactive browser-based logins",
                UIDescription = "Set to TRUE to cause LOGIN button to disallow local Windows account login (and immediately redirect if only one external IdP is configured); otherwise, user has choice of Windows account or configured IdPs login if both are enabled.",
                UISettingType = UIDataType.isBoolean,
                UIGetProp = delegate (object m) { return ((SettingsModel)m).RequireExternalLoginForWC.ToString(); },
                UIPutProp = delegate (object m, string s) { ((SettingsModel)m).RequireExternalLoginForWC = System.Convert.ToBoolean(s); }
            });

            // Boolean entry whose default behavior is to allow login. Writing "False" through the
            // setter turns off the LOGIN button for external addresses.
            lcProperties.Add("ExternalLoginAllowed", new UIDefinition()
            {
                UIName = "Allow access to LOGIN button from External Addresses",
                UIDescription = "Set to FALSE to prevent users from logging into Web Console or Authentication Manager from external addresses",
                UISettingType = UIDataType.isBoolean,
                UIGetProp = delegate (object m) { return ((SettingsModel)m).ExternalLoginAllowed.ToString(); },
                UIPutProp = delegate (object m, string s) { ((SettingsModel)m).ExternalLoginAllowed = System.Convert.ToBoolean(s); }
            });

            // OBSOLETE - retain for backwards compatibility display until removed
            lcProperties.Add("AllowADLogin", new UIDefinition()
            {
                UIName = "Note: 'Allow local Active Directory login' setting in earlier versions is now accomplished by enabling or disabling the Windows native authentication provider",
                UIDescription = string.Empty,
                UISettingType = UIDataType.None,
                UIGetProp = delegate (object m) { return string.Empty; },
                UIPutProp = null
            });

            // Note-only entry. UIDataType.None with a getter that returns an empty string and a
            // null UIPutProp means any code that writes settings must check UIPutProp for null
            // before calling it.
            lcProperties.Add("WhatIsWebLogin", new UIDefinition()
            {
                UIName = "Note: Web page login allows user login using any enabled identity provider, including Windows authentication",
                UIDescription = string.Empty,
                UISettingType = UIDataType.None,
                UIGetProp = delegate (object m) { return string.Empty; },
                UIPutProp = null
            });

            return lcProperties;
        }

        /// <summary>
        /// Maps each listed category to its label; any other value, including an integer cast to
        /// the enum, yields "Unknown".
        /// </summary>
        internal static string GetUserCategoryDisplay(ProxyUserCategory userCategory)
        {
            switch (userCategory)
            {
                case ProxyUserCategory.SysAdministrator:
                    return "Administrative";
                case ProxyUserCategory.SysUser:
                    return "Standard User";
                case ProxyUserCategory.SysMeUser:
                    return "Personal";
                case ProxyUserCategory.SysInternal:
                    return "System";
                case ProxyUserCategory.SysLimitedAdministrator:
                    return "Limited Administrator";
                case ProxyUserCategory.GlobalUser:
                    return "Global User";
                case ProxyUserCategory.SubscriptionAdministrator:
                    return "Subscription Administrator";
                case ProxyUserCategory.ServerAdministrator:
                    return "Server Administrator";
                case ProxyUserCategory.SubscriptionLimitedAdministrator:
                    return "Limited Subscription Administrator";
                default:
                    return "Unknown";
            }
        }

    }
}
