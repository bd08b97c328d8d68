namespace ProxyInstallerWizardUI
{
  using System.Threading.Tasks;

  /// <summary>
  /// Interface for the core wizard presenter.
  /// </summary>
  public interface IWizardPresenter
  {
    /// <summary>
    /// Performs page-load activities.
    /// </summary>
    Task Load();

    /// <summary>
    /// Performs validation of input on the page.
    /// </summary>
    Task Validate();

    /// <summary>
    /// Saves user-entered data for the page.
    /// </summary>
    Task SaveState();
    /// <summary>
    /// Gets the name of the page.
    /// </summary>
    string PageName { get; }
    /// <summary>
    /// Gets the description of the page to use in the sidebar.
    /// </summary>
    string PageDescription { get;  }

    /// <summary>
    /// Performs cancellation activities for the page.
    /// </summary>
    Task Cancel();
  }
}
