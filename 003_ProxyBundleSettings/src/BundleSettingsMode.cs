namespace ProxyBundleSettings
{
    /// <summary>
    /// The step of the installer bundle that the command line selects.
    /// </summary>
    public enum BundleSettingsMode
    {
        InstallOrUpgrade,
        Remove,
        Preflight,
        RemovePreflight,
    }
}
