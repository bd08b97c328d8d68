/*
 * Page view that only receives a message string to display.
 */
namespace ProxyInstallerWizardUI
{
  public interface ITextPageView : IWizardPageView
  {
    string Message { set; }
  }
}
