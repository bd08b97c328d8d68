namespace ProxyInstallerWizardUI
{
    partial class PortSelectionEntryView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortSelectionEntryView));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gatewaySSLPortEntry = new System.Windows.Forms.TextBox();
            this.webSitePanel = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.addWebSitePortButton = new System.Windows.Forms.Button();
            this.webSitePortEntry = new System.Windows.Forms.TextBox();
            this.webSitePortListDisplay = new System.Windows.Forms.DataGridView();
            this.webSitePortsTCPPortColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.webSitePortsDeleteColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.label3 = new System.Windows.Forms.Label();
            this.gatewayPanel = new System.Windows.Forms.GroupBox();
            this.checkBoxEnableGatewaySSL = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.webSitePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webSitePortListDisplay)).BeginInit();
            this.gatewayPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // gatewaySSLPortEntry
            // 
            this.gatewaySSLPortEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.gatewaySSLPortEntry.Location = new System.Drawing.Point(649, 67);
            this.gatewaySSLPortEntry.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.gatewaySSLPortEntry.Name = "gatewaySSLPortEntry";
            this.gatewaySSLPortEntry.Size = new System.Drawing.Size(114, 26);
            this.gatewaySSLPortEntry.TabIndex = 1;
            this.gatewaySSLPortEntry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.portEntry_KeyDown);
            // 
            // webSitePanel
            // 
            this.webSitePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webSitePanel.Controls.Add(this.label2);
            this.webSitePanel.Controls.Add(this.addWebSitePortButton);
            this.webSitePanel.Controls.Add(this.webSitePortEntry);
            this.webSitePanel.Controls.Add(this.webSitePortListDisplay);
            this.webSitePanel.Location = new System.Drawing.Point(9, 23);
            this.webSitePanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.webSitePanel.Name = "webSitePanel";
            this.webSitePanel.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.webSitePanel.Size = new System.Drawing.Size(773, 194);
            this.webSitePanel.TabIndex = 0;
            this.webSitePanel.TabStop = false;
            this.webSitePanel.Text = "Web Site Ports";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(9, 43);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(475, 126);
            this.label2.TabIndex = 0;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // addWebSitePortButton
            // 
            this.addWebSitePortButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addWebSitePortButton.Location = new System.Drawing.Point(493, 83);
            this.addWebSitePortButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.addWebSitePortButton.Name = "addWebSitePortButton";
            this.addWebSitePortButton.Size = new System.Drawing.Size(112, 35);
            this.addWebSitePortButton.TabIndex = 3;
            this.addWebSitePortButton.Text = "Add Port >>";
            this.addWebSitePortButton.UseVisualStyleBackColor = true;
            this.addWebSitePortButton.Click += new System.EventHandler(this.addWebSitePortButton_Click);
            // 
            // webSitePortEntry
            // 
            this.webSitePortEntry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.webSitePortEntry.Location = new System.Drawing.Point(493, 43);
            this.webSitePortEntry.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.webSitePortEntry.Name = "webSitePortEntry";
            this.webSitePortEntry.Size = new System.Drawing.Size(110, 26);
            this.webSitePortEntry.TabIndex = 2;
            this.webSitePortEntry.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.webSitePortEntry.TextChanged += new System.EventHandler(this.webSitePortEntry_TextChanged);
            this.webSitePortEntry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.portEntry_KeyDown);
            // 
            // webSitePortListDisplay
            // 
            this.webSitePortListDisplay.AllowUserToAddRows = false;
            this.webSitePortListDisplay.AllowUserToResizeColumns = false;
            this.webSitePortListDisplay.AllowUserToResizeRows = false;
            this.webSitePortListDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.webSitePortListDisplay.BackgroundColor = System.Drawing.SystemColors.Window;
            this.webSitePortListDisplay.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.webSitePortListDisplay.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.webSitePortListDisplay.ColumnHeadersVisible = false;
            this.webSitePortListDisplay.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.webSitePortsTCPPortColumn,
            this.webSitePortsDeleteColumn});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.webSitePortListDisplay.DefaultCellStyle = dataGridViewCellStyle1;
            this.webSitePortListDisplay.Location = new System.Drawing.Point(614, 43);
            this.webSitePortListDisplay.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.webSitePortListDisplay.MultiSelect = false;
            this.webSitePortListDisplay.Name = "webSitePortListDisplay";
            this.webSitePortListDisplay.ReadOnly = true;
            this.webSitePortListDisplay.RowHeadersVisible = false;
            this.webSitePortListDisplay.RowHeadersWidth = 62;
            this.webSitePortListDisplay.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.webSitePortListDisplay.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.webSitePortListDisplay.Size = new System.Drawing.Size(150, 111);
            this.webSitePortListDisplay.TabIndex = 4;
            this.webSitePortListDisplay.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.webSitePortListDisplay_CellContentClick);
            this.webSitePortListDisplay.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.webSitePortListDisplay_CellMouseEnter);
            this.webSitePortListDisplay.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.webSitePortListDisplay_CellMouseLeave);
            this.webSitePortListDisplay.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.webSitePortListDisplay_UserDeletingRow);
            // 
            // webSitePortsTCPPortColumn
            // 
            this.webSitePortsTCPPortColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.webSitePortsTCPPortColumn.DataPropertyName = "Port";
            dataGridViewCellStyle2.Format = "N0";
            dataGridViewCellStyle2.NullValue = null;
            this.webSitePortsTCPPortColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.webSitePortsTCPPortColumn.HeaderText = "TCP Port";
            this.webSitePortsTCPPortColumn.MinimumWidth = 8;
            this.webSitePortsTCPPortColumn.Name = "webSitePortsTCPPortColumn";
            this.webSitePortsTCPPortColumn.ReadOnly = true;
            // 
            // webSitePortsDeleteColumn
            // 
            this.webSitePortsDeleteColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.NullValue = resources.GetObject("dataGridViewCellStyle5.NullValue");
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Window;
            this.webSitePortsDeleteColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.webSitePortsDeleteColumn.HeaderText = "";
            this.webSitePortsDeleteColumn.Image = Resources.Cancel_12x;
            this.webSitePortsDeleteColumn.MinimumWidth = 30;
            this.webSitePortsDeleteColumn.Name = "webSitePortsDeleteColumn";
            this.webSitePortsDeleteColumn.ReadOnly = true;
            this.webSitePortsDeleteColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.webSitePortsDeleteColumn.ToolTipText = "Delete";
            this.webSitePortsDeleteColumn.Width = 30;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point(9, 70);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(631, 52);
            this.label3.TabIndex = 0;
            this.label3.Text = "Enter the port on which the Gateway should listen for the SSL protocol.";
            // 
            // gatewayPanel
            // 
            this.gatewayPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gatewayPanel.Controls.Add(this.checkBoxEnableGatewaySSL);
            this.gatewayPanel.Controls.Add(this.label3);
            this.gatewayPanel.Controls.Add(this.gatewaySSLPortEntry);
            this.gatewayPanel.Location = new System.Drawing.Point(9, 242);
            this.gatewayPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.gatewayPanel.Name = "gatewayPanel";
            this.gatewayPanel.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.gatewayPanel.Size = new System.Drawing.Size(773, 134);
            this.gatewayPanel.TabIndex = 0;
            this.gatewayPanel.TabStop = false;
            this.gatewayPanel.Text = "Gateway SSL Protocol Port";
            // 
            // checkBoxEnableGatewaySSL
            // 
            this.checkBoxEnableGatewaySSL.AutoSize = true;
            this.checkBoxEnableGatewaySSL.Location = new System.Drawing.Point(7, 40);
            this.checkBoxEnableGatewaySSL.Name = "checkBoxEnableGatewaySSL";
            this.checkBoxEnableGatewaySSL.Size = new System.Drawing.Size(520, 24);
            this.checkBoxEnableGatewaySSL.TabIndex = 2;
            this.checkBoxEnableGatewaySSL.Text = "Enable the Gateway Server to listen for inbound connections via SSL";
            this.checkBoxEnableGatewaySSL.UseVisualStyleBackColor = true;
            this.checkBoxEnableGatewaySSL.CheckedChanged += new System.EventHandler(this.checkBoxEnableGatewaySSL_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 421);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(756, 105);
            this.label1.TabIndex = 1;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // PortSelectionEntryView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gatewayPanel);
            this.Controls.Add(this.webSitePanel);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "PortSelectionEntryView";
            this.Size = new System.Drawing.Size(800, 615);
            this.webSitePanel.ResumeLayout(false);
            this.webSitePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webSitePortListDisplay)).EndInit();
            this.gatewayPanel.ResumeLayout(false);
            this.gatewayPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TextBox gatewaySSLPortEntry;
        private System.Windows.Forms.GroupBox webSitePanel;
        private System.Windows.Forms.DataGridView webSitePortListDisplay;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button addWebSitePortButton;
        private System.Windows.Forms.TextBox webSitePortEntry;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox gatewayPanel;
        private System.Windows.Forms.DataGridViewTextBoxColumn webSitePortsTCPPortColumn;
        private System.Windows.Forms.DataGridViewImageColumn webSitePortsDeleteColumn;
        private System.Windows.Forms.CheckBox checkBoxEnableGatewaySSL;
        private System.Windows.Forms.Label label1;
    }
}
