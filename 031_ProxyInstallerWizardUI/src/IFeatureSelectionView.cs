/*
 * Page view for choosing the installation mode and the SQL Express option. Its set-only flags tell
 * the page what is already present and how to limit the choices.
 */
namespace ProxyInstallerWizardUI
{
  public interface IFeatureSelectionView : IWizardPageView
  {
    InstallationModeEnum InstallationMode { get; set; }
    bool InstallSqlExpress { get; set; }
    bool SQLExpressAlreadyPresent { set; }
    bool RestrictSelectionToModifyExistingInstallation { set; }
    bool RestrictSelectionToNewDatabaseOnly { set; }
  }
}
