using AuthServer.Providers;
using Proxy;

namespace AuthServer.CoreServices
{
    /// <summary>
    /// The Authentication Manager's settings: the global values (the PrxPIMSetting rows named as in
    /// Settings.PIMSettingProperties) and the sign-in providers (the PrxPIMProvider rows).
    /// </summary>
    public class SettingsModel
    {
        public string IdentityManagerRoot { get; set; } = string.Empty;
        public string WebConsoleRootInternal { get; set; } = string.Empty;
        public string WebConsoleRootExternal { get; set; } = string.Empty;
        public bool AllowMasterSingleSignOn { get; set; }
        public bool RequireExternalLoginForWC { get; set; }
        public bool ExternalLoginAllowed { get; set; } = true;
        public ProviderCollection Providers { get; set; } = new ProviderCollection();

        /// <summary>
        /// The settings without a database: the defaults and the Windows provider.
        /// </summary>
        public static SettingsModel CreateDefault()
        {
            SettingsModel model = new SettingsModel();
            model.Providers.Add(ProviderCollection.CreateNewProvider("windows", "windows", true, null)!);
            return model;
        }

        /// <summary>
        /// Reads the settings; a database with no provider rows gets the Windows provider. Returns
        /// null when the database can't be read.
        /// </summary>
        public static SettingsModel? InitializeSettingsFromDatabase()
        {
            try
            {
                SettingsModel model = new SettingsModel();
                ProxyNameValuePairCollection settings = GlobalState.theDatabase.GetAllPIMSettings();
                foreach (var definition in Settings.PIMSettingProperties.Where(d => d.Value.UIPutProp != null))
                {
                    ProxyNameValuePair? setting = settings.FirstOrDefault(p => p.Name == definition.Key);
                    if (setting != null)
                    {
                        definition.Value.UIPutProp!(model, setting.Value);
                    }
                }
                foreach (ProviderModel row in GlobalState.theDatabase.GetProvidersFromDatabase())
                {
                    BaseProvider? provider = ProviderCollection.CreateNewProvider(row.ProviderId, row.InstanceName, row.Enabled != 0, row.Parameters);
                    if (provider != null)
                    {
                        model.Providers.Add(provider);
                    }
                }
                if (model.Providers.Count == 0)
                {
                    model.Providers.Add(ProviderCollection.CreateNewProvider("windows", "windows", true, null)!);
                }
                return model;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("SettingsModel.InitializeSettingsFromDatabase failed:");
                LogManager.PrxLog.WriteException(ex);
                return null;
            }
        }

        public void WriteSettingsToDatabase()
        {
            ProxyNameValuePairCollection settings = new ProxyNameValuePairCollection();
            foreach (var definition in Settings.PIMSettingProperties.Where(d => d.Value.UIPutProp != null))
            {
                settings.Add(new ProxyNameValuePair(definition.Key, definition.Value.UIGetProp(this)));
            }
            GlobalState.theDatabase.UpdatePIMSettings(settings);
            GlobalState.theDatabase.WriteProvidersToDatabase(Providers.Select(p => p.GetProviderSettings())
                .Select(s => new ProviderModel(s.InstanceName, s.ProviderId, s.Authorities, s.Type, s.Enabled ? 1 : 0, s.Parameters)).ToList());
        }
    }

    /// <summary>
    /// The configured providers, and the factory that makes a provider from its id.
    /// </summary>
    public class ProviderCollection : List<BaseProvider>
    {
        public static readonly ProviderDescription[] AvailableProviders =
        [
            new ProviderDescription("windows", "Windows native authentication", "Windows authentication against server machine accounts and domain-joined accessible domains."),
            new ProviderDescription(new EntraIDProvider_SingleTenant().ProviderId, new EntraIDProvider_SingleTenant().UIName, new EntraIDProvider_SingleTenant().UIDescription),
            new ProviderDescription(new EntraIDProvider_GovtCloud().ProviderId, new EntraIDProvider_GovtCloud().UIName, new EntraIDProvider_GovtCloud().UIDescription),
            new ProviderDescription(new EntraIDProvider_ExternalID().ProviderId, new EntraIDProvider_ExternalID().UIName, new EntraIDProvider_ExternalID().UIDescription),
            new ProviderDescription("duomfa", "Cisco Duo MFA", "Cisco Duo second factor after sign-in, for the authorities it protects."),
        ];

        private static bool Matches(BaseProvider p, bool bEnabledOnly) => !bEnabledOnly || p.GetProviderSettings().Enabled;

        public BaseProvider? GetProviderById(string providerId, bool bEnabledOnly)
        {
            return this.FirstOrDefault(p => p.GetProviderSettings().ProviderId == providerId && Matches(p, bEnabledOnly));
        }

        public BaseProvider? GetProviderByInstanceName(string instanceName, bool bEnabledOnly)
        {
            return this.FirstOrDefault(p => p.GetProviderSettings().InstanceName == instanceName && Matches(p, bEnabledOnly));
        }

        /// <summary>
        /// The second-factor provider that protects the authority.
        /// </summary>
        public BaseProvider? GetProviderSecondaryMFA(string? authority, bool bEnabledOnly)
        {
            return this.FirstOrDefault(p => p.GetProviderSettings().Type == ProviderType.MFAProvider && Matches(p, bEnabledOnly)
                && p.GetProviderSettings().AuthoritiesList.Contains(authority ?? string.Empty, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The authorities of the sign-in providers: their settings' and those their directory lists.
        /// </summary>
        public List<string> GetAccountAuthorities(bool bEnabledOnly)
        {
            return this.Where(p => p.GetProviderSettings().Type != ProviderType.MFAProvider && Matches(p, bEnabledOnly))
                .SelectMany(p => p.GetProviderSettings().AuthoritiesList
                    .Concat((p.GetDirectoryServices()?.GetAccountAuthorities().Result ?? string.Empty).Split(',')))
                .Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();
        }

        /// <summary>
        /// A new provider of the id (null for an unknown id), with the stored parameters when given.
        /// </summary>
        public static BaseProvider? CreateNewProvider(string providerId, string instanceName, bool bEnabled, string? parameters)
        {
            switch (providerId)
            {
                case "windows":
                    {
                        WindowsProviderSettingsModel settings = new WindowsProviderSettingsModel { InstanceName = instanceName };
                        if (parameters != null) settings.Parameters = parameters;
                        settings.Enabled = bEnabled;
                        return new WindowsProvider(settings, new WindowsProviderDirectory(settings));
                    }
                case "entraid":
                case "entraid-govt":
                case "entraid-ciam":
                    {
                        IEntraTraits traits = providerId == "entraid" ? new EntraIDProvider_SingleTenant()
                            : providerId == "entraid-govt" ? new EntraIDProvider_GovtCloud() : new EntraIDProvider_ExternalID();
                        EntraIDProviderSettingsModel settings = new EntraIDProviderSettingsModel
                        {
                            InstanceName = instanceName, UIName = traits.UIName, UIDescription = traits.UIDescription,
                            Type = ProviderType.IdentityProviderExternal, ProviderId = providerId, Enabled = bEnabled,
                        };
                        EntraIDProviderDirectory directory = new EntraIDProviderDirectory(settings, traits);
                        if (parameters != null) settings.Parameters = parameters;
                        return new EntraIDProviderBase(settings, directory, traits.SortOrder);
                    }
                case "duomfa":
                    {
                        ProviderDescription description = AvailableProviders.First(d => d.ProviderId == providerId);
                        DuoMFAProviderSettingsModel settings = new DuoMFAProviderSettingsModel
                        {
                            InstanceName = instanceName, UIName = description.UIName, UIDescription = description.UIDescription,
                            Type = ProviderType.MFAProvider, ProviderId = providerId, Enabled = bEnabled,
                        };
                        if (parameters != null) settings.Parameters = parameters;
                        return new DuoMFAProvider(settings, null!);
                    }
                default:
                    LogManager.PrxLog.WriteWarning("CreateNewProvider: unknown provider '{0}' ({1})", providerId, instanceName);
                    return null;
            }
        }

        /// <summary>
        /// A provider with the values of a settings card, for testing or saving the card.
        /// </summary>
        public static BaseProvider? CreateNewProviderFromModel(UIGroupStateModel model)
        {
            BaseProvider? provider = CreateNewProvider(model.ProviderId, model.InstanceName, model.IsEnabled, null);
            if (provider != null)
            {
                Dictionary<string, UIDefinition> definitions = provider.GetProviderUIState().GetProviderSettingsUI();
                foreach (UIItemListStateModel item in model.Items)
                {
                    if (definitions.TryGetValue(item.SettingName, out UIDefinition? definition) && definition.UIPutProp != null)
                    {
                        definition.UIPutProp(provider.GetProviderSettings(), item.SettingValue);
                    }
                }
            }
            return provider;
        }
    }
}
