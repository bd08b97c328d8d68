/*
 * Status codes for JSON responses and provider categories; ProviderType.None is -1, not zero.
 */
using AuthServer.Providers;
namespace AuthServer.CoreServices
{
  public enum JSONStatus
  {
    OK = 0,
    Error = 1,
    Fatal = 2,
    FatalRedirect = 3,
  }
  public enum ProviderType
  {
    None = -1,
    IdentityProviderInternal = 0,
    IdentityProviderExternal = 1,
    MFAProvider = 2
  }
}
