/*
 * Page view for picking a certificate by thumbprint. It raises SecretCertWizard events and reports
 * whether the selected certificate is in a store.
 */
using System.Security.Cryptography.X509Certificates;

namespace ProxyInstallerWizardUI
{
  public delegate void SecretCertWizardEventHandler(object sender, SecretCertWizardEventArgs e);

  public interface ISecretCertificateView : IWizardPageView
  {
    event SecretCertWizardEventHandler SecretCertWizard;


    string SecretCertThumbprint { get; set; }
    bool SelectedCertIsInStore { get; }
  }
}
