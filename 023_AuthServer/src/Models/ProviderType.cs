/*
 * Provider kinds: internal or external identity, MFA, or None (-1).
 */
namespace AuthServer.Models
{
    public enum ProviderType
    {
        None = -1,
        IdentityProviderInternal = 0,
        IdentityProviderExternal = 1,
        MFAProvider = 2,
    }
}
