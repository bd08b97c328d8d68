using System.Diagnostics.CodeAnalysis;


namespace AuthServer.CoreServices
{
    /// <summary>
    /// An external identity provider entry. The parameterised constructor sets all required
    /// members, and the empty one needs an object initializer.
    /// </summary>
    public class ExternalIdentityProvider
    {
        public required string idp;
        public required bool enabled; // sometimes gets added after we have created the settings objects, easier to manage here
        public required string idpAuthorityName;

        [SetsRequiredMembers]
        public ExternalIdentityProvider(string idp, bool enabled, string idpAuthorityName)
        {
            this.idp = idp;
            this.enabled = enabled;
            this.idpAuthorityName = idpAuthorityName;
        }
        public ExternalIdentityProvider()
        {
        } // still need a default constructor for system stuff
    }
}
