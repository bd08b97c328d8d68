/*
 * Warning page view with a readable and writable upgrade-acceptance flag.
 */
namespace ProxyInstallerWizardUI
{
  public interface IUpgradeAzureADWarningView : IWizardPageView
  {
    bool upgradeAccepted { get; set; }
  }
}
