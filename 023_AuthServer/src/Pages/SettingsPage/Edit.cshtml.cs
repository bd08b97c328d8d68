/*
 * Edits one provider settings card held in session state. OnGet takes a working copy of the card,
 * either the card state already stored or the matching entry from the full settings collection,
 * and each POST handler changes that copy and stores it back. Enabling, testing and applying build
 * a provider from the card, run its configuration test, and copy back read-only values the test
 * may have changed. Apply puts the card into the collection and clears the card state, while
 * cancel clears it and drops a newly created card. Errors go into TempData, and handlers that
 * still know the card call OnGet directly to re-render the page in the same response.
 */
using AuthServer.CoreServices;
using AuthServer.Providers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace AuthServer.Pages.SettingsPage
{
    /// <summary>
    /// Every handler needs the AuthMgrSettingsAccessRight policy, and requests must carry an
    /// antiforgery token.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize(policy: "AuthMgrSettingsAccessRight")]    
    public class EditModel : PageModel
    {
        /// <summary>
        /// The message and error pairs hold the alert text and its CSS class; "invisible" hides the
        /// alert until OnGet sets text from TempData.
        /// </summary>
        public string MessageDisplay = String.Empty;
        public string MessageClass = "invisible";
        public string ErrorMessage = String.Empty;
        public string ErrorClass = "invisible";
        /// <summary>
        /// True when the card or any of its items has unapplied changes, which shows the Apply
        /// button.
        /// </summary>
        public bool DisplayApply;
        public bool CanBeEnabledDisabled;
        public bool IsEnabled;
        public string ProviderId = String.Empty;
        public string ProviderName = String.Empty;
        /// <summary>
        /// Set in OnGet to the working card's item list, so the page renders the card state rather
        /// than the full collection.
        /// </summary>
        public UIItemListStateModelCollection uiItems = new UIItemListStateModelCollection();
        /// <summary>
        /// Read from the full settings collection rather than from the card, so it reflects all
        /// cards in the session.
        /// </summary>
        public string CompleteAuthorityList = String.Empty;

        /// <summary>
        /// Without a card name there is nothing to edit, so the user goes back to the settings
        /// list.
        /// </summary>
        public IActionResult OnGet(string? card)
        {
            if (String.IsNullOrEmpty(card))
            {
                return RedirectToPage("/Settings/Index");
            }

            // An existing working copy is kept only when it belongs to the requested card; pending
            // edits on it survive reloads and the direct calls from the POST handlers.
            UIGroupStateModel? cardSettings = SettingsStateManagement.GetCardSettingsState(HttpContext.Session);
            if ((cardSettings == null) || (cardSettings.InstanceName != card) )
            {
                // The card is looked up by InstanceName in the full collection and stored as the
                // new working copy.
                UIGroupStateModelCollection? settings = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
                var settingFromSession = settings?.Items?.FirstOrDefault(p => p.InstanceName == card);
                // This covers a missing collection, no matching card, and a card whose Items is
                // null.
                if (settingFromSession?.Items == null)
                {
                    return RedirectToPage("/Settings/Index");
                }
                cardSettings = settingFromSession;
                SettingsStateManagement.StoreCardSettingsState(HttpContext.Session, settingFromSession);
            }            
            uiItems = cardSettings.Items;
            ProviderId = cardSettings.ProviderId;
            ProviderName = cardSettings.UIName;
            CanBeEnabledDisabled = cardSettings.CanBeEnabledDisabled;
            IsEnabled = cardSettings.IsEnabled;
            // Falls back to an empty string when the collection is gone from the session.
            CompleteAuthorityList = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session)?.GetAccountAuthorities() ?? string.Empty;
            
            // POST handlers set these keys and then call OnGet in the same request, so they are
            // read here before any redirect. Without an ErrorClass the error is shown with the
            // danger style.
            var errMsg = (string?) TempData["ErrorMessage"];
            if (errMsg != null)
            {
                ErrorClass = (string?)TempData["ErrorClass"] ?? "alert alert-danger";
                ErrorMessage = errMsg;
            }

            var msgDisplay = (string?)TempData["MessageDisplay"];
            if (msgDisplay != null)
            {
                MessageDisplay = msgDisplay;
                MessageClass = (string?)TempData["MessageClass"] ?? "alert alert-danger";
            }

            //turn on Apply button if any items have been modified
            DisplayApply = (cardSettings.IsModified || uiItems.Where(p => p.IsModified).Count() > 0);

            return Page();
        }

        /// <summary>
        /// displayName is used only in validation messages. settingValue is checked and normalized
        /// for the item's UISettingType before it replaces the stored value.
        /// </summary>
        public IActionResult OnPostUpdateSingleSetting(string? settingName, string? settingValue, string? displayName)
        {
            // Stays null until the card state is found, so a failure before that point redirects
            // to the list instead of re-rendering.
            var card = (string?)null;
            try
            {
                if (!ModelState.IsValid)
                {
                    throw new ApplicationException(string.Format("Please enter a value for \"{0}\"", settingName));
                }

                UIGroupStateModel? cardSettings = SettingsStateManagement.GetCardSettingsState(HttpContext.Session);
                if ((cardSettings == null) )
                {
                    throw new ApplicationException(string.Format("Could not find session state; session timed out."));
                }

                card = cardSettings.InstanceName;

                //update on screen values for a single setting
                var item = cardSettings.Items.Find(p => p.SettingName == settingName);
                if (item == null)
                {
                    throw new ApplicationException("Invalid setting name provided to update Authentication Manager setting.");
                }

                //sanitize and check input value
                bool IsEncoded = CheckValueByDataType(item.UISettingType, displayName, ref settingValue);
                if (IsEncoded)
                {
                    settingValue = DecodeInput(settingValue);
                }
                // Lowercasing comes after decoding. These values pass through the generic branch
                // of the check, which trims them.
                if (item.UISettingType == UIDataType.isStringLowerCase)
                {
                    settingValue = settingValue?.ToLower() ?? String.Empty;
                }

                //Check to see if value has been set
                if (!item.SettingValue.Equals(settingValue))
                {
                    item.SettingValue = settingValue ?? string.Empty;
                    item.IsModified = true;
                }
                // The card is stored even when nothing changed.
                SettingsStateManagement.StoreCardSettingsState(HttpContext.Session, cardSettings);
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
            }

            // When the card is known, the page is rendered directly so the TempData error set
            // above is shown in this response.
            if (card != null)
            {
                return OnGet(card);
            }
            else
            {
                return RedirectToPage("/Settings/Index");
            }
        }

        /// <summary>
        /// Update values for the card based on checkbox Enabled value, execute checks to test card
        /// </summary>
        public async Task<IActionResult> OnPostUpdateEnabled(string? settingName, string? settingValue)
        {
            var card = (string?)null;
            try
            {
                // Unlike the single-setting handler, the session is checked before ModelState.
                var cardSettings = SettingsStateManagement.GetCardSettingsState(HttpContext.Session);
                if ((cardSettings == null))
                {
                    throw new ApplicationException(string.Format("Could not find session state; session timed out."));
                }

                if (!ModelState.IsValid)
                {
                    throw new ApplicationException(string.Format("Unexpected state to Update Enabled functionality (setting {0}).", settingName));
                }

                if ((settingName != "Enabled") || ( settingValue != "on" && settingValue != "off") )
                {
                    throw new ApplicationException(string.Format("Unexpected parameters to Update Enabled functionality (setting {0}, value {1}.", settingName, settingValue));
                }

                //Confirm that setting can be saved if item has been enabled
                if ( settingValue == "on")   
                {
                    // An empty test result means success. When no provider can be built from the
                    // card, the result is also empty, so enabling goes ahead.
                    var testProvider = ProviderCollection.CreateNewProviderFromModel(cardSettings);
                    // Builds an absolute URL to the login page's MFAcallback handler from the
                    // current request, for the provider to use while checking its prerequisites.
                    var callBackPath = Url.PageLink("/Account/Login/Index", "MFAcallback");
                    var testProviderResults = testProvider == null ? string.Empty : await testProvider.TestProviderConfiguration(callBackPath, true);

                    //update settings in UI that get updated during a test of the settings
                    if (testProvider != null)
                    {
                        foreach (var item in testProvider.GetProviderUIState().GetProviderSettingsUI())
                        {
                            var updatedItem = cardSettings.Items.Find(x => (x.SettingName == item.Key));
                            // Only items the user cannot edit are overwritten with the tested
                            // provider's values; editable items keep what the user entered.
                            if (updatedItem != null && updatedItem.HasEditPermission == false)
                            {
                                //update model XX item from testProvider XX item
                                string? testVal = item.Value.UIGetProp(testProvider.GetProviderSettings());
                                if (testVal != updatedItem.SettingValue)
                                {
                                    updatedItem.SettingValue = testVal;
                                    updatedItem.IsModified = true;
                                    cardSettings.IsModified = true;
                                }
                                // The item is hidden only when the provider defines UIHideItem and
                                // it returns true for the current provider settings.
                                updatedItem.IsVisible = (item.Value.UIHideItem != null && item.Value.UIHideItem(testProvider.GetProviderSettings()) ? false : true);
                            }
                        }
                    }

                    // On failure the values copied back from the test are still stored, but
                    // IsEnabled is left unchanged and the error is shown on the re-rendered card.
                    if (!( string.IsNullOrEmpty(testProviderResults) ) )
                    {
                        if (testProvider != null)
                        {
                            SettingsStateManagement.StoreCardSettingsState(HttpContext.Session, cardSettings);

                        }
                        card = cardSettings.InstanceName;
                        throw new ApplicationException(string.Format("Cannot enable this provider: {0}.",( testProviderResults ?? "Cannot save these settings - invalid configuration")));
                    }
                }

                card = cardSettings.InstanceName;
                // Reached for "off", and for "on" after a passing test; the card is flagged
                // modified in both cases so Apply is shown.
                cardSettings.IsEnabled = settingValue == "on";
                cardSettings.IsModified = true;
                SettingsStateManagement.StoreCardSettingsState(HttpContext.Session, cardSettings);
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
            }
            if (card != null)
            {
                return OnGet(card);
            }
            else
            {
                return RedirectToPage("/Settings/Index");
            }
        }

        /// <summary>
        /// Perform test of provider based on current settings
        /// </summary>

        public async Task<IActionResult> OnPostTestProvider()
        {
            //IMPORTANT!!!
            //depending on the provider used, provider settings can be updated during this test e.g. WritebackPicturePermission
            //hence the update to cardSettings after the provider instance test has been run
            var card = (string?)null;
            try
            {
                // card is set before the ModelState check, so even a validation failure re-renders
                // this card rather than going back to the list.
                var cardSettings = SettingsStateManagement.GetCardSettingsState(HttpContext.Session);
                if ((cardSettings == null))
                {
                    throw new ApplicationException(string.Format("Could not find session state; session timed out."));
                }
                card = cardSettings.InstanceName;

                if (!ModelState.IsValid)
                {
                    throw new ApplicationException(string.Format("Unexpected state to Test Provider functionality."));
                }

                //test configuration of Provider that is running
                var testProvider = ProviderCollection.CreateNewProviderFromModel(cardSettings);

                // get callback path - used when connecting to provider to check prerequisites
                var callBackPath = Url.PageLink("/Account/Login/Index", "MFAcallback");
                var testProviderResults = testProvider == null ? string.Empty : await testProvider.TestProviderConfiguration(callBackPath, true);

                //update settings in UI that get updated during a test of the settings
                if (testProvider != null)
                {
                    // Same copy-back as in the Enabled handler: values and visibility of
                    // non-editable items follow the tested provider, and any change flags the item
                    // and the card as modified.
                    foreach (var item in testProvider.GetProviderUIState().GetProviderSettingsUI())
                    {
                        var updatedItem = cardSettings.Items.Find(x => (x.SettingName == item.Key));
                        if (updatedItem != null && updatedItem.HasEditPermission == false)
                        {
                            //update model XX item from testProvider XX item
                            string? testVal = item.Value.UIGetProp(testProvider.GetProviderSettings());
                            if (testVal != updatedItem.SettingValue)
                            {
                                updatedItem.SettingValue = testVal;
                                updatedItem.IsModified = true;
                                cardSettings.IsModified = true;
                            }
                            updatedItem.IsVisible = (item.Value.UIHideItem != null && item.Value.UIHideItem(testProvider.GetProviderSettings()) ? false : true);
                        }
                    }
                }
                // Stored whether the test passed or failed, so values changed by the test are kept
                // either way.
                SettingsStateManagement.StoreCardSettingsState(HttpContext.Session, cardSettings);
                card = cardSettings.InstanceName;

                if ( string.IsNullOrEmpty(testProviderResults) )
                {
                    // A pass is reported through the error slot, with its class overridden to the
                    // success style.
                    TempData["ErrorMessage"] = "Test passed required checks.";
                    //If any warnings, display instead of "success" style
                    TempData["ErrorClass"] = "alert alert-success";
                    // Whether WarningMessage is visible was set by the copy-back loop above,
                    // through the provider's UIHideItem.
                    var warningFlag = cardSettings.Items.Find(p => (p.SettingName == "WarningMessage"))?.IsVisible ?? false;
                    if (warningFlag)
                    {
                        TempData["ErrorMessage"] += " However, there are warning(s) listed below.";
                        TempData["ErrorClass"] = "alert alert-warning";

                    }
                }
                else
                {
                    // On failure no ErrorClass is set, so OnGet shows the message with the default
                    // danger style.
                    throw new ApplicationException(string.Format("Provider failed test of current configuration: {0}.", testProviderResults));
                }
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
            }
            if (card != null)
            {
                return OnGet(card);
            }
            else
            {
                return RedirectToPage("/Settings/Index");
            }            
        }

        /// <summary>
        /// Tests the card, then replaces its entry in the session's full collection and returns to
        /// the list. On any error the card state stays in place and the card is re-rendered.
        /// </summary>
        public async Task<IActionResult> OnPostApplyCardSettings()
        {
            var card = (string?)null;

            try
            {
                // ModelState is checked before card is known, so this failure redirects to the
                // list.
                if (!ModelState.IsValid)
                {
                    throw new ApplicationException(string.Format("Error in model state - please Discard Settings and try again"));
                }

                var settings = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);
                var cardSettings = SettingsStateManagement.GetCardSettingsState(HttpContext.Session);
                if ((settings == null) || (cardSettings == null))
                {
                    throw new ApplicationException(string.Format("Could not find session state; session timed out."));
                }
                
                //capture key request items in case of exception
                card = cardSettings.InstanceName;

                //test configuration of Provider that is running
                var testProvider = ProviderCollection.CreateNewProviderFromModel(cardSettings);

                // get callback path - used when connecting to provider to check prerequisites
                var callBackPath = Url.PageLink("/Account/Login/Index", "MFAcallback");
                // The test and copy-back always run, so read-only values are refreshed even for a
                // disabled card.
                var testProviderResults = testProvider == null ? string.Empty : await testProvider.TestProviderConfiguration(callBackPath, true);

                //update settings in UI that get updated during a test of the settings
                if (testProvider != null)
                {
                    foreach (var item in testProvider.GetProviderUIState().GetProviderSettingsUI())
                    {
                        var updatedItem = cardSettings.Items.Find(x => (x.SettingName == item.Key));
                        if (updatedItem != null && updatedItem.HasEditPermission == false)
                        {
                            //update model XX item from testProvider XX item
                            string? testVal = item.Value.UIGetProp(testProvider.GetProviderSettings());
                            if (testVal != updatedItem.SettingValue)
                            {
                                updatedItem.SettingValue = testVal;
                                updatedItem.IsModified = true;
                                cardSettings.IsModified = true;
                            }
                            updatedItem.IsVisible = (item.Value.UIHideItem != null && item.Value.UIHideItem(testProvider.GetProviderSettings()) ? false : true);
                        }
                    }
                }

                //Don't run test of provider if item was disabled - users can save a partial config
                if ( cardSettings.IsEnabled == false)
                {
                    testProviderResults = string.Empty;
                }
                if (!(string.IsNullOrEmpty(testProviderResults)))
                {

                    // A failed apply still stores the refreshed values, and the working copy stays
                    // open for correction.
                    if (testProvider != null)
                    {
                        SettingsStateManagement.StoreCardSettingsState(HttpContext.Session, cardSettings);

                    }
                    throw new ApplicationException(string.Format("{0}.  Mark as Disabled to save partial/incomplete settings.", (testProviderResults ?? "Cannot save these settings - invalid configuration")));
                }

                testProvider = null; //reset
                // Clearing IsNewlyCreated stops a later cancel from removing this card from the
                // collection.
                cardSettings.IsNewlyCreated = false;
                cardSettings.IsModified = true;

                // The first entry with the same InstanceName is removed and the working copy added
                // in its place, then the list is re-sorted with SortFunction. A card not yet in
                // the collection is simply added.
                var existingCard = settings?.Items.FirstOrDefault(p => p.InstanceName == cardSettings.InstanceName);
                if (existingCard != null)
                {
                    settings?.Items.Remove(existingCard);
                }
                settings?.Items.Add(cardSettings);
                settings?.Items.Sort(UIGroupStateModel.SortFunction);
                settings.IsCollectionModified = true;

                // Dropping the card state before storing the collection means the next OnGet for
                // this card copies it fresh from the collection. The change lives in the session
                // here, flagged by IsCollectionModified.
                SettingsStateManagement.RemoveCardSettingsState(HttpContext.Session);
                SettingsStateManagement.StoreSettingsState(HttpContext.Session,settings);
                // Clearing card makes the handler redirect to the list instead of re-rendering.
                card = null;
                settings = null;
                cardSettings = null;
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
            }
            if (card != null)
            {
                return OnGet(card);
            }
            return RedirectToPage("/Settings/Index");
        }

        //discard any temporary settings changes - any new instances are removed
        public IActionResult OnPostCancelSettingsChanges()
        {
            var settings = SettingsStateManagement.GetSessionSettingsState(HttpContext.Session);

            //if new card, then remove it from session state to remove it from the rendered UI
            var cardSettings = SettingsStateManagement.GetCardSettingsState(HttpContext.Session);
            // A newly created card is already in the collection, so cancelling its creation
            // removes that entry. Existing cards keep their collection entry, and only the working
            // copy is dropped.
            if ((settings != null) && (cardSettings != null) && cardSettings.IsNewlyCreated)
            {
                var existingCard = settings?.Items.FirstOrDefault(p => p.InstanceName == cardSettings.InstanceName);
                if (existingCard != null)
                {
                    settings?.Items.Remove(existingCard);
                }
                SettingsStateManagement.StoreSettingsState(HttpContext.Session,settings);
            }
            
            SettingsStateManagement.RemoveCardSettingsState(HttpContext.Session);

            return RedirectToPage("/Settings/Index");
        }

        /// <summary>
        /// Null or empty gives an empty string. With a '%' the value is URL-decoded as UTF-8 and
        /// then HTML-decoded, so "a%20b&amp;amp;c" becomes "a b&amp;c", and '+' also becomes a
        /// space in that case. Without '%', only HTML entities are decoded, so "a+b&amp;amp;c"
        /// becomes "a+b&amp;c".
        /// </summary>
        public static string DecodeInput(string? val)
        {
            if (!String.IsNullOrEmpty(val))
            {
                if (val.IndexOf("%") != (-1))
                {
                    return HttpUtility.HtmlDecode(HttpUtility.UrlDecode(val,Encoding.UTF8));
                }
                return HttpUtility.HtmlDecode(val);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// settingName is used only in error messages; callers pass the display name. Validation
        /// failures throw ApplicationException, whose message reaches the user through TempData.
        /// The return value tells the caller whether to run DecodeInput.
        /// </summary>
        private bool CheckValueByDataType(UIDataType uiDataType, string settingName, ref string? settingValue)
        {
            bool IsEncoded = false;
            if (uiDataType == UIDataType.isBoolean)
            {
                // Boolean input must be non-empty.
                if (String.IsNullOrEmpty(settingValue))
                {
                    throw new ApplicationException(string.Format("Please enter a value for \"{0}\"", settingName));
                }
                // Checkbox values "on" and "off", in any case, become "True" and "False". Any
                // other text must parse as a boolean and is kept unchanged, so "true" stays
                // lowercase.
                if (settingValue.ToLower() == "on") //special handling for checkbox on and blank, set values to true and false strings
                {
                    IsEncoded = true;
                    settingValue = "True";
                }
                else
                {
                    if (settingValue.ToLower() == "off")
                    {
                        IsEncoded = true;
                        settingValue = "False";
                    }
                    else
                    {
                        bool bVal = false;
                        if (!Boolean.TryParse(settingValue, out bVal))
                        {
                            throw new ApplicationException(string.Format("Invalid setting value '{0}' provided to update setting name '{1}'.", settingValue, settingName));
                        }
                    }
                }
            }
            else
            {
                if (uiDataType == UIDataType.isNumeric)
                {
                    int tmp = 0;
                    // Numeric values must parse as a 32-bit integer and are kept as posted, not
                    // trimmed or decoded; a null value fails here.
                    if (!Int32.TryParse(settingValue, out tmp))
                    {
                        throw new ApplicationException(string.Format("Invalid setting value {0} provided to update setting name {1}.", settingValue, settingName));
                    }
                }
                else
                {
                    if (uiDataType == UIDataType.isURI)
                    {
                        IsEncoded = false;

                        // Decoding happens before validation, so an encoded forbidden character
                        // such as "%20" becomes a space and is rejected.
                        settingValue = DecodeInput(settingValue);
                        settingValue = settingValue.Trim();
                        if (String.IsNullOrEmpty(settingValue))
                        {
                            throw new ApplicationException(string.Format("Please enter a value for \"{0}\"", settingName));
                        }
                        if (!Regex.IsMatch(settingValue, "^(http|https)://[^" + @Regex.Escape("[") + "\" ,;<>()@\\]\\\\]+$"))
                        {
                            throw new ApplicationException(string.Format("\"{0}\" cannot contain the following characters: \"( )\",;<>@[\\]\". Please provide a value in http://<server> or https://<server> format.", settingName));
                        }
                        if (settingValue.Last() != '/')
                        {
                            settingValue = settingValue + "/";
                        }

                    }
                    else if (uiDataType == UIDataType.isDNSname)
                    {
                        settingValue = settingValue?.Trim() ?? string.Empty;

                        if (String.IsNullOrEmpty(settingValue))
                        {
                            throw new ApplicationException(string.Format("Please enter a value for \"{0}\"", settingName));
                        }
                        // Only letters, digits, dots and hyphens pass; decoding such a value
                        // afterwards leaves it unchanged.
                        if (!Regex.IsMatch(settingValue, @"^[A-Za-z0-9.\-]+$"))
                        {
                            throw new ApplicationException(string.Format("\"{0}\" is a DNS name and must be only the following characters: A-Z 0-9 - .", settingName));
                        }
                        IsEncoded = true;
                    }
                    else
                    {
                        // All other types, including lowercase strings, are only trimmed here and
                        // decoded by the caller.
                        settingValue = settingValue?.Trim() ?? string.Empty;
                        IsEncoded = true;
                    }
                }
            }
            return IsEncoded;
        }                
    }

}
