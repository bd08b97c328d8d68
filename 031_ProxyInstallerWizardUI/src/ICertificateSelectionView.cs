using System;
using System.Collections.Generic;
using PrxCertificateLib;

namespace ProxyInstallerWizardUI
{
  public interface ICertificateSelectionView : IWizardPageView
  {
    /// <summary>
    /// Raised when the user asks to list the certificates again.
    /// </summary>
    event EventHandler RequestRefresh;

    /// <summary>
    /// Raised when the user asks to run the certificate wizard.
    /// </summary>
    event EventHandler RequestWizard;

    List<CertificateInfo> AvailableCertificates { get; set; }

    /// <summary>
    /// -1 when none is selected.
    /// </summary>
    int SelectedCertificateIndex { get; set; }

    string FQDN { set; }
  }
}
