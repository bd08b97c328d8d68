using System.Diagnostics.CodeAnalysis;
using System.Reflection.PortableExecutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using AuthServer.CoreServices;
using Microsoft.IdentityModel.Tokens;
using Proxy;

namespace AuthServer.Providers
{
    /// <summary>
    /// Definition of the backend data used to persist the settings for the identity provider,
    /// as well as some common default that are shared between the identity provider UI and
    /// authenication operations.
    /// </summary>
    public class EntraIDProviderSettingsModel : BaseProviderSettingsModel
    {
        /// <summary>
        /// Set only through SetDirectory; while it is null, RefreshCachedData never fetches and the
        /// cached getters return whatever is stored, so those values stay null.
        /// </summary>
        private EntraIDProviderDirectory? _edirectory = null;

        /// <summary>
        /// This is set to home tenant domain name, in form tenantname.onmicrosoft.com
        /// </summary>
        [JsonIgnore]
        private string? _entraID_Domain;
        [JsonIgnore]
        private string? _entraID_ClientId;
        [JsonIgnore]
        private string? _entraID_ApplicationKey;
        [JsonIgnore]
        private string? _entraID_AppReg_ObjectId;
        [JsonIgnore]
        private string? _entraID_AppKey_DisplayName;
        [JsonIgnore]
        private string? _entraID_AppKey_KeyId;
        [JsonIgnore]
        private DateTime? _entraID_AppKey_Expiration;
        [JsonIgnore]
        private string? _entraID_WarningMsgs;

        /// <summary>
        /// AuthoritiesList always holds exactly one entry derived from the domain; with no domain
        /// yet that entry is an empty string.
        /// </summary>
        public EntraIDProviderSettingsModel()
        {
            AuthoritiesList = [EntraID_AuthorityUIName];
        }

        public void SetDirectory(EntraIDProviderDirectory edirectory)
        {
            _edirectory = edirectory;
        }

        /// <summary>
        /// Settings are persisted in a JSON format in the "parameters" property. Generate
        /// the JSON format of the persisted object. 
        /// </summary>
        /// <returns></returns>
        protected override string ComputeParametersFromSettings()
        {
            // Serializing with jsonopts (IncludeFields) is what writes the JsonIgnore-tagged
            // fields out through their public properties, including the cached app registration
            // values, so they survive a save.
            return JsonSerializer.Serialize(this, typeof(EntraIDProviderSettingsModel), jsonopts);
        }

        /// <summary>
        /// Settings are persisted in a JSON format in the "parameters" properyty. Read in that information
        /// to populate this object.
        /// </summary>
        protected override void UpdateSettingsFromParameters(string value)
        {
            // A null parameters string leaves the current settings untouched instead of clearing
            // them.
            if(value == null) { return; }
            try
            {   // see if there are any data fields to read in the JSON string passed in
                // This parse uses default options, not jsonopts, so trailing commas in stored JSON
                // make it throw and land in the catch below.
                var settings = JsonSerializer.Deserialize<EntraIDProviderSettingsModel>(value);
                if (settings != null)
                {   // parameters string was in proper format and was deserialized, so read in the values
                    // Assigning through the setters recomputes AuthoritiesList and clears the
                    // cache when a value differs, so the cached fields must be copied after these
                    // three lines or they would be wiped.
                    EntraID_Domain = settings.EntraID_Domain;
                    EntraID_ClientId = settings.EntraID_ClientId;
                    EntraID_ApplicationKey = settings.EntraID_ApplicationKey;
                    // Reading EntraID_AuthorityUIName here uses the deserialized domain; for
                    // example a domain of contoso.onmicrosoft.com gives "contoso.onmicrosoft.com
                    // [EntraID]".
                    AuthoritiesList= [settings.EntraID_AuthorityUIName];

                    // Writing the backing fields directly skips the property getters, which would
                    // otherwise trigger a directory fetch on the freshly deserialized copy.
                    _entraID_AppReg_ObjectId = settings.EntraID_AppReg_ObjectId;
                    _entraID_AppKey_DisplayName = settings.EntraID_AppKey_DisplayName;
                    _entraID_AppKey_KeyId = settings.EntraID_AppKey_KeyId;
                    _entraID_AppKey_Expiration = settings.EntraID_AppKey_Expiration;
                    _entraID_WarningMsgs = settings.EntraID_WarningMsgs;
                }
            }
            catch(Exception exc) 
            {   // value isn't a proper parameter string; log it
                LogManager.PrxLog.WriteError("EntraIDProviderSettingsModel.UpdateSettingsFromParameters exception");
                // Only the length of the JSON goes to the error log.
                LogManager.PrxLog.WriteError("trying to process JSON of length {0}", value.Length);
                LogManager.PrxLog.WriteException(exc);
            }
        }

        public string? EntraID_Domain
        {   
            get { return _entraID_Domain; }
            set
            {   // only change values if requested
                // Skipping equal values keeps a re-save of unchanged settings from discarding the
                // cached app registration data.
                if(_entraID_Domain != value)
                {
                    _entraID_Domain = value;
                    // The authority name depends on the domain, so it is rebuilt whenever the
                    // domain changes.
                    AuthoritiesList = [EntraID_AuthorityUIName];
                    InvalidateCachedProperties();
                }
            }
        }
        public string? EntraID_ClientId
        {
            get { return _entraID_ClientId; }
            set
            {   // only change values if requested
                if (_entraID_ClientId != value)
                {
                    _entraID_ClientId = value;
                    InvalidateCachedProperties();
                }
            }
        }
        public string? EntraID_ApplicationKey
        {
            get { return _entraID_ApplicationKey; }
            set
            {   // only change values if requested
                if (_entraID_ApplicationKey != value)
                {
                    _entraID_ApplicationKey = value;
                    InvalidateCachedProperties();
                }
            }
        }

        public override bool IsEnabledAndValid
        {
            get
            {   // minimal test that is sufficient to ensure provider won't crash on username/password signin functions
                // Only checks that the three values are non-empty; it does not contact the
                // directory.
                return Enabled && EntraID_ClientId?.Length > 0 && EntraID_ApplicationKey?.Length > 0 && EntraID_Domain?.Length > 0;
            }
        }

        public override string TestSettingsConfiguration()
        {
            // Returns a message on failure and an empty string on success; callers treat empty as
            // "valid".
            if(string.IsNullOrEmpty(EntraID_Domain) || string.IsNullOrEmpty(EntraID_ClientId) || string.IsNullOrEmpty(EntraID_ApplicationKey))
            {
                return "Entra ID configruation requires non-blank Domain, Application ID, and Client Secret";
            }

            return string.Empty;
        }

        /// <summary>
        /// The AuthoritiesList is expected to be a unique identifer for the instance of the provider, 
        /// even when two or more instances are configured on the same server. To support that use case,
        /// the domain name is combined with an id for the provider to be unique.
        /// </summary>
        /// <returns>string for the AuthorityUIName</returns>
        [JsonIgnore]
        public String EntraID_AuthorityUIName
        {   
            get 
            {
                if (!string.IsNullOrEmpty(EntraID_Domain)) 
                    return EntraID_Domain + " [EntraID]";
                return string.Empty; 
            }
        }

        /// <summary>
        /// Intercept request to build OpenIdConnect authority,
        /// so it is built from the directory's endpoint information.
        /// </summary>
        /// <param name="directory">Directory implementation</param>
        /// <returns>form of authority URL</returns>
        public string GetOpenIdConnectAuthority(EntraIDProviderDirectory directory)
        {
            return directory.endpoints_.EndUserSigninEndpoint(this);
        }

        public string GetCallbackUri()
        {   // the app completing authenication, after signin, is the Identity Management Portal
            // at the time of provider instantiation, the IdentityPortal settings pull state exists, so
            // use it to get the redirect value.
            if(GlobalState.StartupConfiguration != null)
            {   // the internal portal has starting up, so we are in the portal. Use it to computeredirect
                return GlobalState.StartupConfiguration.IdentityManagerRoot + "signin-" + InstanceName;
            }
            else 
            {   // this else block is a second-same configuration, which is wrong, and ought to be avoided
                // but needed to preserve current behavior while transitioning to new startup design
                // the underlying issue is trying to determine the where to redirect back to). The wrong
                // way is the code just below, get from settings, but can fail or send back incorrect.
                var settings = GlobalState.theDatabase.GetAllPIMSettings();
                // When the setting is missing the result is the relative path "signin-" plus the
                // instance name.
                var portaluri = settings.FirstOrDefault(p => p.Name == "IdentityManagerRoot")?.Value ?? string.Empty;
                return portaluri + "signin-" + InstanceName;
            }
        }

        /// If relevant settings change, old cached properties are now invalid, so
        /// mark them as invalid for the provider. When new providers are instantiated,
        /// and cached properites are needed, the cache will be refreshed.
        private void InvalidateCachedProperties()
        {   // force the UI to refetch properties on next visit to providers page
            // Warning messages are deliberately not cleared here, so old warnings stay visible
            // until the next successful or failed fetch replaces them.
            _entraID_AppReg_ObjectId = _entraID_AppKey_DisplayName = _entraID_AppKey_KeyId = null;
            _entraID_AppKey_Expiration = null;
        }

        public bool HideCachedProperties()
        {   // properties should ideally never need to be hidden, but just in case can use when all cached values are null
            // Key ID is null or empty both before any fetch and after a failed one, so the cached
            // fields stay hidden in both cases.
            return string.IsNullOrEmpty(_entraID_AppKey_KeyId); 
        }

        /// If settings have changed since values were cached, or the values have not yet been retrieved,
        /// retreieve and reload the cached property values.
        public override string RefreshCachedData(bool bForceRefresh = true)
        {   // when the UI loads it will want to display these values
            if (_edirectory != null)
            {   // if raw values are still null, or refresh forced, need to reload from server
                // A null object ID means "never fetched"; the failure path sets it to empty so
                // later getter calls do not retry.
                if (bForceRefresh || _entraID_AppReg_ObjectId == null)
                {
                    // Blocks on the async fetch with .Result; any exception from the fetch
                    // propagates to the caller, including property getters and the serializer.
                    var tResult = _edirectory.TryFetchCachedProperties().Result;
                    // A result counts as success only when its resultMessage is empty; a non-null
                    // result with a message is handled as failure.
                    if (tResult != null && string.IsNullOrEmpty(tResult.resultMessage))
                    {   // got the property values; save for later use
                        _entraID_AppReg_ObjectId = tResult.AppReg_ObjectId;
                        _entraID_AppKey_DisplayName = tResult.AppKey_DisplayName;
                        _entraID_AppKey_KeyId = tResult.AppKey_KeyId;
                        _entraID_AppKey_Expiration = tResult.AppKey_Expiration;
                        _entraID_WarningMsgs = tResult.WarningMsgs;
                    }
                    else
                    {   // set the values to *something* so we don't retry this call continuously
                        _entraID_AppReg_ObjectId = string.Empty;
                        _entraID_AppKey_DisplayName = null; // null means assume the access failed
                        _entraID_AppKey_KeyId = null;       // and don't hide the UI field
                        _entraID_AppKey_Expiration = null;  // but for other properties, save an error string
                        // Prefers warnings from the result, then its message, then a fixed text,
                        // so the UI always has something to show after a failure.
                        _entraID_WarningMsgs = tResult?.WarningMsgs ?? tResult?.resultMessage ?? "Error: cannot retrieve data from EntraID";

                        return tResult?.resultMessage ?? "Error: cannot retrieve data from EntraID";
                    }
                }
            }

            return string.Empty;
        }

        public string? EntraID_AppReg_ObjectId
        {
            get
            {
                // Reading this property can perform a blocking directory call, including during
                // JSON serialization of the model.
                if (_entraID_AppReg_ObjectId == null)
                    RefreshCachedData(true);

                return _entraID_AppReg_ObjectId;
            }
            set
            {
                if (_entraID_AppReg_ObjectId != value) _entraID_AppReg_ObjectId = value;
            }
        }
        public string? EntraID_AppKey_DisplayName
        {
            get
            {   // guarantees view of serverside has fresh info (for the stuff that's auto-fetched)
                if (_entraID_AppReg_ObjectId == null)
                    RefreshCachedData(true);
                return _entraID_AppKey_DisplayName;
            }
            set
            {
                if (_entraID_AppKey_DisplayName != value) _entraID_AppKey_DisplayName = value;
            }
        }
        public string? EntraID_AppKey_KeyId
        {   // guarantees view of serverside has fresh info (for stuff that's auto-fetched)
            get 
            { 
                if (_entraID_AppReg_ObjectId == null) RefreshCachedData(true);
                return _entraID_AppKey_KeyId;
            }
            set { if (_entraID_AppKey_KeyId != value) _entraID_AppKey_KeyId = value; }
        }

        public DateTime? EntraID_AppKey_Expiration
        {
            get
            {   // guarantees view of serverside has fresh info (for stuff that's auto-fetched)
                if (_entraID_AppReg_ObjectId == null) RefreshCachedData(true);
                return _entraID_AppKey_Expiration;
            }
            set
            {
                if (_entraID_AppKey_Expiration != value) _entraID_AppKey_Expiration = value;
            }
        }
        public string EntraID_WarningMsgs
        {
            // Never returns null; a null or empty backing value reads as an empty string.
            get { return !string.IsNullOrEmpty(_entraID_WarningMsgs) ? _entraID_WarningMsgs : string.Empty; }
            set { if (_entraID_WarningMsgs != value) _entraID_WarningMsgs = value; }
        }

        /// <summary>
        /// IgnoreReadOnlyProperties keeps get-only members such as EntraID_AuthorityUIName and
        /// IsEnabledAndValid out of the stored JSON.
        /// </summary>
        private static readonly JsonSerializerOptions jsonopts = new()
        {
            AllowTrailingCommas = true,
            IgnoreReadOnlyProperties = true,
            WriteIndented = false,
            IncludeFields = true            // include fields in JSON encoding
        };
    }
}
