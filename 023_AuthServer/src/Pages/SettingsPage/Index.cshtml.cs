/*
 * Razor page for editing the authentication manager's settings. Edits are staged in the session as
 * a JSON-serialized UIGroupStateModelCollection of cards, one per provider instance plus a
 * "global" card, and nothing reaches the database until they are applied. OnGet seeds that staged
 * copy from current settings when none exists. Each post handler reads the session copy, changes
 * it, stores it back and re-renders through OnGet, passing messages through TempData. Applying
 * merges modified values into settings loaded from the database, deletes providers whose cards are
 * gone, writes the result back, clears the session and schedules an application pool recycle.
 * SettingsStateManagement owns the session keys for the whole collection and for a single card
 * being edited.
 */
using AuthServer.CoreServices;
using AuthServer.Providers;
using Duende.IdentityServer.Configuration;
using ProxyOnDemandMgrLib;

using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using System.Text;
using static AuthServer.Pages.LogoutMessage;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AuthServer.Pages.SettingsPage
{
    /// <summary>
    /// Settings Page engine
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize(Policy = "AuthMgrSettingsAccessRight")]
    public class IndexModel : PageModel
    {
        /// <summary>
        /// Each message pairs its text with a CSS class. The class stays "invisible" until OnGet
        /// fills both from TempData.
        /// </summary>
        public string MessageDisplay = String.Empty;
        public string MessageClass = "invisible";

        public string ErrorMessage = String.Empty;
        public string ErrorClass = "invisible";

        /// <summary>
        /// True when the staged collection differs from what was loaded, so the view can offer
        /// Apply.
        /// </summary>
        public bool DisplayApply = false;

        public UIGroupStateModelCollection uiCollection = new();

        public string RestartingStateEndpoint = "/auth/api/RestartingState";
        public string RestartingStateRedirect = "/auth";

        /// <summary>
        /// Every post handler ends by calling this method. TempData written earlier in the same
        /// request is therefore read here and shown on the re-rendered page.
        /// </summary>
        public IActionResult OnGet()
        {
            uiCollection = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
            // Null covers a missing, unreadable or empty session entry. In each case the page
            // reseeds from current settings and stores them, so later posts find a collection.
            if (uiCollection == null)
            {
                uiCollection = UIGroupStateModelCollection.GetAllSettingsState();
                SettingsStateManagement.StoreSettingsState(HttpContext.Session, uiCollection);
            }
            else
            {
                if (uiCollection.IsCollectionModified)
                {
                    LogManager.PrxLog.WriteInfo("Settings::OnGet has modified state");
                }
            }
            // Error text falls back to the "alert alert-danger" class when no class was supplied;
            // the info message below uses the same fallback.
            string? sussScreen = (string?)TempData["ErrorMessage"];
            if (sussScreen != null)
            {
                ErrorClass = (string?)TempData["ErrorClass"] ?? "alert alert-danger";
                ErrorMessage = sussScreen;
            }
            sussScreen = (string?)TempData["MessageDisplay"];
            if (sussScreen != null)
            {
                MessageDisplay = sussScreen;
                MessageClass = (string?)TempData["MessageClass"] ?? "alert alert-danger";
            }
            // Either a collection-level change, such as a deleted card, or any card flagged
            // IsModified enables Apply. Example: one of three cards modified gives Count() = 1, so
            // DisplayApply is true.
            DisplayApply = uiCollection.IsCollectionModified || (uiCollection.Items.Where(p => p.IsModified).Count() > 0);
            return Page();
        }

        /// <summary>
        /// Removes a card only from the staged session copy; the database provider is removed later
        /// by OnPostApplyAllSettings. Failures are reported through TempData["ErrorMessage"].
        /// </summary>
        public IActionResult OnPostDeleteCard(string card, string settingName, string settingValue)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    throw new System.ApplicationException($"Please enter a value for \"{settingName}\"");
                }

                var coll = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
                var groupToDelete = coll?.Items.FirstOrDefault(p => (p.InstanceName == card));

                // A null collection or unknown card name means the staged state is gone, so
                // nothing is changed.
                if (coll == null || groupToDelete == null)
                {
                    throw new System.ApplicationException($"Could not find session state; session timed out.");
                }

                // The post must carry exactly settingName "DELETE" and settingValue "on"; anything
                // else is rejected before any change.
                if (settingName != "DELETE" || settingValue != "on")
                {
                    throw new System.ApplicationException($"Unexpected parameters to Delete Provider functionality.");
                }

                coll.Items.Remove(groupToDelete);
                // A removed card leaves no item to carry an IsModified flag, so the change is
                // recorded on the collection itself.
                coll.IsCollectionModified = true;

                SettingsStateManagement.StoreSettingsState(HttpContext.Session, coll);
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
            }
            return OnGet();
        }

        /// <summary>
        /// Switches a card's Enabled state in the staged copy. Enabling first builds a provider
        /// from the card and probes its configuration; a failed probe leaves the card's enabled
        /// state unchanged.
        /// </summary>
        public async Task<IActionResult> OnPostUpdateEnabled(string card, string settingName, string settingValue)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    throw new System.ApplicationException($"Please enter a value for \"{settingName}\"");
                }

                var coll = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
                var groupToModify = coll?.Items.FirstOrDefault(p => (p.InstanceName == card));

                if (coll == null || groupToModify == null)
                {
                    throw new System.ApplicationException($"Could not find session state; session timed out.");
                }

                // Only "Enabled" with "on" or "off" is accepted.
                if (settingName != "Enabled" || (settingValue != "on" && settingValue != "off"))
                {
                    throw new System.ApplicationException($"Unexpected parameters to Update Enabled functionality.");
                }

                if (settingValue == "on")
                {
                    BaseProvider? newProvider = ProviderCollection.CreateNewProviderFromModel(groupToModify);
                    // The probe receives the absolute URL of the login page's MFAcallback handler
                    // as its redirect target.
                    string? provider_redirect = Url.PageLink("/Account/Login/Index", "MFAcallback");
                    // When no provider can be built from the card, the probe is skipped and an
                    // empty result lets enabling go ahead.
                    string probe_result = newProvider != null ? await newProvider.TestProviderConfiguration(provider_redirect, true) : string.Empty;
                    if (newProvider != null)
                    {
                        var attemptedState = newProvider.GetProviderUIState().GetProviderSettingsUI();
                        foreach (var item in attemptedState)
                        {
                            var found = groupToModify.Items.Find(x => (x.SettingName == item.Key));
                            // Only settings the user cannot edit are refreshed from the provider.
                            // Their values can come from the provider after probing rather than
                            // from user input.
                            if (found != null && !found.HasEditPermission)
                            {
                                var res = item.Value.UIGetProp(newProvider.GetProviderSettings());
                                if (res != found.SettingValue)
                                {   // Ideally we would check for IsPrimaryAuth = true since it is ignored otherwise,
                                    // but in reality the check is not needed and just confuses the most-common use-case
                                    found.SettingValue = res;
                                    // Both the setting and its card are flagged, so
                                    // OnPostApplyAllSettings writes this value and Apply stays
                                    // visible.
                                    found.IsModified = true;
                                    groupToModify.IsModified = true;
                                }
                                // Visibility is recomputed for these read-only settings: hidden
                                // only when a UIHideItem rule exists and returns true.
                                found.IsVisible = (item.Value.UIHideItem == null || !item.Value.UIHideItem(newProvider.GetProviderSettings()));
                            }
                        }
                    }
                    // A non-empty probe result is a failure message. Refreshed read-only values
                    // are still stored before the exception aborts, so they survive while the card
                    // keeps its previous enabled state.
                    if (!string.IsNullOrEmpty(probe_result))
                    {
                        if (newProvider != null)
                        {
                            SettingsStateManagement.StoreSettingsState(HttpContext.Session, coll);
                        }
                        throw new System.ApplicationException($"Cannot enable this provider: {probe_result ?? "Cannot save these settings - invalid configuration"}.");
                    }
                    newProvider = null;
                }
                groupToModify.IsEnabled = settingValue == "on";
                // Still stored when switched off, which writes back the unchanged staged copy.
                groupToModify.IsModified = true;   // Cannot set to NOT modified, since the user could change it back with a subsequent action
                SettingsStateManagement.StoreSettingsState(HttpContext.Session, coll);
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
            }
            return OnGet();
        }

        /// <summary>
        /// Commits the staged collection to the database. It begins from freshly loaded settings,
        /// so values not edited in the session keep their stored values.
        /// </summary>
        public IActionResult OnPostApplyAllSettings()
        {
            var coll = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
            var actualSettings = SettingsModel.InitializeSettingsFromDatabase();

            // This check runs before any database work, so on failure nothing is written.
            if (!ModelState.IsValid || coll == null || actualSettings == null)
            {
                TempData["MessageDisplay"] = "Internal error occurred. Unable to save settings.  No changes have been persisted.";
                TempData["MessageClass"] = "alert alert-warning";
                return OnGet();
            }

            // Starts with every instance name in the database; each processed card removes its
            // own. Example: database A, B, C and cards global, A, C, D leave B in the list, so B
            // is deleted below, while D is created as a new provider.
            List<string?> instanceNameComparer = new List<string>();
            // Maintain a list of instance names, so if something is NOT in the collection that we receive, we truly DELETE it from the database
            foreach (var provider in actualSettings.Providers)
            {
                instanceNameComparer.Add(provider.GetProviderSettings().InstanceName);
            }

            foreach (var card in coll.Items)
            {
                Dictionary<string, UIDefinition>? uidef = null;
                object? dataContext = null;
                BaseProviderSettingsModel? dataContextSettings = null;

                // The global card writes straight onto the settings object using the
                // PIMSettingProperties definitions.
                if (card.ProviderId == "global")
                {
                    uidef = Settings.PIMSettingProperties;
                    dataContext = actualSettings;
                    // dataContextSettings is not defined for globals
                }
                else
                {
                    var provider = actualSettings.Providers.Find(p => (p.GetProviderSettings().InstanceName == card.InstanceName));
                    // A card with no database counterpart was added in this session, so a new
                    // provider is created and added to the settings.
                    if (provider == null)
                    {
                        provider = ProviderCollection.CreateNewProvider(card.ProviderId, card.InstanceName, false, null);
                        if (provider != null)
                        {
                            actualSettings.Providers.Add(provider);
                        }
                    }
                    uidef = provider?.GetProviderUIState().GetProviderSettingsUI();
                    dataContextSettings = provider?.GetProviderSettings();
                    dataContext = dataContextSettings;
                    instanceNameComparer.Remove(card.InstanceName);
                }

                // Stops before WriteSettingsToDatabase, so changes already applied to the
                // in-memory settings for earlier cards are discarded.
                if (uidef == null || dataContext == null)
                {
                    TempData["MessageDisplay"] = "Internal error occurred. Unable to save settings.  No changes have been persisted.";
                    TempData["MessageClass"] = "alert alert-warning";
                    return OnGet();
                }
                // New providers may not have the 'Enabled' field in the form, so we always need to set it here.
                // Global card will not have it at all
                if (dataContextSettings != null)
                {
                    // Enabled is copied for every provider card, modified or not.
                    dataContextSettings.Enabled = card.IsEnabled;
                }
                foreach (var setting in card.Items)
                {
                    // Only modified settings are written. The value goes through the definition's
                    // UIPutProp when present, otherwise through UIPutCachedData; with neither, the
                    // setting is skipped.
                    if (setting.IsModified)
                    {
                        if (uidef[setting.SettingName].UIPutProp != null)
                        {
                            uidef[setting.SettingName].UIPutProp?.Invoke(dataContext, setting.SettingValue);
                        }
                        else if (uidef[setting.SettingName].UIPutCachedData != null)
                        {
                            uidef[setting.SettingName].UIPutCachedData?.Invoke(dataContext, setting.SettingValue);
                        }
                    }
                    // If the setting is 'hidden', we keep the value in the database but will not display it in the UI
                    // The value could be shown/destroyed via change of secondary provider setting or a field length change.
                }
            }

            // Names still left belong to providers whose cards were deleted from the session, so
            // they are removed before the write.
            foreach (var remaining in instanceNameComparer)
            {
                var provider = actualSettings.Providers.GetProviderByInstanceName(remaining, false);
                if (provider != null)
                {
                    actualSettings.Providers.Remove(provider);
                }
            }

            // Write the master settings container back to our data store
            actualSettings.WriteSettingsToDatabase();

            // Session state is now stale, clear it
            SettingsStateManagement.RemoveAllSettingsState(HttpContext.Session);

            // The restart notice is set before the re-render, so the same response shows it.
            TempData["MessageDisplay"] = "Modified settings have been applied. Authentication Manager is restarting and will be available shortly.  You can log in again after a brief wait.";
            TempData["MessageClass"] = "alert alert-warning";

            // Set GlobalErrorState so that logins via non-refreshed browsers (with stale auth pages cached)
            // will remain unavailable until the application pool is restarted (which only happens when
            // Login::OnGet is called).
            GlobalState.GlobalErrorState = "Modified settings are being applied ... please wait ...";

            // Launch this into the background
            var task = Task.Run(() => {
                // The screen will transition to the login/logout page; expect that will take at least 5 seconds
                System.Threading.Tasks.Task.Delay(5000).Wait();
                // Runs in the background after a 5-second wait. A COM failure or any other
                // exception from the pool recycle is logged rather than thrown.
                bool recycleState = false;
                try
                {
                    recycleState = ProxyOnDemandManagerHelper.RecycleThisApplicationPool();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    LogManager.PrxLog.WriteError("Error: ProxyOnDemandManagerHelper.RecycleThisApplicationPool failed:");
                    LogManager.PrxLog.WriteException(ex);
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("Error: ProxyOnDemandManagerHelper.RecycleThisApplicationPool failed:");
                    LogManager.PrxLog.WriteException(ex);
                }
                // Set after the recycle attempt whatever its outcome, replacing the "being
                // applied" message.
                GlobalState.GlobalErrorState = string.Format("Modified settings have been applied, but Authentication Manager was not automatically restarted.  Please restart this service to have settings changes take effect.");
            });
            // Returns while the recycle is still pending; with the session state cleared, OnGet
            // reseeds from settings.
            return OnGet();
        }

        /// <summary>
        /// Discards all staged edits; the OnGet that follows reloads the current settings into the
        /// session.
        /// </summary>
        public IActionResult OnPostCancelSettingsChanges()
        {
            SettingsStateManagement.RemoveAllSettingsState(HttpContext.Session);
            return OnGet();
        }

        /// <summary>
        /// Adds a card for a new instance of the named provider type, created with the provider's
        /// defaults. It then sends the user to that card's edit page.
        /// </summary>
        public IActionResult OnPostAddProvider(string providerName)
        {
            var coll = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
            if (!ModelState.IsValid || coll == null || providerName == null)
            {
                TempData["MessageDisplay"] = "Internal error occurred - inconsistent state.  Cannot add provider.";
                TempData["MessageClass"] = "alert alert-warning";
                return OnGet();
            }

            // The collection picks an instance name not used by any existing card for this
            // provider type.
            string newInstanceName = coll.ComputeAvailableInstanceNameForProvider(providerName);
            var providerNew = ProviderCollection.CreateNewProvider(providerName, newInstanceName, false, null);
            if (providerNew == null)
            {
                TempData["MessageDisplay"] = $"Unable to create provider named {newInstanceName}.";
                TempData["MessageClass"] = "alert alert-warning";
                return OnGet();
            }

            var newGroup = UIGroupStateModelCollection.CreateNewGroupStateModel(providerNew, true);
            // Marked modified so OnPostApplyAllSettings treats the new card as a change and Apply
            // appears.
            newGroup.IsModified = true; // This needs to be true at this point; can be set to false later once we've applied all of these changes
            coll.Items.Add(newGroup);
            SettingsStateManagement.StoreSettingsState(HttpContext.Session, coll);
            return Redirect("~/Settings/Edit?card=" + newInstanceName);
        }
    }

    /// <summary>
    /// Keeps staged settings in the session under two keys. One holds the whole card collection;
    /// the other holds a single card being edited.
    /// </summary>
    public class SettingsStateManagement
    {
        internal const string SettingsCollectionSessionKey = "settings.collection";
        internal const string SettingsPageSessionKey = "settings.card";

        internal static void StoreSettingsState(ISession session, UIGroupStateModelCollection settingColl)
        {
            // Overwrites any earlier staged copy; the whole collection is re-serialized on each
            // store.
            session.SetString(SettingsStateManagement.SettingsCollectionSessionKey, JsonSerializer.Serialize<UIGroupStateModelCollection>(settingColl));
        }

        internal static UIGroupStateModelCollection? GetSessionSettingsState(ISession session)
        {
            UIGroupStateModelCollection? settings = null;

            try
            {
                // A missing key is parsed as "{}"; any deserialization failure becomes null.
                settings = JsonSerializer.Deserialize<UIGroupStateModelCollection>(session.GetString(SettingsStateManagement.SettingsCollectionSessionKey) ?? "{}");
            }
            catch (Exception)
            {
                settings = null;
            }

            // A collection with zero items is returned as null, the same as no state, which makes
            // OnGet reseed.
            if (settings?.Items.Count <= 0)
            {
                return null;
            }
            return settings;
        }

        /// <summary>
        /// Clears both the collection and the single-card copy, so no card edit outlives an apply
        /// or a cancel.
        /// </summary>
        internal static void RemoveAllSettingsState(ISession session)
        {
            session.Remove(SettingsStateManagement.SettingsCollectionSessionKey);
            session.Remove(SettingsStateManagement.SettingsPageSessionKey);
        }

        internal static void StoreCardSettingsState(ISession session, UIGroupStateModel settings)
        {
            session.SetString(SettingsStateManagement.SettingsPageSessionKey, JsonSerializer.Serialize(settings));
        }

        internal static UIGroupStateModel? GetCardSettingsState(ISession session)
        {
            UIGroupStateModel? settings = null;

            try
            {
                settings = JsonSerializer.Deserialize<UIGroupStateModel>(session.GetString(SettingsStateManagement.SettingsPageSessionKey) ?? "{}");
            }
            catch (Exception)
            {
                settings = null;
            }

            // Mirrors GetSessionSettingsState: a card with zero items is reported as null.
            if (settings?.Items?.Count <= 0)
            {
                return null;
            }
            return settings;
        }

        /// <summary>
        /// Clears only the single-card copy and leaves the staged collection in place.
        /// </summary>
        internal static void RemoveCardSettingsState(ISession session)
        {
            session.Remove(SettingsStateManagement.SettingsPageSessionKey);
        }
    }
}
