/*
 * Page view with a readable and writable flag for license acceptance.
 */
namespace ProxyInstallerWizardUI
{
  public interface ILicenseAgreementView : IWizardPageView
  {
    bool licenseAgreementAccepted { get; set; }
  }
}
