/*
 * Fixed settings for the consent pages: whether offline access is offered, the text shown for it,
 * and the two error messages used when checking a consent selection.
 */
namespace AuthServer.Pages.Consent
{
    public static class ConsentOptions
    {
        public static readonly bool EnableOfflineAccess = true;
        public static readonly string OfflineAccessDisplayName = "Offline Access";
        public static readonly string OfflineAccessDescription = "Access to your applications and resources, even when you are offline";

        public static readonly string MustChooseOneErrorMessage = "You must pick at least one permission";
        public static readonly string InvalidSelectionErrorMessage = "Invalid selection";
    }
}
