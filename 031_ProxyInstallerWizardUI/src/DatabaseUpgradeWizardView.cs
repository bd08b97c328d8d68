using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public class DatabaseUpgradeWizardView : WizardViewBaseUserControl, IDatabaseUpgradeWizardView
    {
        private readonly Label current, distribution;
        private readonly CheckBox upgrade;

        public DatabaseUpgradeWizardView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            current = table.Row("Installed SQL Server:", ViewLayout.Text(""));
            distribution = table.Row("Bundled SQL Server:", ViewLayout.Text(""));
            upgrade = table.Row(null, new CheckBox { Text = "Upgrade the SQL Express instance during this installation", AutoSize = true });
        }

        public bool UpgradeSQLExpressInstance
        {
            get { return this.OnUIThread(() => upgrade.Checked); }
            set { this.OnUIThread(() => upgrade.Checked = value); }
        }

        public string currentSqlVersion { set { this.OnUIThread(() => current.Text = value); } }
        public string distributionSqlVersion { set { this.OnUIThread(() => distribution.Text = value); } }
        public bool RequireupgradeSqlExpressInstallation { set { this.OnUIThread(() => upgrade.Enabled = !value); } }
    }
}
