using System.Diagnostics.CodeAnalysis;

namespace AuthServer.Providers
{
    /// <summary>
    /// Utility class used to capter the static description of a provider, including its UIName, so
    /// this information is managed in one place and can be used dynamically when necessary (such as when constructing
    /// a user selection list).
    /// </summary>
    public class ProviderDescription
    {
        /// <summary>
        /// Lets callers use the constructor without object-initializer syntax while the properties
        /// stay required.
        /// </summary>
        [SetsRequiredMembers]
        public  ProviderDescription(string providerid, string uiname, string uidescription) 
        {
            ProviderId = providerid;
            UIName = uiname;
            UIDescription = uidescription;
        }
        public required string ProviderId { get; init; }
        public required string UIName { get; init; }
        public required string UIDescription { get; init; }
    }
}
