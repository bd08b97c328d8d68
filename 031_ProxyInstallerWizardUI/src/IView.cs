namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for the core wizard view.
  /// </summary>
  public interface IView
  {
    /// <summary>
    /// Gets the interface to display notification messages to the user.
    /// </summary>
    INotificationView NotificationView { get; }
  }
}
