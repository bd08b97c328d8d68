namespace ProxyInstallerWizardUI
{
    partial class GatewayLicenseEntryView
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
            this.label1 = new System.Windows.Forms.Label();
            this.licenseKeyEntry = new System.Windows.Forms.TextBox();
            this.addLicenseButton = new System.Windows.Forms.Button();
            this.licenseListDisplay = new System.Windows.Forms.DataGridView();
            this.LicenseKeyColum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label2 = new System.Windows.Forms.Label();
            this.trialInstallCheckbox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.licenseListDisplay)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 6, 414 );
            this.label1.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 688, 46 );
            this.label1.TabIndex = 4;
            this.label1.Text = "To delete a license key from the list, select the row by clicking on it, then press the DEL key.";
            this.label1.UseMnemonic = false;
            // 
            // licenseKeyEntry
            // 
            this.licenseKeyEntry.Location = new System.Drawing.Point( 4, 132 );
            this.licenseKeyEntry.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.licenseKeyEntry.Name = "licenseKeyEntry";
            this.licenseKeyEntry.Size = new System.Drawing.Size( 552, 26 );
            this.licenseKeyEntry.TabIndex = 0;
            this.licenseKeyEntry.TextChanged += new System.EventHandler( this.licenseKeyEntry_TextChanged );
            // 
            // addLicenseButton
            // 
            this.addLicenseButton.Location = new System.Drawing.Point( 582, 127 );
            this.addLicenseButton.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.addLicenseButton.Name = "addLicenseButton";
            this.addLicenseButton.Size = new System.Drawing.Size( 112, 35 );
            this.addLicenseButton.TabIndex = 2;
            this.addLicenseButton.Text = "Add License";
            this.addLicenseButton.UseVisualStyleBackColor = true;
            this.addLicenseButton.Click += new System.EventHandler( this.addLicenseButton_Click );
            // 
            // licenseListDisplay
            // 
            this.licenseListDisplay.AllowUserToAddRows = false;
            this.licenseListDisplay.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.licenseListDisplay.Columns.AddRange( new System.Windows.Forms.DataGridViewColumn[] {
            this.LicenseKeyColum} );
            this.licenseListDisplay.Location = new System.Drawing.Point( 4, 172 );
            this.licenseListDisplay.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.licenseListDisplay.Name = "licenseListDisplay";
            this.licenseListDisplay.ReadOnly = true;
            this.licenseListDisplay.RowHeadersWidth = 62;
            this.licenseListDisplay.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.licenseListDisplay.Size = new System.Drawing.Size( 690, 231 );
            this.licenseListDisplay.TabIndex = 3;
            this.licenseListDisplay.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler( this.licenseListDisplay_RowsAdded );
            this.licenseListDisplay.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler( this.licenseListDisplay_RowsRemoved );
            // 
            // LicenseKeyColum
            // 
            this.LicenseKeyColum.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.LicenseKeyColum.HeaderText = "License Key";
            this.LicenseKeyColum.MinimumWidth = 8;
            this.LicenseKeyColum.Name = "LicenseKeyColum";
            this.LicenseKeyColum.ReadOnly = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 6, 14 );
            this.label2.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 688, 66 );
            this.label2.TabIndex = 5;
            this.label2.Text = "To try the product for 14 days at no charge, please check the trial install checkb" +
    "ox below.  Otherwise, enter the license key(s) you received when you purchased t" +
    "he product.";
            this.label2.UseMnemonic = false;
            // 
            // trialInstallCheckbox
            // 
            this.trialInstallCheckbox.AutoSize = true;
            this.trialInstallCheckbox.Location = new System.Drawing.Point( 10, 89 );
            this.trialInstallCheckbox.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.trialInstallCheckbox.Name = "trialInstallCheckbox";
            this.trialInstallCheckbox.Size = new System.Drawing.Size( 199, 24 );
            this.trialInstallCheckbox.TabIndex = 6;
            this.trialInstallCheckbox.Text = "14 Day Trial Installation";
            this.trialInstallCheckbox.UseVisualStyleBackColor = true;
            this.trialInstallCheckbox.CheckedChanged += new System.EventHandler( this.trialInstallCheckbox_CheckedChanged );
            // 
            // GatewayLicenseEntryView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 9F, 20F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.trialInstallCheckbox );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.licenseListDisplay );
            this.Controls.Add( this.addLicenseButton );
            this.Controls.Add( this.licenseKeyEntry );
            this.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.Name = "GatewayLicenseEntryView";
            this.Size = new System.Drawing.Size( 800, 615 );
            ((System.ComponentModel.ISupportInitialize)(this.licenseListDisplay)).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.TextBox licenseKeyEntry;
        private System.Windows.Forms.Button addLicenseButton;
        private System.Windows.Forms.DataGridView licenseListDisplay;
        private System.Windows.Forms.DataGridViewTextBoxColumn LicenseKeyColum;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox trialInstallCheckbox;
    }
}
