using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using ProxyDbHelper;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// The wizard's first page. Next evaluates the server's configuration; when the farm database
    /// cannot be read, the SQL Server connection page comes first, else the available actions.
    /// </summary>
    public class WelcomePage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private Label lblTitle;
        private Label lblExplanation;

        public WelcomePage()
        {
            InitializeComponent();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
            _parent.ConfigureBackButton(false, null);
            _parent.ConfigureNextButton(true, null);
            _parent.ConfigureCancelButton(true, "Exit");
        }

        public void OnWizardPageBackButton()
        {
        }

        public void OnWizardPageNextButton()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                ConfigurationState current = ConfigurationState.Evaluate(GlobalState.changemanager);
                GlobalState._currentConfiguration = current;
                GlobalState._proposedConfiguration = current.Propose();
                if (current.databaseError != null)
                {
                    _parent.LoadWizardPage(new ManageSQLAdminAccessPage(null, ScenarioOf(current.databaseError), current.databaseError.Message, true));
                }
                else
                {
                    _parent.LoadWizardPage(new AvailableActionsPage());
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        public void OnWizardPageCancelButton()
        {
            _parent.ExitApplication();
        }

        /// <summary>
        /// A database SQL Server cannot open, a login it refuses, else a server out of reach.
        /// </summary>
        private static FixSqlScenarios ScenarioOf(Exception error)
        {
            SqlException sql = (error.InnerException ?? error) as SqlException;
            if (sql != null && sql.Number == 4060)
            {
                return FixSqlScenarios.SqlConfiguredDatabaseNotPresent;
            }
            return error is ProxySqlLoginFailed ? FixSqlScenarios.SqlAdminAuthenticationFailed : FixSqlScenarios.SqlUnreachable;
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "Server Configuration Check" };
            lblExplanation = new Label
            {
                Location = new Point(22, 66),
                Size = new Size(760, 140),
                Text = "This wizard checks the configuration of the server products installed on this machine (Gateway Server, " +
                    "Web Console, Authentication Manager and Web Applications) against IIS, the Windows services and the farm database, " +
                    "and helps you correct it.\r\n\r\nClick Next to evaluate the current configuration.",
            };
            Controls.AddRange(new Control[] { lblTitle, lblExplanation });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "WelcomePage";
            Size = new Size(810, 600);
        }
    }
}
