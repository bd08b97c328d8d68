namespace ProxyInstallerWizardUI
{
    partial class OnDemandApplicationConfigurationView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandApplicationConfigurationView));
            this.label1 = new System.Windows.Forms.Label();
            this.onDemandViaLocalEntry = new System.Windows.Forms.RadioButton();
            this.onDemandViaProductsEntry = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 9);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(298, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "URL to access On Demand Applications:";
            // 
            // onDemandViaLocalEntry
            // 
            this.onDemandViaLocalEntry.AutoSize = true;
            this.onDemandViaLocalEntry.Location = new System.Drawing.Point(44, 48);
            this.onDemandViaLocalEntry.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.onDemandViaLocalEntry.Name = "onDemandViaLocalEntry";
            this.onDemandViaLocalEntry.Size = new System.Drawing.Size(527, 24);
            this.onDemandViaLocalEntry.TabIndex = 1;
            this.onDemandViaLocalEntry.TabStop = true;
            this.onDemandViaLocalEntry.Text = "Access from this Web Console installation (requires trusted certificate)";
            this.onDemandViaLocalEntry.UseVisualStyleBackColor = true;
            // 
            // onDemandViaProductsEntry
            // 
            this.onDemandViaProductsEntry.AutoSize = true;
            this.onDemandViaProductsEntry.Location = new System.Drawing.Point(44, 83);
            this.onDemandViaProductsEntry.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.onDemandViaProductsEntry.Name = "onDemandViaProductsEntry";
            this.onDemandViaProductsEntry.Size = new System.Drawing.Size(536, 24);
            this.onDemandViaProductsEntry.TabIndex = 2;
            this.onDemandViaProductsEntry.TabStop = true;
            this.onDemandViaProductsEntry.Text = "Access from public cloud web hosting (requires HTTPS internet access)";
            this.onDemandViaProductsEntry.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(16, 134);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(717, 195);
            this.label2.TabIndex = 3;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // OnDemandApplicationConfigurationView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.onDemandViaProductsEntry);
            this.Controls.Add(this.onDemandViaLocalEntry);
            this.Controls.Add(this.label1);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "OnDemandApplicationConfigurationView";
            this.Size = new System.Drawing.Size(800, 615);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton onDemandViaLocalEntry;
        private System.Windows.Forms.RadioButton onDemandViaProductsEntry;
        private System.Windows.Forms.Label label2;
    }
}
