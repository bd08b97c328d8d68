/*
 * Write-only error finish page that takes a cancel flag and the error text.
 */
namespace ProxyInstallerWizardUI
{
  public interface IFinishWithErrorView : IWizardPageView
  {
    bool WizardWasCanceled { set; }
    string ErrorMessage { set; }
  }
}
