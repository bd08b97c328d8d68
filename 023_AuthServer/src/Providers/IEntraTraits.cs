using Proxy.Identity.PIMInterfaceAbstract;

using Microsoft.AspNetCore.Identity;

namespace AuthServer.Providers
{
    // This interface defines the required properties and methods for the Entra ID provider
    // use this interface to implement all the methods and
    // properties as listed.
    //
    public interface IEntraTraits
    {
        /// <summary>
        /// Read-only ordering value that decides where this provider's card appears among the other
        /// sign-in choices.
        /// </summary>
        CardSortOrderEnum SortOrder { get; }

        // Endpoints take the settings model so that the implementing
        // class builds them from the configured tenant id and other
        // values rather than from fixed values.
        //

        string AppTokenAuthorityURL(EntraIDProviderSettingsModel model);

        string ProviderId { get; }
        /// <summary>
        /// UIName and UIDescription are display text only; ProviderId is the value code should
        /// match on.
        /// </summary>
        string UIName { get; }

        string UIDescription { get; }

        // End User endpoint to sign in...
        string EndUserSigninEndpoint(EntraIDProviderSettingsModel model);

        /// <summary>
        /// This endpoint is built from the settings model too, so it follows the configured tenant.
        /// </summary>
        string MicrosoftGraphEndpoint(EntraIDProviderSettingsModel model);
    }
}
