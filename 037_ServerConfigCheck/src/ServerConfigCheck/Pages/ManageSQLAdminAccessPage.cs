using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ProxyDbHelper;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// The farm database's SQL Server connection of this tool (bAdmin) or of the services: the
    /// instance, the database and the login. The page tells what went wrong (the scenario) and
    /// starts from the registered connection; Next confirms writing the new one.
    /// </summary>
    public class ManageSQLAdminAccessPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;
        private UserControl _previousPage;
        private bool _bAdmin;

        private Label lblTitle;
        private Label lblExplanation;
        private Label lblServer;
        private TextBox txtServer;
        private Label lblDatabase;
        private TextBox txtDatabase;
        private Label lblAuthentication;
        private ComboBox cmbAuthentication;
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblPassword;
        private TextBox txtPassword;

        /// <summary>
        /// Back and Cancel return to previousPage, by default the available actions.
        /// </summary>
        public ManageSQLAdminAccessPage(UserControl previousPage, FixSqlScenarios scenario, string errorMessage, bool bAdmin)
        {
            _previousPage = previousPage;
            _bAdmin = bAdmin;
            InitializeComponent();

            string login = bAdmin ? "this tool's" : "the services'";
            switch (scenario)
            {
                case FixSqlScenarios.SqlUnreachable:
                    lblExplanation.Text = "The farm database could not be reached.  Check the SQL Server instance and the database, or enter others.";
                    break;
                case FixSqlScenarios.SqlAdminAuthenticationFailed:
                case FixSqlScenarios.SqlServiceAuthenticationFailed:
                    lblExplanation.Text = string.Format("SQL Server refused {0} login.  Enter a login that SQL Server accepts.", login);
                    break;
                case FixSqlScenarios.SqlAdminAuthToDatabaseFailed:
                    lblExplanation.Text = string.Format("{0} login cannot open the farm database.  Enter a login that has access to it.", bAdmin ? "This tool's" : "The services'");
                    break;
                case FixSqlScenarios.SqlConfiguredDatabaseNotPresent:
                    lblExplanation.Text = "The configured farm database does not exist on this SQL Server.  Enter the instance and database that hold it.";
                    break;
                default:
                    lblExplanation.Text = string.Format("Enter the SQL Server instance, the farm database and {0} login.", login);
                    break;
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                lblExplanation.Text += "\r\n\r\n" + errorMessage;
            }

            cmbAuthentication.SelectedIndex = (int)SqlAuthenticationType.WindowsIntegrated;
            try
            {
                PrxDbConnectionInfo info = new PrxDbConnectionInfo(bAdmin);
                txtServer.Text = info.DbInstanceName;
                txtDatabase.Text = info.DbName;
                cmbAuthentication.SelectedIndex = (int)info.SqlAuthentication;
                txtUsername.Text = info.Username;
                txtPassword.Text = info.Password;
            }
            catch (Exception)
            {
                // No connection is registered yet: the fields start empty.
            }
            UpdateLoginFields();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(_previousPage ?? new AvailableActionsPage());
        }

        public void OnWizardPageNextButton()
        {
            SqlAuthenticationType authentication = (SqlAuthenticationType)cmbAuthentication.SelectedIndex;
            if (txtServer.Text.Trim() == "")
            {
                throw new Exception("Please enter the SQL Server instance.");
            }
            Util.ValidateDatabaseName(txtDatabase.Text.Trim(), true);
            if (authentication != SqlAuthenticationType.WindowsIntegrated && txtUsername.Text.Trim() == "")
            {
                throw new Exception("Please enter the login's user name.");
            }
            bool explicitLogin = authentication != SqlAuthenticationType.WindowsIntegrated;
            PrxDbConnectionInfo info = new PrxDbConnectionInfo(txtServer.Text.Trim(), txtDatabase.Text.Trim(), authentication,
                explicitLogin ? txtUsername.Text.Trim() : "", explicitLogin ? txtPassword.Text : "");
            _parent.LoadWizardPage(new ConfirmChangesPage(this, new List<ChangeRequest> { new ChangeRequest_WriteSQLConnectionInfo(info, _bAdmin) }));
        }

        public void OnWizardPageCancelButton()
        {
            OnWizardPageBackButton();
        }

        private void UpdateLoginFields()
        {
            txtUsername.Enabled = txtPassword.Enabled = cmbAuthentication.SelectedIndex != (int)SqlAuthenticationType.WindowsIntegrated;
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "SQL Server Connection" };
            lblExplanation = new Label { Location = new Point(22, 66), Size = new Size(760, 120), Name = "lblExplanation" };
            lblServer = new Label { AutoSize = true, Location = new Point(22, 206), Text = "SQL Server instance:" };
            txtServer = new TextBox { Location = new Point(240, 203), Size = new Size(500, 26), Name = "txtServer" };
            lblDatabase = new Label { AutoSize = true, Location = new Point(22, 252), Text = "Database:" };
            txtDatabase = new TextBox { Location = new Point(240, 249), Size = new Size(500, 26), Name = "txtDatabase" };
            lblAuthentication = new Label { AutoSize = true, Location = new Point(22, 298), Text = "Authentication:" };
            cmbAuthentication = new ComboBox { Location = new Point(240, 295), Size = new Size(300, 28), DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbAuthentication" };
            // In the order of SqlAuthenticationType's values.
            cmbAuthentication.Items.AddRange(new object[] { "Windows Authentication", "SQL Server Account", "Windows Account", "Azure AD Account" });
            cmbAuthentication.SelectedIndexChanged += (sender, e) => UpdateLoginFields();
            lblUsername = new Label { AutoSize = true, Location = new Point(22, 344), Text = "User name:" };
            txtUsername = new TextBox { Location = new Point(240, 341), Size = new Size(300, 26), Name = "txtUsername" };
            lblPassword = new Label { AutoSize = true, Location = new Point(22, 390), Text = "Password:" };
            txtPassword = new TextBox { Location = new Point(240, 387), Size = new Size(300, 26), UseSystemPasswordChar = true, Name = "txtPassword" };
            Controls.AddRange(new Control[] { lblTitle, lblExplanation, lblServer, txtServer, lblDatabase, txtDatabase, lblAuthentication, cmbAuthentication,
                lblUsername, txtUsername, lblPassword, txtPassword });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ManageSQLAdminAccessPage";
            Size = new Size(810, 600);
        }
    }
}
