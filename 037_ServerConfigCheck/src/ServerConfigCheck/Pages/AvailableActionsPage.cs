using System;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    public partial class AvailableActionsPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;
        public AvailableActionsPage()
        {
            InitializeComponent();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            // Every handler below uses _parent, so the wizard must call this before any button can
            // be clicked.
            _parent = parent;

            // On this page, we take over the buttons completely.
            _parent.ConfigureBackButton(false, null);
            // Next and btnEditSettings open the same page, so keep them in step.
            _parent.ConfigureNextButton(true, null);
            // Both status labels tell the user to click Exit, so this caption must match them.
            _parent.ConfigureCancelButton(true, "Exit");

            // Make sure we don't have a change request from a previous run of ConfigCheck
            GlobalState._proposedConfiguration.changeRequestList = null;

            // Only a null explainConfigDetails means no problems were found. Any non-null text,
            // even empty, shows the error status and the Explain button.
            if (GlobalState._currentConfiguration.explainConfigDetails == null)
            {
                txtStatusOK.Show();
                txtStatusError.Hide();
                btnExplain.Enabled = false;
                btnExplain.Hide();
            }
            else
            {
                txtStatusOK.Hide();
                txtStatusError.Show();
                btnExplain.Show();
                btnExplain.Enabled = true;
            }
                
        }

        public void OnWizardPageBackButton()
        {
            // Not used
        }

        public void OnWizardPageNextButton()
        {
            // This proceeds to the "Current Configuration Settings" page
            _parent.LoadWizardPage(new Pages.CurrentConfigurationPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.ExitApplication();
        }

        /// <summary>
        /// Provide a formatted explanation of the issues found in the configuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExplain_Click(object sender, EventArgs e)
        {
            // Reachable only when explainConfigDetails was non-null at load, since otherwise the
            // button is hidden and disabled.
            MessageBox.Show(GlobalState._currentConfiguration.explainConfigDetails, "Explanation of Current Configuration");
        }

        /// <summary>
        /// User wants to view and edit the current configuration settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditSettings_Click(object sender, EventArgs e)
        {
            _parent.LoadWizardPage(new Pages.CurrentConfigurationPage());
        }

        /// <summary>
        /// User wants to launch the SQL Server access admin dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChangeSQL_Click(object sender, EventArgs e)
        {
            _parent.LoadWizardPage( new Pages.ManageSQLAdminAccessPage(
                null, 
                FixSqlScenarios.SqlUserReconfiguration,
                null, true));
        }

        private void btnManageLicenses_Click(object sender, EventArgs e)
        {
            _parent.LoadWizardPage(new Pages.LicenseKeyManagementPage());
        }
    }
}
