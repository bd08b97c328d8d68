// IOnDemandApplicationConfigurationModel.cs

namespace ProxyInstallerWizardUI
{
  using ProxyDbHelper;

  /// <summary>
  /// Interface for the on-demand application configuration wizard page.
  /// </summary>
  internal interface IOnDemandApplicationConfigurationView : IWizardPageView
  {
    #region Properties

    /// <summary>
    /// Gets or sets the user's On-Demand Application Access selection.
    /// </summary>
    OnDemandApplicationAccessType OnDemandApplicationAccess { get; set; }

    #endregion
  }
}
