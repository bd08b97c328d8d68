namespace ServerConfigCheck.Pages
{
    partial class ConfirmChangesPage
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
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "Name",
            "Value"}, -1);
            this.lblTitle = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lvChangeRequests = new System.Windows.Forms.ListView();
            this.chdr1 = new System.Windows.Forms.ColumnHeader();
            this.chdr2 = new System.Windows.Forms.ColumnHeader();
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
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Confirm Changes";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(22, 77);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(632, 46);
            this.label1.TabIndex = 1;
            this.label1.Text = "The configuration changes that are checked will be made when you click \"Confirm\".  Uncheck any changes you do not want to make at this time.";
            // 
            // lvChangeRequests
            // 
            this.lvChangeRequests.CheckBoxes = true;
            this.lvChangeRequests.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chdr1,
            this.chdr2});
            this.lvChangeRequests.FullRowSelect = true;
            this.lvChangeRequests.HideSelection = false;
            listViewItem1.StateImageIndex = 0;
            this.lvChangeRequests.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
            this.lvChangeRequests.LabelWrap = false;
            this.lvChangeRequests.Location = new System.Drawing.Point(27, 128);
            this.lvChangeRequests.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lvChangeRequests.Name = "lvChangeRequests";
            this.lvChangeRequests.Size = new System.Drawing.Size(718, 429);
            this.lvChangeRequests.TabIndex = 3;
            this.lvChangeRequests.UseCompatibleStateImageBehavior = false;
            this.lvChangeRequests.View = System.Windows.Forms.View.Details;
            this.lvChangeRequests.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvChangeRequests_ItemCheck);
            // 
            // chdr1
            // 
            this.chdr1.Text = "Type";
            this.chdr1.Width = 150;
            // 
            // chdr2
            // 
            this.chdr2.Text = "Pending Change";
            this.chdr2.Width = 600;
            // 
            // ConfirmChangesPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvChangeRequests);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblTitle);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "ConfirmChangesPage";
            this.Size = new System.Drawing.Size(810, 600);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView lvChangeRequests;
        private System.Windows.Forms.ColumnHeader chdr1;
        private System.Windows.Forms.ColumnHeader chdr2;
    }
}
