/*
 * Page view for summarizing an existing installation. The presenter pushes in component details,
 * schema versions and the SQL target, and reads back each component's local-install choice.
 */
namespace ProxyInstallerWizardUI
{
  public interface IExistingInstallationSummaryView : IWizardPageView
  {
    EISVComponentInfo2 GWSComponent { get; set; }
    EISVComponentInfo2 WCComponent { get; set; }
    EISVComponentInfo2 PIMComponent { get; set; }
    EISVComponentInfo2 WEBAPPSComponent { get; set; }
    /// <summary>
    /// These are set-only, so the view can show both schema versions but the presenter cannot read
    /// them back.
    /// </summary>
    int DBDatabaseSchemaVersion { set; }
    int BundleDatabaseSchemaVersion { set; }

    string SQLServerInstance { set; }
    string SQLDatabase { set; }

    UserRequestState GWSLocalInstallRequested { get; set; }
    UserRequestState WCLocalInstallRequested { get; set; }
    UserRequestState PIMLocalInstallRequested { get; set; }
    UserRequestState WEBAPPSLocalInstallRequested { get; set; }
  }
}
