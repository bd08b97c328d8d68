/*
 * Presents a wizard page that offers to upgrade the local SQL Express instance. The constructor
 * fills the view from the installation model, and SaveState writes the user's choice back to that
 * model on a thread-pool task.
 */
using System;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    class DatabaseUpgradePresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel gwModel;
        private IDatabaseUpgradeWizardView view;
        private INotificationView notificationView;

        public DatabaseUpgradePresenter(IDatabaseUpgradeWizardView View, INotificationView NotificationView, IGWSystemInstallationModel GWModel)
        {
            PageName = "Microsoft SQL Server Express Upgrade";            
            PageDescription = "The SQLExpress database instance on this machine is eligible for upgrade.";

            notificationView = NotificationView;
            gwModel = GWModel;
            view = View;
            // Starts checked when an upgrade was already chosen or is required, so returning to
            // this page keeps the earlier choice.
            view.UpgradeSQLExpressInstance = gwModel.upgradeSqlExpressInstallation || gwModel.requireupgradeSqlExpressInstallation;
            view.currentSqlVersion = gwModel.SqlVersionDescription;
            view.distributionSqlVersion = "Microsoft SQL Server 2019 (CU32)";
            view.RequireupgradeSqlExpressInstallation = gwModel.requireupgradeSqlExpressInstallation;
        }

        public override async Task SaveState()
        {
            await Task.Run(() =>
            {
                // A required upgrade overrides the view, so unticking the box cannot turn it off.
                gwModel.upgradeSqlExpressInstallation = view.UpgradeSQLExpressInstance || gwModel.requireupgradeSqlExpressInstallation;

                if (!gwModel.upgradeSqlExpressInstallation)
                {
                    // Declining the upgrade also clears this flag.
                    gwModel.isSql2019beingInstalled = false;
                }

            });
        }

        public async override Task Validate()
        {
            await Task.Run(() =>
            {

            });
        }
    }
}
