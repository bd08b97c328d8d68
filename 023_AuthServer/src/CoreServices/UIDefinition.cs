using AuthServer.Providers;

namespace AuthServer.CoreServices
{
    public enum UIDataType
    {
        None,
        isString,
        isStringLowerCase,
        isBoolean,
        isNumeric,
        isURI,
        isDNSname,
        isMultiselect,
    }

    /// <summary>
    /// One setting on the settings screen: its text, type, and delegates that read and write its value
    /// as a string on a settings object. A null UIPutProp makes it read-only; UIPutCachedData writes a
    /// value the provider fetched itself.
    /// </summary>
    public class UIDefinition
    {
        public delegate string DelegateGetPropAccess(object m);
        public delegate void DelegatePutPropAccess(object m, string s);

        public string UIName { get; set; } = string.Empty;
        public string UIDescription { get; set; } = string.Empty;
        public UIDataType UISettingType { get; set; }
        public DelegateGetPropAccess UIGetProp { get; set; } = m => string.Empty;
        public DelegatePutPropAccess? UIPutProp { get; set; }
        public DelegatePutPropAccess? UIPutCachedData { get; set; }
        public Func<object, bool>? UIHideItem { get; set; }
        public Func<string>? UIDisplayStyle { get; set; }
        public Func<string>? UIDisplayStyleValue { get; set; }
    }

    /// <summary>
    /// The edit state of one setting of a card.
    /// </summary>
    public class UIItemListStateModel
    {
        public string SettingName { get; set; } = string.Empty;
        public string SettingValue { get; set; } = string.Empty;
        public string UIName { get; set; } = string.Empty;
        public string UIDescription { get; set; } = string.Empty;
        public string DisplayStyle { get; set; } = string.Empty;
        public UIDataType UISettingType { get; set; }
        public bool HasEditPermission { get; set; }
        public bool IsModified { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class UIItemListStateModelCollection : List<UIItemListStateModel>
    {
        public UIItemListStateModelCollection() { }

        /// <summary>
        /// The items of a definition table, read from its settings object.
        /// </summary>
        public UIItemListStateModelCollection(Dictionary<string, UIDefinition> definitions, object settings)
        {
            foreach (var (name, d) in definitions)
            {
                Add(new UIItemListStateModel
                {
                    SettingName = name, SettingValue = d.UIGetProp(settings) ?? string.Empty, UIName = d.UIName, UIDescription = d.UIDescription,
                    DisplayStyle = d.UIDisplayStyle?.Invoke() ?? d.UIDisplayStyleValue?.Invoke() ?? string.Empty, UISettingType = d.UISettingType,
                    HasEditPermission = d.UIPutProp != null, IsVisible = d.UIHideItem == null || !d.UIHideItem(settings),
                });
            }
        }
    }

    /// <summary>
    /// The edit state of one card: the global settings or one provider instance.
    /// </summary>
    public class UIGroupStateModel
    {
        public string InstanceName { get; set; } = string.Empty;
        public string ProviderId { get; set; } = string.Empty;
        public string UIName { get; set; } = string.Empty;
        public string UIDescription { get; set; } = string.Empty;
        public int CardSortOrder { get; set; }
        public bool CanBeEnabledDisabled { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsModified { get; set; }
        public bool IsNewlyCreated { get; set; }
        public UIItemListStateModelCollection Items { get; set; } = new UIItemListStateModelCollection();

        public static int SortFunction(UIGroupStateModel a, UIGroupStateModel b)
        {
            int order = a.CardSortOrder.CompareTo(b.CardSortOrder);
            return order != 0 ? order : string.Compare(a.InstanceName, b.InstanceName, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// All cards of the settings page, kept as JSON in the session while they are edited.
    /// </summary>
    public class UIGroupStateModelCollection
    {
        public List<UIGroupStateModel> Items { get; set; } = new List<UIGroupStateModel>();
        public bool IsCollectionModified { get; set; }

        /// <summary>
        /// The cards of the settings the server runs with.
        /// </summary>
        public static UIGroupStateModelCollection GetAllSettingsState()
        {
            SettingsModel settings = GlobalState.StartupConfiguration;
            UIGroupStateModelCollection collection = new UIGroupStateModelCollection();
            collection.Items.Add(new UIGroupStateModel
            {
                InstanceName = "global", ProviderId = "global", UIName = "Global settings", CardSortOrder = (int)CardSortOrderEnum.Global,
                IsEnabled = true, Items = new UIItemListStateModelCollection(Settings.PIMSettingProperties, settings),
            });
            foreach (BaseProvider provider in settings.Providers)
            {
                collection.Items.Add(CreateNewGroupStateModel(provider, false));
            }
            collection.Items.Sort(UIGroupStateModel.SortFunction);
            return collection;
        }

        public static UIGroupStateModel CreateNewGroupStateModel(BaseProvider provider, bool bIsNewlyCreated)
        {
            BaseProviderSettingsModel settings = provider.GetProviderSettings();
            return new UIGroupStateModel
            {
                InstanceName = settings.InstanceName, ProviderId = settings.ProviderId, UIName = settings.UIName, UIDescription = settings.UIDescription,
                CardSortOrder = provider.CardSortOrder, CanBeEnabledDisabled = true, IsEnabled = settings.Enabled, IsNewlyCreated = bIsNewlyCreated,
                Items = new UIItemListStateModelCollection(provider.GetProviderUIState().GetProviderSettingsUI(), settings),
            };
        }

        /// <summary>
        /// The provider id itself while no card has it as instance name, else the id with the first
        /// free number, e.g. "entraid-2".
        /// </summary>
        public string ComputeAvailableInstanceNameForProvider(string providerId)
        {
            string name = providerId;
            for (int n = 2; Items.Any(c => c.InstanceName == name); n++)
            {
                name = providerId + "-" + n;
            }
            return name;
        }

        /// <summary>
        /// The comma-separated authorities of the sign-in providers that the cards describe.
        /// </summary>
        public string GetAccountAuthorities()
        {
            ProviderCollection providers = new ProviderCollection();
            providers.AddRange(Items.Where(c => c.ProviderId != "global").Select(ProviderCollection.CreateNewProviderFromModel).OfType<BaseProvider>());
            return string.Join(",", providers.GetAccountAuthorities(false));
        }
    }
}
