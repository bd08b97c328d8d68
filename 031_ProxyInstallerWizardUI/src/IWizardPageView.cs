namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for actions common to all wizard pages.
  /// </summary>
  public interface IWizardPageView
  {
    /// <summary>
    /// Gets the underlying native user interface object.
    /// </summary>
    object NativeUIObject { get; }

    /// <summary>
    /// Gets the interface to display notification messages to the user.
    /// </summary>
    INotificationView NotificationView { get; }

    /// <summary>
    /// Enable/disable the user editing ability of the page.
    /// </summary>
    void EnableUI(bool Enable);

    /// <summary>
    /// Puts default focus on the first enabled control on the page.
    /// </summary>
    void ResetDefaultFocus();
  }
}
