/*
 * Wizard page that edits the Gateway Server recording directory, audit output path and
 * audit-to-text-file flag held in GlobalState._proposedConfiguration. OnWizardPageLoad stores the
 * parent and enables all three navigation buttons. It fills the controls only when the current
 * configuration reports the Gateway Server installed; otherwise it disables the group and shows a
 * not-applicable label. Next copies the controls back under the same check and then moves to
 * ConfirmChangesPage, while Back returns to NetworkInformationPage.
 */
using System;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    public class GatewayDirectoriesPage : System.Windows.Forms.UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.GroupBox grpDirectories;
        private System.Windows.Forms.Label lblRecordingDir;
        private System.Windows.Forms.TextBox txtRecordingDir;
        private System.Windows.Forms.Label lblAuditDir;
        private System.Windows.Forms.TextBox txtAuditDir;
        private System.Windows.Forms.CheckBox chkAuditLogToTextFile;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Label lblNotApplicable;

        public GatewayDirectoriesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load the parent content into the page
        /// </summary>
        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;

            _parent.ConfigureBackButton(true, null);
            _parent.ConfigureNextButton(true, null);
            _parent.ConfigureCancelButton(true, null);

            // Installation is read from the current configuration, not the proposed one, and
            // OnWizardPageNextButton uses the same flag to decide whether to save, so loading and
            // saving stay consistent.
            bool isInstalled = GlobalState._currentConfiguration.bIsGWSInstalled;

            grpDirectories.Enabled = isInstalled;
            lblNotApplicable.Visible = !isInstalled;

            if (isInstalled)
            {
                // Null proposed values appear as empty boxes; the audit box is bound to
                // gwsAuditOutputFileName.
                txtRecordingDir.Text = GlobalState._proposedConfiguration.gwsRecordingDirectory ?? string.Empty;
                txtAuditDir.Text = GlobalState._proposedConfiguration.gwsAuditOutputFileName ?? string.Empty;
                chkAuditLogToTextFile.Checked = GlobalState._proposedConfiguration.gwsAuditLogToTextFile;
            }
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(new NetworkInformationPage());
        }

        public void OnWizardPageNextButton()
        {
            if (GlobalState._currentConfiguration.bIsGWSInstalled)
            {
                // Values are trimmed before storing, so "  D:\Rec  " is saved as "D:\Rec"; when
                // the server is not installed the proposed values are left as they were.
                GlobalState._proposedConfiguration.gwsRecordingDirectory = txtRecordingDir.Text.Trim();
                GlobalState._proposedConfiguration.gwsAuditOutputFileName = txtAuditDir.Text.Trim();
                GlobalState._proposedConfiguration.gwsAuditLogToTextFile = chkAuditLogToTextFile.Checked;
            }

            // The proposed change list is cleared on every Next, installed or not, before the
            // confirmation page is created.
            GlobalState._proposedConfiguration.changeRequestList = null;
            _parent.LoadWizardPage(new ConfirmChangesPage(null, null));
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.grpDirectories = new System.Windows.Forms.GroupBox();
            this.lblRecordingDir = new System.Windows.Forms.Label();
            this.txtRecordingDir = new System.Windows.Forms.TextBox();
            this.lblAuditDir = new System.Windows.Forms.Label();
            this.txtAuditDir = new System.Windows.Forms.TextBox();
            this.chkAuditLogToTextFile = new System.Windows.Forms.CheckBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.lblNotApplicable = new System.Windows.Forms.Label();
            this.grpDirectories.SuspendLayout();
            this.SuspendLayout();

            // lblTitle
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(22, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(200, 20);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Gateway Server Directories";

            // grpDirectories
            this.grpDirectories.Controls.Add(this.lblRecordingDir);
            this.grpDirectories.Controls.Add(this.txtRecordingDir);
            this.grpDirectories.Controls.Add(this.lblAuditDir);
            this.grpDirectories.Controls.Add(this.txtAuditDir);
            this.grpDirectories.Controls.Add(this.chkAuditLogToTextFile);
            this.grpDirectories.Controls.Add(this.lblNote);
            this.grpDirectories.Location = new System.Drawing.Point(12, 44);
            this.grpDirectories.Name = "grpDirectories";
            this.grpDirectories.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.grpDirectories.Size = new System.Drawing.Size(786, 290);
            this.grpDirectories.TabIndex = 1;
            this.grpDirectories.TabStop = false;
            this.grpDirectories.Text = "Recording and Audit Log";

            // lblRecordingDir
            this.lblRecordingDir.AutoSize = true;
            this.lblRecordingDir.Location = new System.Drawing.Point(12, 30);
            this.lblRecordingDir.Name = "lblRecordingDir";
            this.lblRecordingDir.Size = new System.Drawing.Size(140, 20);
            this.lblRecordingDir.TabIndex = 0;
            this.lblRecordingDir.Text = "Recording directory:";

            // txtRecordingDir
            this.txtRecordingDir.Location = new System.Drawing.Point(12, 54);
            this.txtRecordingDir.Name = "txtRecordingDir";
            this.txtRecordingDir.Size = new System.Drawing.Size(756, 26);
            this.txtRecordingDir.TabIndex = 1;

            // lblAuditDir
            this.lblAuditDir.AutoSize = true;
            this.lblAuditDir.Location = new System.Drawing.Point(12, 96);
            this.lblAuditDir.Name = "lblAuditDir";
            this.lblAuditDir.Size = new System.Drawing.Size(162, 20);
            this.lblAuditDir.TabIndex = 2;
            this.lblAuditDir.Text = "Audit output directory:";

            // txtAuditDir
            this.txtAuditDir.Location = new System.Drawing.Point(12, 120);
            this.txtAuditDir.Name = "txtAuditDir";
            this.txtAuditDir.Size = new System.Drawing.Size(756, 26);
            this.txtAuditDir.TabIndex = 3;

            // chkAuditLogToTextFile
            this.chkAuditLogToTextFile.AutoSize = true;
            this.chkAuditLogToTextFile.Location = new System.Drawing.Point(12, 164);
            this.chkAuditLogToTextFile.Name = "chkAuditLogToTextFile";
            this.chkAuditLogToTextFile.Size = new System.Drawing.Size(280, 24);
            this.chkAuditLogToTextFile.TabIndex = 4;
            this.chkAuditLogToTextFile.Text = "Enable audit log to text file";
            this.chkAuditLogToTextFile.UseVisualStyleBackColor = true;

            // lblNote
            this.lblNote.Location = new System.Drawing.Point(12, 210);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(756, 60);
            this.lblNote.TabIndex = 5;
            this.lblNote.Text = "Note: Changing a directory path will create the directory if it does not exist and grant the Gateway Server service account read/write access to it.";

            // lblNotApplicable
            this.lblNotApplicable.AutoSize = false;
            this.lblNotApplicable.Location = new System.Drawing.Point(22, 354);
            this.lblNotApplicable.Name = "lblNotApplicable";
            this.lblNotApplicable.Size = new System.Drawing.Size(760, 40);
            this.lblNotApplicable.TabIndex = 2;
            this.lblNotApplicable.Text = "Gateway Server is not installed on this machine. These settings are not applicable.";
            this.lblNotApplicable.Visible = false;

            // GatewayDirectoriesPage
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblNotApplicable);
            this.Controls.Add(this.grpDirectories);
            this.Controls.Add(this.lblTitle);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "GatewayDirectoriesPage";
            this.Size = new System.Drawing.Size(810, 600);

            this.grpDirectories.ResumeLayout(false);
            this.grpDirectories.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
