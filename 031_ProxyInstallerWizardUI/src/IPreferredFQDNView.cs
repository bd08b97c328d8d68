namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for the network name entry view.
  /// </summary>
  public interface IPreferredFQDNView : IWizardPageView
  {
    #region Properties

    /// <summary>
    /// Gets or sets the FQDN
    /// </summary>
    string FQDN { get; set; }

    /// <summary>
    /// Gets or sets the FQDN suggestion.
    /// </summary>
    string FQDNProposed { get; set; }

    #endregion
  }
}
