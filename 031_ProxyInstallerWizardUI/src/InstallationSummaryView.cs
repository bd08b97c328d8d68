using System.Collections.Generic;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The settings the installation uses and what happens to each package.
    /// </summary>
    public class InstallationSummaryView : WizardViewBaseUserControl, IInstallationSummaryView
    {
        private readonly ListView parameters, packages;

        public InstallationSummaryView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            parameters = table.Row(null, new ListView { View = View.Details, Height = 260, FullRowSelect = true });
            parameters.Columns.Add("Setting", 250);
            parameters.Columns.Add("Value", 480);
            packages = table.Row(null, new ListView { View = View.Details, Height = 220, FullRowSelect = true });
            packages.Columns.Add("Package", 300);
            packages.Columns.Add("Installed", 130);
            packages.Columns.Add("Action", 130);
            packages.Columns.Add("New version", 130);
        }

        public List<KeyValuePair<string, string>> SummaryParameters
        {
            set
            {
                this.OnUIThread(() =>
                {
                    parameters.Items.Clear();
                    foreach (KeyValuePair<string, string> parameter in value)
                        parameters.Items.Add(new ListViewItem(new[] { parameter.Key, parameter.Value }));
                });
            }
        }

        public List<PackagePlanInfo> PackagesToInstall
        {
            set
            {
                this.OnUIThread(() =>
                {
                    packages.Items.Clear();
                    foreach (PackagePlanInfo package in value)
                        packages.Items.Add(new ListViewItem(new[] { package.Id, package.InstalledVersion?.ToString() ?? "", package.Action.ToString(), package.TargetVersion?.ToString() ?? "" }));
                });
            }
        }

        /// <summary>
        /// The package rows as shown: package, installed version, action, new version.
        /// </summary>
        public List<string[]> PackageRows => this.OnUIThread(() => Rows(packages));

        public List<string[]> ParameterRows => this.OnUIThread(() => Rows(parameters));

        private static List<string[]> Rows(ListView list)
        {
            List<string[]> rows = new List<string[]>();
            foreach (ListViewItem item in list.Items)
            {
                string[] row = new string[item.SubItems.Count];
                for (int i = 0; i < row.Length; i++)
                    row[i] = item.SubItems[i].Text;
                rows.Add(row);
            }
            return rows;
        }
    }
}
