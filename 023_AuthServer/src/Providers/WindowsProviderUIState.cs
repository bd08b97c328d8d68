/*
 * Describes the Windows provider's editable settings for a generic settings dialog.
 * GetProviderSettingsUI returns a dictionary keyed by the name of each settings property. Each
 * entry carries a label, a description, a boolean type tag, and a getter and setter delegate. The
 * delegates receive the settings model as an object, cast it to WindowsProviderSettingsModel, and
 * convert the bool to and from a string. This lets the dialog read and write values without
 * knowing the concrete type.
 */
using AuthServer.CoreServices;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace AuthServer.Providers
{
    /// <summary>
    /// UI Model for WindowsProviderSettingsModel
    /// </summary>
    public class WindowsProviderUIState : BaseProviderUIState
    {
        /// <summary>
        /// Configure provider UI
        /// </summary>
        /// <param name="m"></param>
        [SetsRequiredMembers]

        public WindowsProviderUIState(WindowsProviderSettingsModel m) : base(m) { }

        /// <summary>
        /// Provide dialog description
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, UIDefinition> GetProviderSettingsUI()
        {
            var definitions = new Dictionary<string, UIDefinition>();

            // Dictionary.Add throws on a duplicate key, so each property name may be registered
            // only once.
            definitions.Add(
                "PreferUPNname",
                new UIDefinition
                {
                    UIName = "Prefer UPN name format",
                    UIDescription = "Set to TRUE to prefer User Principal Name (user@domain) over SAM (DOMAIN\\user) account format",
                    UISettingType = UIDataType.isBoolean,
                    UIGetProp = new UIDefinition.DelegateGetPropAccess(delegate (object m)
                    {
                        var preferUPNname = ((WindowsProviderSettingsModel)m).PreferUPNname;
                        // bool.ToString yields "True" or "False". Convert.ToBoolean in the setter
                        // parses these case-insensitively, so a value read out here round-trips
                        // through the setter.
                        return preferUPNname.ToString();
                    }),
                    UIPutProp = new UIDefinition.DelegatePutPropAccess(delegate (object m, string s)
                    {
                        ((WindowsProviderSettingsModel)m).PreferUPNname = Convert.ToBoolean(s);
                    })
                }
            );

            definitions.Add(
                "RequireLDAPS",
                new UIDefinition
                {
                    UIName = "Use LDAPS for directory searches",
                    UIDescription = "Set to TRUE to require use of LDAPS (LDAP over SSL) instead of unencrypted LDAP when accessing Active Directory",
                    UISettingType = UIDataType.isBoolean,
                    UIGetProp = new UIDefinition.DelegateGetPropAccess(delegate (object m)
                    {
                        // Same string round-trip as PreferUPNname, applied to the RequireLDAPS
                        // property.
                        var UseLDAPS = ((WindowsProviderSettingsModel)m).RequireLDAPS;
                        return UseLDAPS.ToString();
                    }),
                    UIPutProp = new UIDefinition.DelegatePutPropAccess(delegate (object m, string s)
                    {
                        ((WindowsProviderSettingsModel)m).RequireLDAPS = Convert.ToBoolean(s);
                    })
                }
            );

            return definitions;
        }
    }
}
