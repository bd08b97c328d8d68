namespace ProxyInstallerWizardUI
{
    partial class LicenseAgreementView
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
            this.textLicenseAgreement = new System.Windows.Forms.RichTextBox();
            this.checkBoxAccept = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // textLicenseAgreement
            // 
            this.textLicenseAgreement.Location = new System.Drawing.Point( 4, 29 );
            this.textLicenseAgreement.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.textLicenseAgreement.Name = "textLicenseAgreement";
            this.textLicenseAgreement.ReadOnly = true;
            this.textLicenseAgreement.Size = new System.Drawing.Size( 784, 544 );
            this.textLicenseAgreement.TabIndex = 0;
            this.textLicenseAgreement.Text = "";
            // 
            // checkBoxAccept
            // 
            this.checkBoxAccept.AutoSize = true;
            this.checkBoxAccept.Location = new System.Drawing.Point( 4, 585 );
            this.checkBoxAccept.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.checkBoxAccept.Name = "checkBoxAccept";
            this.checkBoxAccept.Size = new System.Drawing.Size( 350, 24 );
            this.checkBoxAccept.TabIndex = 1;
            this.checkBoxAccept.Text = "I accept the terms of the License Agreement";
            this.checkBoxAccept.UseVisualStyleBackColor = true;
            // 
            // LicenseAgreementView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 9F, 20F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.checkBoxAccept );
            this.Controls.Add( this.textLicenseAgreement );
            this.Margin = new System.Windows.Forms.Padding( 4, 5, 4, 5 );
            this.Name = "LicenseAgreementView";
            this.Size = new System.Drawing.Size( 800, 615 );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion
        private System.Windows.Forms.RichTextBox textLicenseAgreement;
        private System.Windows.Forms.CheckBox checkBoxAccept;
    }
}
