/*
 * Write-only finish page: the presenter sets its message type and installation mode.
 */
namespace ProxyInstallerWizardUI
{
  public interface IFinishView : IWizardPageView
  {
    FinishMessageType FinishMessage { set; }
    InstallationModeEnum InstallationMode { set; }
  }
}
