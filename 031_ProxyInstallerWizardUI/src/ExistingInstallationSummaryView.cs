using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The farm database and, for each component, where and in which version it is installed,
    /// its warnings, and the operation chosen from those allowed.
    /// </summary>
    public class ExistingInstallationSummaryView : WizardViewBaseUserControl, IExistingInstallationSummaryView
    {
        private readonly Label database, schema;
        private readonly ComponentRow gws, wc, pim, webapps;
        private int dbSchemaVersion, bundleSchemaVersion;
        private string sqlServerInstance, sqlDatabase;

        private class ComponentRow
        {
            public Label State;
            public ComboBox Operation;
            public EISVComponentInfo2 Info = new EISVComponentInfo2();
        }

        public ExistingInstallationSummaryView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            database = table.Row("Database:", ViewLayout.Text(""));
            schema = table.Row("Database schema:", ViewLayout.Text(""));
            gws = AddComponent(table, "Gateway Server");
            wc = AddComponent(table, "Web Console");
            pim = AddComponent(table, "Authentication Manager");
            webapps = AddComponent(table, "Web Applications");
        }

        private static ComponentRow AddComponent(TableLayoutPanel table, string name)
        {
            return new ComponentRow
            {
                State = table.Row(name + ":", ViewLayout.Text("")),
                Operation = table.Row("", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }),
            };
        }

        public EISVComponentInfo2 GWSComponent { get { return gws.Info; } set { Show(gws, value); } }
        public EISVComponentInfo2 WCComponent { get { return wc.Info; } set { Show(wc, value); } }
        public EISVComponentInfo2 PIMComponent { get { return pim.Info; } set { Show(pim, value); } }
        public EISVComponentInfo2 WEBAPPSComponent { get { return webapps.Info; } set { Show(webapps, value); } }

        public int DBDatabaseSchemaVersion { set { dbSchemaVersion = value; ShowDatabase(); } }
        public int BundleDatabaseSchemaVersion { set { bundleSchemaVersion = value; ShowDatabase(); } }
        public string SQLServerInstance { set { sqlServerInstance = value; ShowDatabase(); } }
        public string SQLDatabase { set { sqlDatabase = value; ShowDatabase(); } }

        public UserRequestState GWSLocalInstallRequested { get { return Selected(gws); } set { Select(gws, value); } }
        public UserRequestState WCLocalInstallRequested { get { return Selected(wc); } set { Select(wc, value); } }
        public UserRequestState PIMLocalInstallRequested { get { return Selected(pim); } set { Select(pim, value); } }
        public UserRequestState WEBAPPSLocalInstallRequested { get { return Selected(webapps); } set { Select(webapps, value); } }

        private void ShowDatabase()
        {
            this.OnUIThread(() =>
            {
                database.Text = string.Format("{0} on {1}", sqlDatabase, sqlServerInstance);
                schema.Text = string.Format("{0} (this installation brings {1})", dbSchemaVersion, bundleSchemaVersion);
            });
        }

        private void Show(ComponentRow row, EISVComponentInfo2 info)
        {
            row.Info = info;
            this.OnUIThread(() =>
            {
                row.State.Text = string.Format("{0} {1}, this installation brings {2}", info.InstalledLocation, info.InstalledVersion, info.PackageVersion)
                    + (info.Warnings.Count > 0 ? "\n" + string.Join("\n", info.Warnings) : "");
                row.Operation.Items.Clear();
                foreach (UserRequestState operation in info.AllowedOperations)
                    row.Operation.Items.Add(operation);
            });
            Select(row, info.SelectedOperation);
        }

        private UserRequestState Selected(ComponentRow row)
        {
            return this.OnUIThread(() => row.Operation.SelectedItem is UserRequestState state ? state : row.Info.SelectedOperation);
        }

        private void Select(ComponentRow row, UserRequestState state)
        {
            row.Info.SelectedOperation = state;
            this.OnUIThread(() => row.Operation.SelectedItem = row.Operation.Items.Contains(state) ? (object)state : null);
        }
    }
}
