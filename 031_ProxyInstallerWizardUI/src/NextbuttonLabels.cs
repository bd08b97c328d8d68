namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Enumeration of possible values for the wizard "next" button label.
  /// </summary>
  public enum NextButtonLabels
  {
    /// <summary>
    /// The control should apply a generic "next" label.
    /// </summary>
    Next,

    /// <summary>
    /// The control should apply an "install" label.
    /// </summary>
    Install,

    /// <summary>
    /// The control should apply a "remove" label.
    /// </summary>
    Remove
  }
}
