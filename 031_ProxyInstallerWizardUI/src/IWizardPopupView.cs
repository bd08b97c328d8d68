namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for a popup window shown as part of the wizard.
  /// </summary>
  public interface IWizardPopupView
  {
    /// <summary>
    /// Gets the underlying native user interface object.
    /// </summary>
    object NativeUIObject { get; }
  }
}
