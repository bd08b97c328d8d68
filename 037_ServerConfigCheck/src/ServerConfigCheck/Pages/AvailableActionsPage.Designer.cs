using System.Drawing;

namespace ServerConfigCheck.Pages
{
    partial class AvailableActionsPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.txtStatusError = new System.Windows.Forms.Label();
            this.btnEditSettings = new System.Windows.Forms.Button();
            this.btnExplain = new System.Windows.Forms.Button();
            this.btnManageLicenses = new System.Windows.Forms.Button();
            this.btnChangeSQL = new System.Windows.Forms.Button();
            this.txtStatusOK = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(22, 23);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(154, 20);
            this.lblTitle.TabIndex = 2;
            this.lblTitle.Text = "Available Actions";
            // 
            // txtStatusError
            // 
            this.txtStatusError.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtStatusError.ForeColor = System.Drawing.Color.Firebrick;
            this.txtStatusError.Location = new System.Drawing.Point(22, 80);
            this.txtStatusError.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.txtStatusError.Name = "txtStatusError";
            this.txtStatusError.Size = new System.Drawing.Size(720, 94);
            this.txtStatusError.TabIndex = 8;
            this.txtStatusError.Text = "This configuration appears to have errors.  Click the [Explain...] button to get" +
    " details, [View and Edit Settings] to walk through reconfiguring the system, or " +
    "[Exit] to close the application.";
            // 
            // btnEditSettings
            // 
            this.btnEditSettings.Location = new System.Drawing.Point(186, 218);
            this.btnEditSettings.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnEditSettings.Name = "btnEditSettings";
            this.btnEditSettings.Size = new System.Drawing.Size(416, 40);
            this.btnEditSettings.TabIndex = 9;
            this.btnEditSettings.Text = "View and Edit Settings";
            this.btnEditSettings.UseVisualStyleBackColor = true;
            this.btnEditSettings.Click += new System.EventHandler(this.btnEditSettings_Click);
            // 
            // btnExplain
            // 
            this.btnExplain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExplain.Location = new System.Drawing.Point(592, 140);
            this.btnExplain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnExplain.Name = "btnExplain";
            this.btnExplain.Size = new System.Drawing.Size(150, 34);
            this.btnExplain.TabIndex = 10;
            this.btnExplain.Text = "Explain...";
            this.btnExplain.UseVisualStyleBackColor = true;
            this.btnExplain.Click += new System.EventHandler(this.btnExplain_Click);
            // 
            // btnManageLicenses
            // 
            this.btnManageLicenses.Location = new System.Drawing.Point(186, 268);
            this.btnManageLicenses.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnManageLicenses.Name = "btnManageLicenses";
            this.btnManageLicenses.Size = new System.Drawing.Size(416, 40);
            this.btnManageLicenses.TabIndex = 11;
            this.btnManageLicenses.Text = "Manage License Keys";
            this.btnManageLicenses.UseVisualStyleBackColor = true;
            this.btnManageLicenses.Click += new System.EventHandler(this.btnManageLicenses_Click);
            // 
            // btnChangeSQL
            // 
            this.btnChangeSQL.Location = new System.Drawing.Point(186, 317);
            this.btnChangeSQL.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnChangeSQL.Name = "btnChangeSQL";
            this.btnChangeSQL.Size = new System.Drawing.Size(416, 40);
            this.btnChangeSQL.TabIndex = 12;
            this.btnChangeSQL.Text = "Change SQL Server Connection";
            this.btnChangeSQL.UseVisualStyleBackColor = true;
            this.btnChangeSQL.Click += new System.EventHandler(this.btnChangeSQL_Click);
            // 
            // txtStatusOK
            // 
            this.txtStatusOK.Location = new System.Drawing.Point(22, 66);
            this.txtStatusOK.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.txtStatusOK.Name = "txtStatusOK";
            this.txtStatusOK.Size = new System.Drawing.Size(720, 46);
            this.txtStatusOK.TabIndex = 13;
            this.txtStatusOK.Text = "This configuration appears to be valid.  Click Exit to close the application, or " +
    "Next to walk through wizard pages to reconfigure the system.";
            // 
            // AvailableActionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtStatusOK);
            this.Controls.Add(this.btnChangeSQL);
            this.Controls.Add(this.btnManageLicenses);
            this.Controls.Add(this.btnExplain);
            this.Controls.Add(this.btnEditSettings);
            this.Controls.Add(this.txtStatusError);
            this.Controls.Add(this.lblTitle);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "AvailableActionsPage";
            this.Size = new System.Drawing.Size(810, 660);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label txtStatusError;
        private System.Windows.Forms.Button btnEditSettings;
        private System.Windows.Forms.Button btnExplain;
        private System.Windows.Forms.Button btnManageLicenses;
        private System.Windows.Forms.Button btnChangeSQL;
        private System.Windows.Forms.Label txtStatusOK;
    }
}
