namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for the windows user entry page.
  /// </summary>
  public interface IWindowsUserEntryView : IWizardPageView
  {
    /// <summary>
    /// Gets or sets the user's windows username.
    /// </summary>
    string Username { get; set; }

    /// <summary>
    /// Gets or sets the user's windows password.
    /// </summary>
    string Password { get; set; }
  }
}
