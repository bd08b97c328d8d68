using System;
using System.Windows.Forms;
using ProxyDbHelper;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// SQL Server instance, database and login, with buttons that browse for a server and a
    /// database. The user name and password apply to the non-Windows logins.
    /// </summary>
    public class DatabaseParamsAdminWizardView : WizardViewBaseUserControl, IDatabaseParamsView
    {
        private readonly TextBox server, database, username, password;
        private readonly Button serverBrowse, databaseBrowse;
        private readonly ComboBox authentication;

        public event EventHandler RequestDatabaseServerBrowse;
        public event EventHandler RequestDatabaseBrowse;

        public DatabaseParamsAdminWizardView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            server = table.Row("SQL Server\\instance:", new TextBox());
            serverBrowse = table.Row(null, new Button { Text = "Browse servers..." });
            database = table.Row("Database:", new TextBox());
            databaseBrowse = table.Row(null, new Button { Text = "Browse databases..." });
            authentication = table.Row("Authentication:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            authentication.Items.AddRange(new object[] { SqlAuthenticationType.Windows, SqlAuthenticationType.SQL, SqlAuthenticationType.AzureAD });
            username = table.Row("User name:", new TextBox());
            password = table.Row("Password:", new TextBox { UseSystemPasswordChar = true });
            serverBrowse.Click += (sender, e) => RequestDatabaseServerBrowse?.Invoke(this, EventArgs.Empty);
            databaseBrowse.Click += (sender, e) => RequestDatabaseBrowse?.Invoke(this, EventArgs.Empty);
            authentication.SelectedIndexChanged += (sender, e) => username.Enabled = password.Enabled = AuthenticationType != SqlAuthenticationType.Windows;
            authentication.SelectedIndex = 0;
        }

        public string SQLServerAndInstance
        {
            get { return this.OnUIThread(() => server.Text); }
            set { this.OnUIThread(() => server.Text = value ?? ""); }
        }

        public string SQLDatabase
        {
            get { return this.OnUIThread(() => database.Text); }
            set { this.OnUIThread(() => database.Text = value ?? ""); }
        }

        public string Username
        {
            get { return this.OnUIThread(() => username.Text); }
            set { this.OnUIThread(() => username.Text = value ?? ""); }
        }

        public string Password
        {
            get { return this.OnUIThread(() => password.Text); }
            set { this.OnUIThread(() => password.Text = value ?? ""); }
        }

        public SqlAuthenticationType AuthenticationType
        {
            get { return this.OnUIThread(() => (SqlAuthenticationType)authentication.SelectedItem); }
            set
            {
                this.OnUIThread(() =>
                {
                    if (!authentication.Items.Contains(value))
                        authentication.Items.Add(value);
                    authentication.SelectedItem = value;
                });
            }
        }

        public bool DisallowDbChange
        {
            set { this.OnUIThread(() => server.Enabled = database.Enabled = serverBrowse.Enabled = databaseBrowse.Enabled = !value); }
        }
    }
}
