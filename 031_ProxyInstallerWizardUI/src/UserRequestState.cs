namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Captures user or environment circumstances that affect whether or not to install a given
  /// package.
  /// </summary>
  public enum UserRequestState
  {
    /// <summary>
    /// Neither user-request nor environment availability checks have been evaluated for the package.
    /// </summary>
    Unspecified,

    /// <summary>
    /// The package should be installed.
    /// </summary>
    Install,

    /// <summary>
    /// The package should be uninstalled.
    /// </summary>
    Remove,

    /// <summary>
    /// The package should be upgraded.
    /// </summary>
    Upgrade,

    /// <summary>
    /// The package should not be touched.
    /// </summary>
    LeaveAlone,
  }
}
