/*
 * Presents the installation-mode choice as three top-level radio buttons plus two nested database
 * options, and converts between those controls and the InstallationMode and InstallSqlExpress
 * values. Setters store a value and call UpdateUIState, which checks and enables the radios from
 * all five fields and then passes the nested pair to UpdateNewInstallUIState. Getters call
 * ExtractUI first, so they report what is currently selected rather than the last value set. Both
 * paths marshal to the UI thread when called from another thread.
 */
using System;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public partial class InstallationModeSelectionView : WizardViewBaseUserControl, IFeatureSelectionView
    {
        /// <summary>
        /// These fields mirror the radio selections. ExtractUI and UpdateUIState keep them in step
        /// with the controls.
        /// </summary>
        private InstallationModeEnum installationMode;
        private bool installSqlExpress;
        /// <summary>
        /// When true, the SQL Express option cannot be picked and the existing-database option is
        /// forced.
        /// </summary>
        private bool sqlExpressAlreadyPresent;

        /// <summary>
        /// Each restriction flag takes effect only in the switch case for its matching mode.
        /// </summary>
        private bool restrictSelectionToExisting;
        private bool restrictSelectionToNewDatabaseOnly;
        
        public InstallationModeSelectionView()
        {
            InitializeComponent();
            restrictSelectionToExisting = false;
            restrictSelectionToNewDatabaseOnly = false;

            // Texts from the designer and resources carry a ~ProductName~ placeholder, which is
            // replaced here with the branded name.
            var productName = BrandInfoManaged.Resource1.ProductName;
            label1.Text = label1.Text.Replace("~ProductName~", productName);
            label2.Text = label2.Text.Replace("~ProductName~", productName);
            label3.Text = label3.Text.Replace("~ProductName~", productName);
            newInstallationModeExistingDbEntry.Text = newInstallationModeExistingDbEntry.Text.Replace("~ProductName~", productName);
            newInstallationModeSQLExpressEntry.Text = newInstallationModeSQLExpressEntry.Text.Replace("~ProductName~", productName);
        }

        public InstallationModeEnum InstallationMode
        {
            get
            {
                // Example: before any setter runs, no top-level radio is checked, so ExtractUI
                // reports ContinueInstallation.
                ExtractUI();
                return installationMode;
            }

            set
            {
                installationMode = value;
                UpdateUIState();
            }
        }

        public bool InstallSqlExpress
        {
            get
            {
                // The value is read from the SQL Express radio even when quick mode is not
                // selected.
                ExtractUI();
                return installSqlExpress;
            }

            set
            {
                installSqlExpress = value;
                UpdateUIState();
            }
        }

        public bool SQLExpressAlreadyPresent
        {
            // This setter and the two restriction setters are write-only: the values shape which
            // radios are enabled and checked, but are never reported back.
            set
            {
                sqlExpressAlreadyPresent = value;
                UpdateUIState();
            }
        }

        public bool RestrictSelectionToModifyExistingInstallation
        {
            set
            {
                restrictSelectionToExisting = value;
                UpdateUIState();
            }
        }

        public bool RestrictSelectionToNewDatabaseOnly
        {
            set
            {
                restrictSelectionToNewDatabaseOnly = value;
                UpdateUIState();
            }
        }

        private void existingInstallationModeEntry_CheckedChanged(object sender, EventArgs e)
        {
        }

        void UpdateUIState()
        {
            // From another thread the method re-runs itself on the UI thread through Invoke, and
            // then returns so the body runs only once.
            if (InvokeRequired)
            {
                this.Invoke((Action)delegate {
                    UpdateUIState(); // on UI thread...
                } );
                return;
            }

            // Checking a top-level radio unchecks the other two because they share this control as
            // parent. The nested pair sits in groupBox1 and forms its own group.
            switch (installationMode)
            {
            case InstallationModeEnum.NewQuick:
                // When this changes the radio's state, it raises
                // newInstallationModeEntry_CheckedChanged, which re-reads installationMode and
                // installSqlExpress from the controls before the lines below run.
                newInstallationModeEntry.Checked = true;
                newInstallationModeEntry.Enabled = true;
                newAdvancedInstallationModeEntry.Enabled = true;
                existingInstallationModeEntry.Enabled = true;
                newInstallationModeSQLExpressEntry.Enabled = ! sqlExpressAlreadyPresent;
                newInstallationModeExistingDbEntry.Enabled = true;
                break;

            case InstallationModeEnum.NewDatabaseOnly:
                newAdvancedInstallationModeEntry.Checked = true;
                newInstallationModeEntry.Enabled = !restrictSelectionToNewDatabaseOnly;
                newAdvancedInstallationModeEntry.Enabled = true;
                existingInstallationModeEntry.Enabled = !restrictSelectionToNewDatabaseOnly;
                newInstallationModeExistingDbEntry.Enabled = !restrictSelectionToNewDatabaseOnly && !sqlExpressAlreadyPresent;
                newInstallationModeSQLExpressEntry.Enabled = !restrictSelectionToNewDatabaseOnly;
                break;

            case InstallationModeEnum.ContinueInstallation:
            // Both modes select the same radio, and ExtractUI maps that radio back to
            // ContinueInstallation. So after setting ModifyExistingInstallation, the getter
            // returns ContinueInstallation.
            case InstallationModeEnum.ModifyExistingInstallation:
                existingInstallationModeEntry.Checked = true;
                newInstallationModeEntry.Enabled = !restrictSelectionToExisting;
                newAdvancedInstallationModeEntry.Enabled = true;
                existingInstallationModeEntry.Enabled = true;
                newInstallationModeExistingDbEntry.Enabled = !restrictSelectionToExisting && !sqlExpressAlreadyPresent;
                newInstallationModeSQLExpressEntry.Enabled = !restrictSelectionToExisting;
                break;
            }

            // Example: installSqlExpress true with sqlExpressAlreadyPresent false checks the SQL
            // Express option. An existing SQL Express always forces the existing-database option.
            if (sqlExpressAlreadyPresent || ! installSqlExpress)
            {
                newInstallationModeExistingDbEntry.Checked = true;
            }
            else
            {
                newInstallationModeSQLExpressEntry.Checked = true;
            }

            // UpdateNewInstallUIState sets Enabled on both nested radios in every case, so their
            // final enablement comes from there and not from the switch.
            UpdateNewInstallUIState();
        }

        void UpdateNewInstallUIState()
        {
            // The nested options apply only to quick mode. In any other mode both are disabled but
            // keep their Checked state.
            if (newInstallationModeEntry.Checked)
            {
                newInstallationModeExistingDbEntry.Enabled = true;
                newInstallationModeSQLExpressEntry.Enabled = !sqlExpressAlreadyPresent;
                // These two expressions are always opposite, so exactly one nested radio is left
                // checked.
                newInstallationModeSQLExpressEntry.Checked = installSqlExpress && !sqlExpressAlreadyPresent;
                newInstallationModeExistingDbEntry.Checked = !installSqlExpress || sqlExpressAlreadyPresent;
            }
            else
            {
                newInstallationModeExistingDbEntry.Enabled = false;
                newInstallationModeSQLExpressEntry.Enabled = false;
            }
        }

        private void newInstallationModeEntry_CheckedChanged(object sender, EventArgs e)
        {
            // Runs both when the radio becomes checked and when it becomes unchecked. ExtractUI
            // refreshes installSqlExpress first so the nested state follows the current selection.
            ExtractUI();
            UpdateNewInstallUIState();
        }

        void ExtractUI()
        {
            if (InvokeRequired)
            {
                this.Invoke((Action)delegate {
                    ExtractUI(); // on UI thread...
                } );
                return;
            }

            installSqlExpress = newInstallationModeSQLExpressEntry.Checked;

            if (newInstallationModeEntry.Checked)
            {
                installationMode = InstallationModeEnum.NewQuick;
            }
            else if (newAdvancedInstallationModeEntry.Checked)
            {
                installationMode = InstallationModeEnum.NewDatabaseOnly;
            }
            else
            {
                // This branch covers the existing-installation radio and also the case where no
                // top-level radio is checked.
                installationMode = InstallationModeEnum.ContinueInstallation;
            }
        }

        private void newInstallationModeExistingDbEntry_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void newInstallationModeSQLExpressEntry_CheckedChanged(object sender, EventArgs e)
        {

        }

        public override void ResetDefaultFocus()
        {
            // Focus goes to the view itself, not to any particular radio button.
            this.Focus();
        }
    }
}
