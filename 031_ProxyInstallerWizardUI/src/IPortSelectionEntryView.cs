namespace ProxyInstallerWizardUI
{
  using System.Collections.Generic;

  /// <summary>
  /// Interface to use for the Gateway SSL Port wizard page.
  /// </summary>
  internal interface IPortSelectionEntryView : IWizardPageView
  {
    #region Properties

    /// <summary>
    /// Gets or sets the Gateway SSL protocol port.
    /// </summary>
    ushort GatewaySSLPort { get; set; }

    /// <summary>
    /// Gets or sets the Web protocol ports used by the system.
    /// </summary>
    List<long> WebSitePorts { get; set; }

    /// <summary>
    /// Sets whether or not the gateway panel should be enabled.
    /// </summary>
    bool EnableGatewayPanel { set; }


    /// <summary>
    /// Sets whether or not the web site panel should be enabled.
    /// </summary>
    bool EnableWebSitePanel { set; }

    #endregion

  }
}
