namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Enumeration of supported installation modes
  /// </summary>
  public enum InstallationModeEnum
  {
    /// <summary>
    /// Values 0 to 3 are fixed; the rest follow on implicitly, so add new members at the end.
    /// </summary>
    Layout = 0,             // Layout Source
    Repair = 1,
    Remove = 2,             // Run unattended or interactive uninstalls

    NewQuick = 3,
    NewDatabaseOnly,

    ContinueInstallation,
    ModifyExistingInstallation,

    DetectInstallationMode,
  }
}
