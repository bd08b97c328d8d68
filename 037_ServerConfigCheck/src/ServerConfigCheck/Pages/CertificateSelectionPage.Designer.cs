namespace ServerConfigCheck.Pages
{
    partial class CertificateSelectionPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificateSelectionPage));
            System.Windows.Forms.ListViewGroup listViewGroup1 = new System.Windows.Forms.ListViewGroup("Certificates Currently in Use", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup2 = new System.Windows.Forms.ListViewGroup("Matching", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup3 = new System.Windows.Forms.ListViewGroup("Other Certificates", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup4 = new System.Windows.Forms.ListViewGroup("Certificates Which Cannot Be Used", System.Windows.Forms.HorizontalAlignment.Left);
            this.refreshButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.generateButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.availableCertificatesEntry = new System.Windows.Forms.ListView();
            this.certsValidityColumn = new System.Windows.Forms.ColumnHeader();
            this.certsIssuedToColumn = new System.Windows.Forms.ColumnHeader();
            this.certsExpirationColumn = new System.Windows.Forms.ColumnHeader();
            this.certsFriendlyNameColumn = new System.Windows.Forms.ColumnHeader();
            this.certsIssuedByColumn = new System.Windows.Forms.ColumnHeader();
            this.lblHeader = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // refreshButton
            // 
            this.refreshButton.Location = new System.Drawing.Point(27, 431);
            this.refreshButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(105, 34);
            this.refreshButton.TabIndex = 9;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(22, 478);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(748, 46);
            this.label2.TabIndex = 8;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // generateButton
            // 
            this.generateButton.Location = new System.Drawing.Point(27, 529);
            this.generateButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.generateButton.Name = "generateButton";
            this.generateButton.Size = new System.Drawing.Size(225, 34);
            this.generateButton.TabIndex = 7;
            this.generateButton.Text = "Launch Wizard";
            this.generateButton.UseVisualStyleBackColor = true;
            this.generateButton.Click += new System.EventHandler(this.generateButton_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(22, 77);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(750, 74);
            this.label1.TabIndex = 6;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // availableCertificatesEntry
            // 
            this.availableCertificatesEntry.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.certsValidityColumn,
            this.certsIssuedToColumn,
            this.certsExpirationColumn,
            this.certsFriendlyNameColumn,
            this.certsIssuedByColumn});
            this.availableCertificatesEntry.FullRowSelect = true;
            listViewGroup1.Header = "Certificates Currently in Use";
            listViewGroup1.Name = "inuseCertificatesGroup";
            listViewGroup2.Header = "Matching";
            listViewGroup2.Name = "matchingCertificatesGroup";
            listViewGroup3.Header = "Other Certificates";
            listViewGroup3.Name = "otherCertificatesGroup";
            listViewGroup4.Header = "Certificates Which Cannot Be Used";
            listViewGroup4.Name = "invalidCertificatesGroup";
            this.availableCertificatesEntry.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup1,
            listViewGroup2,
            listViewGroup3,
            listViewGroup4});
            this.availableCertificatesEntry.HideSelection = false;
            this.availableCertificatesEntry.Location = new System.Drawing.Point(27, 155);
            this.availableCertificatesEntry.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.availableCertificatesEntry.MultiSelect = false;
            this.availableCertificatesEntry.Name = "availableCertificatesEntry";
            this.availableCertificatesEntry.ShowItemToolTips = true;
            this.availableCertificatesEntry.Size = new System.Drawing.Size(746, 264);
            this.availableCertificatesEntry.TabIndex = 5;
            this.availableCertificatesEntry.UseCompatibleStateImageBehavior = false;
            this.availableCertificatesEntry.View = System.Windows.Forms.View.Details;
            // 
            // certsValidityColumn
            // 
            this.certsValidityColumn.Text = "";
            this.certsValidityColumn.Width = 32;
            // 
            // certsIssuedToColumn
            // 
            this.certsIssuedToColumn.Text = "Issued To";
            this.certsIssuedToColumn.Width = 176;
            // 
            // certsExpirationColumn
            // 
            this.certsExpirationColumn.Text = "Expiration";
            this.certsExpirationColumn.Width = 80;
            // 
            // certsFriendlyNameColumn
            // 
            this.certsFriendlyNameColumn.Text = "Friendly Name";
            this.certsFriendlyNameColumn.Width = 150;
            // 
            // certsIssuedByColumn
            // 
            this.certsIssuedByColumn.Text = "Issued By";
            this.certsIssuedByColumn.Width = 300;
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(22, 23);
            this.lblHeader.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(222, 20);
            this.lblHeader.TabIndex = 10;
            this.lblHeader.Text = "SSL Certificate Selection";
            // 
            // CertificateSelectionPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.generateButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.availableCertificatesEntry);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "CertificateSelectionPage";
            this.Size = new System.Drawing.Size(810, 600);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button generateButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView availableCertificatesEntry;
        private System.Windows.Forms.ColumnHeader certsIssuedToColumn;
        private System.Windows.Forms.ColumnHeader certsIssuedByColumn;
        private System.Windows.Forms.ColumnHeader certsFriendlyNameColumn;
        private System.Windows.Forms.ColumnHeader certsExpirationColumn;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.ColumnHeader certsValidityColumn;
    }
}
