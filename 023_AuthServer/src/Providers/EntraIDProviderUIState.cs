/*
 * Builds the table that drives the settings page for an Entra ID provider. Each row is keyed by a
 * settings property name or a fixed key, and holds lambdas that cast the model argument to
 * EntraIDProviderSettingsModel to read or write it. The domain, client ID and client secret rows
 * can be edited through UIPutProp. The app registration and client secret rows have no UIPutProp;
 * they are filled through UIPutCachedData and hidden by HideCachedProperties. The signin and Graph
 * endpoint rows are computed from the directory's endpoints each time they are read.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using AuthServer.CoreServices;
using AuthServer.Providers;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Graph.Models;
using Microsoft.Graph;
using Proxy;
using static System.Net.Mime.MediaTypeNames;
using AuthServer.Pages;

namespace AuthServer.Providers
{
    /// <summary>
    /// Version of Configuration Model that has dynamic information, suitable for
    /// display on the UI, asking for the current status, without overwhelming with details
    /// the model to be serialized / deserialized.
    /// </summary>
    public class EntraIDProviderUIState : BaseProviderUIState
    {
        /// <summary>
        /// The row keys use nameof on this field's properties, which turns into the property name
        /// string without reading the field. The lambdas act on the model passed to them, so they
        /// work on whatever model the caller supplies, not only on this one.
        /// </summary>
        EntraIDProviderSettingsModel settings_;
        /// <summary>
        /// Captured by the two CloudEndpoint lambdas, so the endpoint URLs are recomputed on every
        /// read and follow changes to the model, such as a new domain.
        /// </summary>
        EntraIDProviderDirectory directory_;

        /// <param name="m">EntraID provider settings</param>
        /// <param name="d">EntraID provider endpoint info (names of various URL endpoints)</param>
        [SetsRequiredMembers]
        public EntraIDProviderUIState(EntraIDProviderSettingsModel m, EntraIDProviderDirectory d) : base(m)
        {
            // The same model also goes to the base constructor. [SetsRequiredMembers] means both
            // fields must be assigned here so that required-member checks are satisfied.
            settings_ = m;
            directory_ = d;
        }

        /// <summary>
        /// Returns a newly built dictionary on every call. UIPutProp null marks a read-only row.
        /// UIPutCachedData lets internal code store refreshed values without counting as a user
        /// edit. UIHideItem decides per model whether a row is shown. In the shown code, reading
        /// any cached row can block: when the model's object ID backing field is null, its getter
        /// calls RefreshCachedData(true), which waits on the directory's TryFetchCachedProperties.
        /// </summary>
        public override Dictionary<string, UIDefinition> GetProviderSettingsUI()
        {
            // The client ID is lower-cased both when read and when written, so "ABC-Def" is stored
            // and shown as "abc-def". The same applies to the object ID and key ID when they are
            // read and when they are stored as cached data. The expiration is stored with
            // DateTime.Parse, which throws on text it cannot parse, and its getter shows the value
            // with the current culture's ToString format. If a fetch fails, the model sets the
            // object ID to an empty string and the key ID to null. The empty ID stops further
            // automatic fetches, and the null key ID makes HideCachedProperties hide all four
            // cached rows. The warning row appears only when EntraID_WarningMsgs is non-empty, and
            // that text includes the error text stored after a failed fetch.
            Dictionary<string, UIDefinition> ui = new Dictionary<string, UIDefinition>
            {
                { nameof(settings_.EntraID_Domain),
                    new UIDefinition()
                    {
                        UIName = "Entra ID Domain",
                        UIDescription = "This is the domain name of the directory containing the user accounts",
                        UISettingType = UIDataType.isDNSname,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_Domain ?? string.Empty,
                        UIPutProp = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_Domain = s,
                        UIDisplayStyleValue = () => "style-emphasis",
                    }
                },
                { nameof(settings_.EntraID_ClientId),
                    new UIDefinition()
                    {
                        UIName = "Application ID (aka Client ID)",
                        UIDescription = "This is the Application ID found in the Azure management portal, under Application Registrations",
                        UISettingType = UIDataType.isStringLowerCase,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_ClientId?.ToLower() ?? string.Empty,
                        UIPutProp = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_ClientId = s.ToLower(),
                    }
                },
                { nameof(settings_.EntraID_ApplicationKey),
                    new UIDefinition()
                    {
                        UIName = "Client Secret (Value column)",
                        UIDescription = "This is the application password value created in the Azure management portal, under the Application Registration, Certificates and Secrets, Client Secrets. Note this secret Value is shown at the time the entry is created, and is not visible in the portal afterwards.",
                        UISettingType = UIDataType.isString,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_ApplicationKey ?? string.Empty,
                        UIPutProp = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_ApplicationKey = s,
                    }
                },
                { "SigninCallback",
                    new UIDefinition()
                    {
                        UIName = "Application Callback URI",
                        UIDescription = "URL registered to complete signin",
                        UISettingType = UIDataType.isURI,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).GetCallbackUri(),
                        UIPutProp = null                    // PIM never sets this settings field
                    }
                },
                {   nameof(settings_.EntraID_AppReg_ObjectId),
                    new UIDefinition()
                    {
                        UIName = "App Registration Object ID",
                        UIDescription = "Unique ID representing application registration",
                        UISettingType = UIDataType.isStringLowerCase,
                        // UIGetProp should always return fresh data, but read might cause a round trip to the
                        // server. We should minimize how often a user sees this cost to avoiid irritation. So
                        // only refresh if the Id is null.
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_AppReg_ObjectId?.ToLower() ?? string.Empty,
                        UIPutProp = null,
                        // assigning the field is only possible internally (PIM providers) and only should do it
                        // when it has loaded new, refreshed data
                        UIPutCachedData = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_AppReg_ObjectId = s?.ToLower(),
                        UIHideItem = (m) => ((EntraIDProviderSettingsModel)m).HideCachedProperties(),
                    }
                },
                {   nameof(settings_.EntraID_AppKey_DisplayName),
                    new UIDefinition()
                    {
                        UIName = "Client Secret Display Name",
                        UIDescription = "User-friendly name given to client secret in use",
                        UISettingType = UIDataType.isString,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_AppKey_DisplayName ?? string.Empty,
                        UIPutProp = null,
                        UIPutCachedData = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_AppKey_DisplayName = s,
                        UIHideItem = (m) => ((EntraIDProviderSettingsModel)m).HideCachedProperties(),
                    }
                },
                {   nameof(settings_.EntraID_AppKey_KeyId),
                    new UIDefinition()
                    {
                        UIName = "Client Secret Key ID",
                        UIDescription = "Unique ID identifying the client secret in use",
                        UISettingType = UIDataType.isStringLowerCase,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_AppKey_KeyId?.ToLower() ?? string.Empty,
                        UIPutProp = null,
                        UIPutCachedData = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_AppKey_KeyId = s?.ToLower(),
                        UIHideItem = (m) => ((EntraIDProviderSettingsModel)m).HideCachedProperties(),
                    }
                },
                {   nameof(settings_.EntraID_AppKey_Expiration),
                    new UIDefinition()
                    {
                        UIName = "Client Secret Expiration",
                        UIDescription = "Date and time of client secret expiration (UTC)",
                        UISettingType = UIDataType.isString,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_AppKey_Expiration?.ToString() ?? string.Empty,
                        UIPutProp = null,
                        UIPutCachedData = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_AppKey_Expiration = DateTime.Parse(s),
                        UIHideItem = (m) => ((EntraIDProviderSettingsModel)m).HideCachedProperties(),
                    }
                },
                {   "CloudEndpoint1",
                    new UIDefinition()
                    {
                        UIName = "Microsoft Cloud Signin Endpoint",
                        UIDescription = "URL for User Signin",
                        UISettingType = UIDataType.isURI,
                        UIGetProp = (m) => directory_.endpoints_.EndUserSigninEndpoint((EntraIDProviderSettingsModel)m),
                        UIPutProp = null
                    }
                },
                {   "CloudEndpoint2",
                    new UIDefinition()
                    {
                        UIName = "Microsoft Cloud Graph API",
                        UIDescription = "URL for Graph API calls",
                        UISettingType = UIDataType.isURI,
                        UIGetProp = (m) => directory_.endpoints_.MicrosoftGraphEndpoint((EntraIDProviderSettingsModel)m),
                        UIPutProp = null
                    }
                },
                {   "WarningMessage",
                    new UIDefinition()
                    {
                        UIName = "Configuration Issues",
                        UIDescription = "List of issues that need to be investigated and corrected",
                        UISettingType = UIDataType.isString,
                        UIGetProp = (m) => ((EntraIDProviderSettingsModel)m).EntraID_WarningMsgs ?? string.Empty,
                        UIPutProp = null,
                        UIPutCachedData = (m, s) => ((EntraIDProviderSettingsModel)m).EntraID_WarningMsgs = s,
                        UIHideItem = (m) => string.IsNullOrEmpty(((EntraIDProviderSettingsModel)m).EntraID_WarningMsgs),
                        UIDisplayStyle = () => "style-warning",
                    }
                }
            };
            // Callers get their own dictionary instance, so adding or removing rows in it does not
            // affect any other call's result.
            return ui;
        }
    }
}
