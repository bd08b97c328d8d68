namespace AuthServer.Providers
{
    /// <summary>
    /// Windows native authentication: the login page checks the credentials itself, so it adds no
    /// scheme to the authentication builder.
    /// </summary>
    public class WindowsProvider : BaseProvider
    {
        public WindowsProvider(WindowsProviderSettingsModel settings, WindowsProviderDirectory directory) : base(settings, directory, (int)CardSortOrderEnum.Windows) { }

        public override BaseProviderUIState GetProviderUIState()
        {
            return new WindowsProviderUIState((WindowsProviderSettingsModel)_settings);
        }

        public override string GetThirdPartyProviderDNSnames() { return string.Empty; }

        public override void AddAuthProviderToBuilder(Microsoft.AspNetCore.Authentication.AuthenticationBuilder authBuilder)
        {
        }
    }
}
