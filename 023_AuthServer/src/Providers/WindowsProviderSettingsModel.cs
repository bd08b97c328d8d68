using AuthServer.CoreServices;
using AuthServer.Providers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Authentication;
using System.Security.Claims;
using System.Text.Json;
using static AuthServer.Providers.BaseProviderSettingsModel;


namespace AuthServer.Providers
{
    /// <summary>
    /// Windows native identity provider configuration
    /// </summary>
    public class WindowsProviderSettingsModel : BaseProviderSettingsModel
    {
        /// <summary>
        /// Create default settings model
        /// </summary>
        [SetsRequiredMembers]
        public WindowsProviderSettingsModel()
        {
            InstanceName = "windows";
            UIName = "Windows native authentication";
            UIDescription = "Windows authentication against server machine accounts and domain-joined accessible domains.";
            Type = ProviderType.IdentityProviderInternal;
            ProviderId = "windows";
            Enabled = true;
            RequireLDAPS = false;
            // These defaults stay in effect when no stored payload exists or it cannot be parsed.
            PreferUPNname = true;
        }

        /// <summary>
        /// Computes settings payload to save in the database
        /// </summary>
        /// <returns></returns>
        protected override string ComputeParametersFromSettings()
        {
            // Passing the concrete type writes RequireLDAPS and PreferUPNname along with the base
            // members, and read-only properties are left out.
            string param2store = System.Text.Json.JsonSerializer.Serialize(this, typeof(WindowsProviderSettingsModel), jsonopts);
            return param2store;
        }


        // options to write the payload settings data
        private static readonly JsonSerializerOptions jsonopts = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            IgnoreReadOnlyProperties = true,
            WriteIndented = false,
        };

        /// <summary>
        /// Populate settings model from database 
        /// </summary>
        /// <param name="value"></param>
        protected override void UpdateSettingsFromParameters(string? value)
        {
            // A null payload keeps the constructor defaults.
            if (value == null) return;

            try
            {
                // Only the four fields below are copied back, so the instance name, UI text, type
                // and provider id always come from the constructor.
                WindowsProviderSettingsModel? theSettings = JsonSerializer.Deserialize<WindowsProviderSettingsModel>(value);
                if (theSettings != null)
                {
                    this.Enabled = theSettings.Enabled;
                    this.RequireLDAPS = theSettings.RequireLDAPS;
                    this.PreferUPNname = theSettings.PreferUPNname;
                    this.AuthoritiesList = theSettings.AuthoritiesList;
                }
            }
            catch (System.Exception e)
            {
                LogManager.PrxLog.WriteError("WindowsProviderSettingsModel.UpdateSettingsFromParameters exception");
                // Any parse failure is logged with the raw payload and leaves the current values
                // unchanged.
                LogManager.PrxLog.WriteError("trying to process JSON = {0}", value);
                LogManager.PrxLog.WriteException(e);
            }

            return;
        }


        /// <summary>
        /// If true, LDAPS (LDAP over SSL) is required instead of unencrypted LDAP when accessing Active Directory
        /// </summary>
        public bool RequireLDAPS { get; set; }

        /// <summary>
        /// If true will name format to prefer when searching for Windows global groups and principals as UPN (user@domain) vs .SAM (DOMAIN\user)
        /// </summary>
        public bool PreferUPNname { get; set; } = true;
    }
}
