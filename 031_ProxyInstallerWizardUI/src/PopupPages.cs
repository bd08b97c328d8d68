namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// List of pages that can be displayed as part of the wizard.
  /// </summary>
  public enum PopupPages
  {
    /// <summary>
    /// SQL database picker.
    /// </summary>
    SqlDatabasePicker,

    /// <summary>
    /// SQL server picker.
    /// </summary>
    SqlServerPicker
  }
}
