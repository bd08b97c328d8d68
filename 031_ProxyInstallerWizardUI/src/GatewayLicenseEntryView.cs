/*
 * Lets the user either choose a trial installation or build a list of license keys, and exposes
 * both choices as properties. Keys live in a one-column DataTable bound to the grid, so adding or
 * removing keys raises the grid's row events, which call UpdateUIData to keep the trial checkbox
 * and key entry mutually exclusive. Getters first copy the checkbox into isTrialLicense, and
 * setters store a value and then refresh the controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public partial class GatewayLicenseEntryView : WizardViewBaseUserControl, ILicenseEntryView
    {
        /// <summary>
        /// Backing store for the keys. Its single "Key" column is what the grid column binds to and
        /// what LicenseKeys reads as column 0.
        /// </summary>
        private DataTable licenseKeys_;
        private INotificationView notificationView;
        /// <summary>
        /// Cached trial choice. The checkbox is the source of truth, and ExtractUIData copies it
        /// here.
        /// </summary>
        private bool isTrialLicense;

        public GatewayLicenseEntryView(INotificationView NotificationView)
        {
            InitializeComponent();

            licenseKeys_ = new DataTable();
            licenseKeys_.Columns.Add("Key");
            LicenseKeyColum.DataPropertyName = "Key";
            licenseListDisplay.DataSource = licenseKeys_;

            isTrialLicense = false;

            notificationView = NotificationView;
        }

        public List<string> LicenseKeys
        {
            get
            {
                ExtractUIData();

                var ret = new List<string>();
                foreach (DataRow row in licenseKeys_.Rows)
                {
                    // Columns.Add with only a name makes a string column, so each cell casts back
                    // to string.
                    ret.Add( (string) row[0] );
                }

                return ret;
            }

            set
            {
                // Replaces the list rather than merging into it. Each Rows.Add raises the grid's
                // RowsAdded as well, and the final UpdateUIData also covers an empty list.
                licenseKeys_.Rows.Clear();
                foreach (var valueStr in value)
                {
                    licenseKeys_.Rows.Add( valueStr );
                }
                UpdateUIData();
            }
        }

        public bool isTrialInstall
        {
            get
            {
                ExtractUIData();
                return isTrialLicense;
            }

            set
            {
                isTrialLicense = value;
                UpdateUIData();
            }
        }

        void UpdateUIData()
        {
            // Controls must be changed on the UI thread, so from another thread the call is re-run
            // there through Invoke, which waits for it to finish.
            if (InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate {
                    this.UpdateUIData();
                });
            }
            else
            {
                // Any key present locks the trial checkbox, so a trial and purchased keys cannot
                // both be chosen. The checkbox's Checked state is left as it was.
                if (licenseListDisplay.Rows.Count > 0)
                {
                    trialInstallCheckbox.Enabled = false;
                    licenseKeyEntry.Enabled = true;
                    addLicenseButton.Enabled = true;
                    licenseListDisplay.Enabled = true;
                }
                else
                {
                    trialInstallCheckbox.Enabled = true;
                    // Setting Checked can raise CheckedChanged, which re-extracts the value and
                    // calls back here. The second pass finds Checked already equal to
                    // isTrialLicense, so no further event fires.
                    trialInstallCheckbox.Checked = isTrialLicense;
                    // Example: with isTrialLicense true, the checkbox is checked and the entry
                    // box, button and grid are all disabled.
                    licenseKeyEntry.Enabled = !isTrialLicense;
                    addLicenseButton.Enabled = !isTrialLicense;
                    licenseListDisplay.Enabled = !isTrialLicense;
                }
            }
        }

        private void ExtractUIData()
        {
            isTrialLicense = trialInstallCheckbox.CheckState == CheckState.Checked;
        }

        private void addLicenseButton_Click(object sender, EventArgs e)
        {
            var newKey = licenseKeyEntry.Text.Trim();
            // Empty text is rejected before validation. The validator takes newKey by ref, so the
            // row added below holds whatever newKey contains after the call.
            if (newKey == "" || !ProxyWixHelperGlue.License_ValidateOneLicenseReformat(ref newKey) )
            {
                MessageBox.Show(this, "The entered text is not a valid license key.", "Add License");
                return;
            }

            // Existing rows are not checked, so the same key can be added more than once.
            licenseKeys_.Rows.Add( newKey );
            licenseKeyEntry.Text = "";
        }

        protected override bool ProcessDialogKey( Keys keyData )
        {
            if (keyData == Keys.Delete)
            {
                // With FullRowSelect a click selects the whole row, which is what label1's
                // instruction relies on.
                foreach (DataGridViewRow selectedRow in licenseListDisplay.SelectedRows)
                {
                    licenseListDisplay.Rows.Remove( selectedRow );
                } 
            }
            // The key still goes to the base, so normal dialog-key handling continues.
            return base.ProcessDialogKey( keyData );
        }

        private void licenseKeyEntry_TextChanged(object sender, EventArgs e)
        {
            // Non-empty text makes the Add button the accept button through the notification view,
            // and clearing the box withdraws it.
            if (licenseKeyEntry.Text != "")
            {
                notificationView.SetAcceptButton( addLicenseButton );
            }
            else
            {
                notificationView.SetAcceptButton( null );
            }
        }

        private void trialInstallCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox is read first so UpdateUIData applies the new choice rather than the
            // stale field.
            ExtractUIData();
            UpdateUIData();
        }

        private void licenseListDisplay_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Removing the last key re-enables the trial checkbox.
            UpdateUIData();
        }

        private void licenseListDisplay_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            UpdateUIData();
        }
    }
}
