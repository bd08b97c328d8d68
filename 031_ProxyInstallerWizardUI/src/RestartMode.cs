namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Enumeration of the reboot modes supported by the installer.
  /// </summary>
  public enum RestartMode
  {
    /// <summary>
    /// A reboot is not required.
    /// </summary>
    None,

    /// <summary>
    /// The machine should be restarted after installation is complete.
    /// </summary>
    RestartAfterComplete,

    /// <summary>
    /// The machine should be rebooted immediately to continue installation.
    /// </summary>
    RestartWithResume
  }
}
