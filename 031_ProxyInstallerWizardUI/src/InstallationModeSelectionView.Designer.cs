namespace ProxyInstallerWizardUI
{
    partial class InstallationModeSelectionView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( InstallationModeSelectionView ) );
            this.existingInstallationModeEntry = new System.Windows.Forms.RadioButton();
            this.newInstallationModeEntry = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.newAdvancedInstallationModeEntry = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.newInstallationModeExistingDbEntry = new System.Windows.Forms.RadioButton();
            this.newInstallationModeSQLExpressEntry = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // existingInstallationModeEntry
            // 
            this.existingInstallationModeEntry.AutoSize = true;
            this.existingInstallationModeEntry.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.existingInstallationModeEntry.Location = new System.Drawing.Point( 33, 325 );
            this.existingInstallationModeEntry.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.existingInstallationModeEntry.Name = "existingInstallationModeEntry";
            this.existingInstallationModeEntry.Size = new System.Drawing.Size( 623, 24 );
            this.existingInstallationModeEntry.TabIndex = 4;
            this.existingInstallationModeEntry.TabStop = true;
            this.existingInstallationModeEntry.Text = "Continue installation (add components to work with existing database)";
            this.existingInstallationModeEntry.UseVisualStyleBackColor = true;
            this.existingInstallationModeEntry.CheckedChanged += new System.EventHandler( this.existingInstallationModeEntry_CheckedChanged );
            // 
            // newInstallationModeEntry
            // 
            this.newInstallationModeEntry.AutoSize = true;
            this.newInstallationModeEntry.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.newInstallationModeEntry.Location = new System.Drawing.Point( 33, 28 );
            this.newInstallationModeEntry.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.newInstallationModeEntry.Name = "newInstallationModeEntry";
            this.newInstallationModeEntry.Size = new System.Drawing.Size( 283, 24 );
            this.newInstallationModeEntry.TabIndex = 0;
            this.newInstallationModeEntry.TabStop = true;
            this.newInstallationModeEntry.Text = "New installation (quick mode)";
            this.newInstallationModeEntry.UseVisualStyleBackColor = true;
            this.newInstallationModeEntry.CheckedChanged += new System.EventHandler( this.newInstallationModeEntry_CheckedChanged );
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point( 58, 62 );
            this.label1.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 687, 69 );
            this.label1.TabIndex = 4;
            this.label1.Text = resources.GetString( "label1.Text" );
            // 
            // newAdvancedInstallationModeEntry
            // 
            this.newAdvancedInstallationModeEntry.AutoSize = true;
            this.newAdvancedInstallationModeEntry.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.newAdvancedInstallationModeEntry.Location = new System.Drawing.Point( 33, 430 );
            this.newAdvancedInstallationModeEntry.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.newAdvancedInstallationModeEntry.Name = "newAdvancedInstallationModeEntry";
            this.newAdvancedInstallationModeEntry.Size = new System.Drawing.Size( 595, 24 );
            this.newAdvancedInstallationModeEntry.TabIndex = 3;
            this.newAdvancedInstallationModeEntry.TabStop = true;
            this.newAdvancedInstallationModeEntry.Text = "New database only (set up database for later software installation)";
            this.newAdvancedInstallationModeEntry.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point( 58, 463 );
            this.label2.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 687, 83 );
            this.label2.TabIndex = 6;
            this.label2.Text = resources.GetString( "label2.Text" );
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point( 58, 359 );
            this.label3.Margin = new System.Windows.Forms.Padding( 4, 0, 4, 0 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 687, 46 );
            this.label3.TabIndex = 7;
            this.label3.Text = "Select this option to select which ~ProductName~ components to install on this ma" +
    "chine, referencing an existing ~ProductName~ Server database.";
            // 
            // newInstallationModeExistingDbEntry
            // 
            this.newInstallationModeExistingDbEntry.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.newInstallationModeExistingDbEntry.Location = new System.Drawing.Point( 9, 91 );
            this.newInstallationModeExistingDbEntry.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.newInstallationModeExistingDbEntry.Name = "newInstallationModeExistingDbEntry";
            this.newInstallationModeExistingDbEntry.Size = new System.Drawing.Size( 597, 69 );
            this.newInstallationModeExistingDbEntry.TabIndex = 2;
            this.newInstallationModeExistingDbEntry.TabStop = true;
            this.newInstallationModeExistingDbEntry.Text = resources.GetString( "newInstallationModeExistingDbEntry.Text" );
            this.newInstallationModeExistingDbEntry.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.newInstallationModeExistingDbEntry.UseVisualStyleBackColor = true;
            this.newInstallationModeExistingDbEntry.CheckedChanged += new System.EventHandler( this.newInstallationModeExistingDbEntry_CheckedChanged );
            // 
            // newInstallationModeSQLExpressEntry
            // 
            this.newInstallationModeSQLExpressEntry.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.newInstallationModeSQLExpressEntry.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.newInstallationModeSQLExpressEntry.Checked = true;
            this.newInstallationModeSQLExpressEntry.Location = new System.Drawing.Point( 9, 15 );
            this.newInstallationModeSQLExpressEntry.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.newInstallationModeSQLExpressEntry.Name = "newInstallationModeSQLExpressEntry";
            this.newInstallationModeSQLExpressEntry.Size = new System.Drawing.Size( 597, 69 );
            this.newInstallationModeSQLExpressEntry.TabIndex = 1;
            this.newInstallationModeSQLExpressEntry.TabStop = true;
            this.newInstallationModeSQLExpressEntry.Text = "Install SQL Express locally - an instance of SQL Server Express edition will be i" +
    "nstalled on this computer, a database created and initialized, and the ~ProductN" +
    "ame~ components will be installed.";
            this.newInstallationModeSQLExpressEntry.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.newInstallationModeSQLExpressEntry.UseVisualStyleBackColor = true;
            this.newInstallationModeSQLExpressEntry.CheckedChanged += new System.EventHandler( this.newInstallationModeSQLExpressEntry_CheckedChanged );
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.newInstallationModeExistingDbEntry );
            this.groupBox1.Controls.Add( this.newInstallationModeSQLExpressEntry );
            this.groupBox1.Location = new System.Drawing.Point( 63, 128 );
            this.groupBox1.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.groupBox1.Size = new System.Drawing.Size( 615, 172 );
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            // 
            // InstallationModeSelectionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 9F, 20F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.groupBox1 );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.newAdvancedInstallationModeEntry );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.newInstallationModeEntry );
            this.Controls.Add( this.existingInstallationModeEntry );
            this.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.Name = "InstallationModeSelectionView";
            this.Size = new System.Drawing.Size( 800, 615 );
            this.groupBox1.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.RadioButton existingInstallationModeEntry;
        private System.Windows.Forms.RadioButton newInstallationModeEntry;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton newAdvancedInstallationModeEntry;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton newInstallationModeExistingDbEntry;
        private System.Windows.Forms.RadioButton newInstallationModeSQLExpressEntry;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
