/*
 * Four SQL authentication choices, numbered zero to three in declaration order.
 */
namespace Proxy.Entity
{
    public enum SqlAuthenticationType
    {
        WindowsIntegrated,
        SqlAccountExplicitCredentials,
        WindowsExplicitCredentials,
        AzureADExplicitCredentials
    }
}
