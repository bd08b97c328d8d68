namespace ProxyInstallerWizardUI
{
  public interface IDatabaseUpgradeWizardView : IWizardPageView
  {
    bool UpgradeSQLExpressInstance { get; set; }
    string currentSqlVersion { set; }
    string distributionSqlVersion { set; }

    /// <summary>
    /// When set, the upgrade is required and cannot be declined.
    /// </summary>
    bool RequireupgradeSqlExpressInstallation { set; }
  }
}
