using static Proxy.Log.LogManager;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// After a SQL Express package has installed, the local instance is the bundled SQL Server
    /// release, which is what the model records.
    /// </summary>
    public class SQLExpressExecuteProcessing : IPackageSpecificExecuteProcessing
    {
        private IGWSystemInstallationModel model;

        public SQLExpressExecuteProcessing(IGWSystemInstallationModel Model)
        {
            model = Model;
        }

        public void PostExecute(string PackageId, int ExecuteResult)
        {
            model.SqlVersionNumber = new System.Version(ProxySQLExpressManagement.SQLDistributionMajorVersion, 0, ProxySQLExpressManagement.SQLDistributionBuildNumber);
            model.SqlVersionDescription = ProxySQLExpressManagement.SQLDistributionDescription;
            model.requireupgradeSqlExpressInstallation = false;
            PrxLog.WriteInfo("SQLExpressExecuteProcessing: {0} installed {1}", PackageId, model.SqlVersionDescription);
        }
    }
}
