using System;
using System.Collections.Generic;

namespace ServerConfigCheck.Pages
{
    public partial class CurrentConfigurationPage : System.Windows.Forms.UserControl, IWizardPageInterface
    {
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

        #region Wizard Page Interface

        protected IWizardPageParentInterface _parent;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.ListView listVw;
        private System.Windows.Forms.ColumnHeader chdr1;
        private System.Windows.Forms.ColumnHeader chdr2;
        private System.Windows.Forms.Button btnExplain;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label txtStatusError;
        private System.Windows.Forms.Label txtStatusOK;

        public CurrentConfigurationPage()
        {
            InitializeComponent();
        }

        // This function creates a user-friendly string about an
        // item being installed/not installed.

        private string GetInstallString(bool bInstalled, int componentType)
        {
            if (bInstalled)
            {
                return "installed (version: " + GlobalState._currentConfiguration.GetComponentVersion(componentType) + ")";
            }
            else return "not on this server";
        }


        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
            _parent.ConfigureBackButton(true, null);
            _parent.ConfigureCancelButton(true, "Exit");

            System.Windows.Forms.ListViewItem item = null;

            listVw.Items.Clear();

            // Control the order of display of configuration
            // parameters here.

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("SQL Server Instance"));
            item.SubItems.Add(GlobalState._currentConfiguration.SQLDatabaseInstance);

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("SQL Server Database"));
            item.SubItems.Add(GlobalState._currentConfiguration.SQLDatabaseDatabase);

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Authentication Manager"));
            item.SubItems.Add(GetInstallString(GlobalState._currentConfiguration.bIsPIMInstalled, 2));

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Web Console"));
            item.SubItems.Add(GetInstallString(GlobalState._currentConfiguration.bIsWCInstalled, 1));

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Web Applications"));
            item.SubItems.Add(GetInstallString(GlobalState._currentConfiguration.bIsWebAppsInstalled, 3));

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Gateway Server"));
            item.SubItems.Add(GetInstallString(GlobalState._currentConfiguration.bIsGWSInstalled, 0));


            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Authentication Manager URL"));
            item.SubItems.Add(GlobalState._currentConfiguration.urlPIM);

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Web Console URL (internal)"));
            item.SubItems.Add(GlobalState._currentConfiguration.urlWCinternal);

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Web Console URL (external)"));
            item.SubItems.Add(GlobalState._currentConfiguration.urlWCexternal);

            if (GlobalState._currentConfiguration.trustedDeviceList?.Length != 0)
            {
                listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Trusted Device List"));
                item.SubItems.Add(GlobalState._currentConfiguration.trustedDeviceList);
            }

            if (GlobalState._currentConfiguration.bIsWCInstalled)
            {
                listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("IIS Web Site Name"));
                item.SubItems.Add(GlobalState._currentConfiguration.actualWebSite);

                // Use iteration to parameterly handle different/multiple bindings, if necessary.
                foreach (IISBindings b in GlobalState._currentConfiguration.webBindings)
                {
                    string text;

                    // Show a different binding description, whether or not a SSL cert is in use.
                    if (b.cert != null && b.cert.CommonName.Length > 0)
                    {
                        text = string.Format("{0} port {1}; certificate {2}", b.protocol.ToUpper(), b.port,
                            PrxCertificateLib.CertificateInfo.CertificateDescription(b.cert.CommonName, b.cert.FriendlyName, b.cert.ExpirationDate));
                    }
                    else
                    {
                        text = string.Format("{0} port {1}; no SSL certificate selected", b.protocol.ToUpper(), b.port);

                    }
                    listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("IIS Web Site Binding"));
                    item.SubItems.Add(text);
                }
            }
            if (GlobalState._currentConfiguration.bIsWCInstalled && GlobalState._currentConfiguration.applicationPoolWC != null)
            {
                listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("IIS AppPool"));
                if (GlobalState._currentConfiguration.applicationPoolWCIsRunning)
                {
                    item.SubItems.Add(string.Format("'{0}' is started.", GlobalState._currentConfiguration.applicationPoolWC));
                }
                else
                {
                    item.SubItems.Add(string.Format("'{0}' cannot be started and has an error.", GlobalState._currentConfiguration.applicationPoolWC));
                }
            }

            if (GlobalState._currentConfiguration.bIsGWSInstalled)
            {
                string text;

                if (GlobalState._currentConfiguration.gwsSSLPort == null || GlobalState._currentConfiguration.gwsSSLPort.CompareTo("0") == 0)
                {
                    text = "SSL protocol not enabled";
                }
                else
                {
                    text = string.Format("SSL port {0}", GlobalState._currentConfiguration.gwsSSLPort);

                }
                if (GlobalState._currentConfiguration.gwsCertInfo == null || GlobalState._currentConfiguration.gwsCertInfo.Thumbprint.Length == 0)
                {
                    text += "; no SSL certificate selected";
                }
                else if (GlobalState._currentConfiguration.gwsCertInfo.CommonName == null)
                {
                    text = string.Format("{0}; certificate thumbprint '{1}' not found on system", text, GlobalState._currentConfiguration.gwsCertInfo.Thumbprint);
                }
                else
                {
                    text = string.Format("{0}; certificate {1}", text, GlobalState._currentConfiguration.gwsCertInfo.Description);
                }
                listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Gateway Server Binding"));
                item.SubItems.Add(text);

                if (!string.IsNullOrEmpty(GlobalState._currentConfiguration.gwsInternalSpecifier))
                {
                    string access = string.Format("{0} {1}", GlobalState._currentConfiguration.gwsInternalProtocol ?? "(no protocol)", GlobalState._currentConfiguration.gwsInternalSpecifier);

                    listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Gateway Server Access (internal)"));
                    item.SubItems.Add(access);

                    var switchOn = GlobalState._currentConfiguration.gwsConnectivityResult;
                    string status;

                    switch (switchOn)
                    {
                        case GwsConnectivityResult.Reachable:
                            status = "Reachable (responded to probe)";
                            break;
                        case GwsConnectivityResult.NotRunning:
                            status = string.Format("Not reachable (0x{0:X8}) — specifier matches this machine; Gateway may be stopped",
                                GlobalState._currentConfiguration.gwsConnectivityHResult);
                            break;
                        case GwsConnectivityResult.Unreachable:
                            status = string.Format("Not reachable (0x{0:X8}) — specifier will be corrected",
                                GlobalState._currentConfiguration.gwsConnectivityHResult);
                            break;
                        default:
                            status = "Not checked (no valid protocol available)";
                            break;
                    }
                    listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Gateway Server Connectivity"));
                    item.SubItems.Add(status);
                }
                if (!string.IsNullOrEmpty(GlobalState._currentConfiguration.gwsExternalProtocol) || !string.IsNullOrEmpty(GlobalState._currentConfiguration.gwsExternalSpecifier))
                {
                    string access = string.Format("{0} {1}", GlobalState._currentConfiguration.gwsExternalProtocol ?? "(no protocol)", GlobalState._currentConfiguration.gwsExternalSpecifier ?? "(no specifier)").Trim();
                    listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Gateway Server Access (external)"));
                    item.SubItems.Add(access);
                }

                if (!string.IsNullOrEmpty(GlobalState._currentConfiguration.gwsRecordingDirectory))
                {
                    listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("GWS Recording Directory"));
                    item.SubItems.Add(GlobalState._currentConfiguration.gwsRecordingDirectory);
                }

                listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("GWS Audit Log to Text File"));
                item.SubItems.Add(GlobalState._currentConfiguration.gwsAuditLogToTextFile ? "Enabled" : "Disabled");

                if (!string.IsNullOrEmpty(GlobalState._currentConfiguration.gwsAuditOutputFileName))
                {
                    listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("GWS Audit Output Directory"));
                    item.SubItems.Add(GlobalState._currentConfiguration.gwsAuditOutputFileName);
                }
            }


            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Authentication Manager Discovery URL"));
            item.SubItems.Add(GlobalState._currentConfiguration.pimDiscoveryUrl);

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Authentication Manager Status"));
            item.SubItems.Add(string.Format("HTTP status code {0} = {1}", (int)GlobalState._currentConfiguration.pimDiscovery, GlobalState._currentConfiguration.pimDiscovery.ToString()));

            if (GlobalState._currentConfiguration.pimDiscoveryErrorExtra != null)
            {
                listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("Authentication Manager Status"));
                item.SubItems.Add(GlobalState._currentConfiguration.pimDiscoveryErrorExtra);
            }

            // List license keys here.

            List<string> Licensekeys = GlobalState._currentConfiguration.licenseKeys;

            listVw.Items.Add(item = new System.Windows.Forms.ListViewItem("License Keys"));
            if (Licensekeys is null || Licensekeys.Count == 0)
            {
                item.SubItems.Add("No license keys installed");
            }
            else
            {
                item.SubItems.Add(string.Format("{0} key{1} installed",
                    Licensekeys.Count, (Licensekeys.Count == 1) ? "" : "s"));

            }

            // Finished building contents, draw conclusion.

            if (GlobalState._currentConfiguration.explainConfigDetails == null)
            {
                txtStatusOK.Show();
                txtStatusError.Hide();

                btnExplain.Enabled = false;
                btnExplain.Hide();
            }
            else
            {
                txtStatusOK.Hide();
                txtStatusError.Show();

                btnExplain.Show();
                btnExplain.Enabled = true;
            }
        }

        public void OnWizardPageBackButton()
        {
            _parent.CancelMainWizardSequence();
        }

        public void OnWizardPageNextButton()
        {
            _parent.LoadWizardPage(new PreferredDNSPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.ExitApplication();
        }

        private void btnExplain_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(GlobalState._currentConfiguration.explainConfigDetails, "Explanation of Current Configuration");
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var lvi1 = new System.Windows.Forms.ListViewItem(new string[] { "Name", "Value" }, -1);

            this.lblTitle = new System.Windows.Forms.Label();
            this.listVw = new System.Windows.Forms.ListView();
            this.chdr1 = new System.Windows.Forms.ColumnHeader();
            this.chdr2 = new System.Windows.Forms.ColumnHeader();
            this.btnExplain = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtStatusError = new System.Windows.Forms.Label();
            this.txtStatusOK = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // lblTitle
 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(22, 23);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(127, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Current Configuration";

            // listVw

            this.listVw.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chdr1,
            this.chdr2});
            this.listVw.HideSelection = false;
            this.listVw.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
                lvi1});
            this.listVw.LabelWrap = false;
            this.listVw.Location = new System.Drawing.Point(25, 84);
            this.listVw.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.listVw.Name = "listVw";
            this.listVw.Size = new System.Drawing.Size(497, 209);
            this.listVw.TabIndex = 2;
            this.listVw.UseCompatibleStateImageBehavior = false;
            this.listVw.View = System.Windows.Forms.View.Details;

            // chdr1

            this.chdr1.Text = "Parameter";
            this.chdr1.Width = 145;

            // chdr2

            this.chdr2.Text = "Configuration Value";
            this.chdr2.Width = 500;

            // btnExplain

            this.btnExplain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExplain.Location = new System.Drawing.Point(444, 357);
            this.btnExplain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnExplain.Name = "btnExplain";
            this.btnExplain.Size = new System.Drawing.Size(78, 28);
            this.btnExplain.TabIndex = 4;
            this.btnExplain.Text = "Explain...";
            this.btnExplain.UseVisualStyleBackColor = true;
            this.btnExplain.Click += new System.EventHandler(this.btnExplain_Click);

            // label1

            this.label1.Location = new System.Drawing.Point(22, 46);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(500, 33);
            this.label1.TabIndex = 5;
            this.label1.Text = "The current configuration of the system is listed below, along with a message about configuration problems detected, if any.";

            // txtStatusError

            this.txtStatusError.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtStatusError.ForeColor = System.Drawing.Color.Firebrick;
            this.txtStatusError.Location = new System.Drawing.Point(22, 298);
            this.txtStatusError.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.txtStatusError.Name = "txtStatusError";
            this.txtStatusError.Size = new System.Drawing.Size(500, 54);
            this.txtStatusError.TabIndex = 7;
            this.txtStatusError.Text = "This configuration appears to have errors." +
            "  Click the [Explain...] button to get details, Next to walk through reconfiguri" +
            "ng the system, or Exit to close the application.";

            // txtStatusOK

            this.txtStatusOK.Location = new System.Drawing.Point(22, 300);
            this.txtStatusOK.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.txtStatusOK.Name = "txtStatusOK";
            this.txtStatusOK.Size = new System.Drawing.Size(500, 33);
            this.txtStatusOK.TabIndex = 8;
            this.txtStatusOK.Text = "This configuration appears to be valid.  Click Exit to close the application, or" +
            " Next to walk through wizard pages to reconfigure the system.";

            // CurrentConfigurationPage

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtStatusError);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnExplain);
            this.Controls.Add(this.listVw);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.txtStatusOK);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "CurrentConfigurationPage";
            this.Size = new System.Drawing.Size(540, 390);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
