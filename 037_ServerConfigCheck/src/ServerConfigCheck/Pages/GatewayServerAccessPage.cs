/*
 * Wizard page that edits how clients reach the Gateway Server, with an internal and an external
 * access, each made of a protocol, an optional port and a specifier. OnWizardPageLoad splits the
 * stored "Protocol|Port" strings of GlobalState._proposedConfiguration into the controls through
 * LoadFields and StoredToDisplay, and shows the current configuration's raw values in disabled
 * boxes. OnWizardPageNextButton rebuilds both strings with BuildProtocolString. Only if both
 * validate does it write them and the trimmed specifiers back and move to NetworkInformationPage;
 * Back returns to URLConfirmationPage.
 */
using System;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    public class GatewayServerAccessPage : System.Windows.Forms.UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblExplanation;

        private System.Windows.Forms.Label lblInternal;
        private System.Windows.Forms.Label lblIntProtocol;
        private System.Windows.Forms.ComboBox cmbIntProtocol;
        private System.Windows.Forms.Label lblIntPort;
        private System.Windows.Forms.TextBox txtIntPort;
        private System.Windows.Forms.Label lblIntSpecifier;
        private System.Windows.Forms.TextBox txtIntSpecifier;

        private System.Windows.Forms.Label lblExternal;
        private System.Windows.Forms.Label lblExtProtocol;
        private System.Windows.Forms.ComboBox cmbExtProtocol;
        private System.Windows.Forms.Label lblExtPort;
        private System.Windows.Forms.TextBox txtExtPort;
        private System.Windows.Forms.Label lblExtSpecifier;
        private System.Windows.Forms.TextBox txtExtSpecifier;
        private System.Windows.Forms.Label lblIntCurrent;
        private System.Windows.Forms.TextBox txtIntCurrentValue;
        private System.Windows.Forms.TextBox txtExtCurrentValue;
        private System.Windows.Forms.Label label1;

        public GatewayServerAccessPage()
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

            // DisplayString = Protocol [+ "|" + Port] -- Specifier
            LoadFields(
                GlobalState._proposedConfiguration.gwsInternalProtocol,
                GlobalState._proposedConfiguration.gwsInternalSpecifier,
                cmbIntProtocol, txtIntPort, txtIntSpecifier);

            LoadFields(
                GlobalState._proposedConfiguration.gwsExternalProtocol,
                GlobalState._proposedConfiguration.gwsExternalSpecifier,
                cmbExtProtocol, txtExtPort, txtExtSpecifier);
             
            // Current values are shown unparsed, e.g. "UDP/IP|3074 -- host"; a null protocol
            // concatenates as empty, giving " -- host".
            txtIntCurrentValue.Text = GlobalState._currentConfiguration.gwsInternalProtocol + " -- " + GlobalState._currentConfiguration.gwsInternalSpecifier;
            txtExtCurrentValue.Text = GlobalState._currentConfiguration.gwsExternalProtocol + " -- " + GlobalState._currentConfiguration.gwsExternalSpecifier;
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(new URLConfirmationPage());
        }

        public void OnWizardPageNextButton()
        {
            string internalProtocol, externalProtocol;

            // Both strings are built before anything is written, so an invalid external entry also
            // leaves the internal values unsaved; the warning box shows the thrown message and the
            // page stays open.
            try
            {
                internalProtocol = BuildProtocolString("internal", cmbIntProtocol, txtIntPort);
                externalProtocol = BuildProtocolString("external", cmbExtProtocol, txtExtPort);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Specifiers are trimmed but not validated; a blank box is stored as an empty string.
            string internalSpecifier = txtIntSpecifier.Text.Trim();
            string externalSpecifier = txtExtSpecifier.Text.Trim();

            GlobalState._proposedConfiguration.gwsInternalProtocol = internalProtocol;
            GlobalState._proposedConfiguration.gwsInternalSpecifier = internalSpecifier;
            GlobalState._proposedConfiguration.gwsExternalProtocol = externalProtocol;
            GlobalState._proposedConfiguration.gwsExternalSpecifier = externalSpecifier;

            _parent.LoadWizardPage(new NetworkInformationPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        /// <summary>
        /// Split a stored value (e.g. "UDP/IP|3074" or "SSL") into combo/port/specifier fields.
        /// Accepts both the detection strings (UDP/IP, TCP/IP) and display strings (UDP, TCP, SSL, WSS).
        /// </summary>
        private static void LoadFields(string storedProtocol, string storedSpecifier,
                                       ComboBox cmbProtocol, TextBox txtPort, TextBox txtSpecifier)
        {
            string protocol = null;
            string port = null;

            if (!string.IsNullOrEmpty(storedProtocol))
            {
                // Splits at the first '|': "UDP/IP|3074" gives protocol "UDP/IP" and port "3074",
                // while "SSL" gives no port.
                int bar = storedProtocol.IndexOf('|');
                protocol = bar >= 0 ? storedProtocol.Substring(0, bar) : storedProtocol;
                port     = bar >= 0 ? storedProtocol.Substring(bar + 1) : null;
            }

            string displayProtocol = StoredToDisplay(protocol);
            // An unknown or empty protocol leaves nothing selected, which makes
            // BuildProtocolString reject Next until the user picks one.
            if (displayProtocol != null && cmbProtocol.Items.Contains(displayProtocol))
            {
                cmbProtocol.SelectedItem = displayProtocol;
            }
            else
            {
                cmbProtocol.SelectedIndex = -1;
            }

            // Only ports 1 to 65535 are shown; "0", "abc" or "70000" blank the box, and "03074" is
            // normalized to "3074".
            txtPort.Text = (port != null && ushort.TryParse(port, out ushort p) && p > 0)
                ? p.ToString()
                : string.Empty;

            txtSpecifier.Text = storedSpecifier ?? string.Empty;
        }

        /// <summary>
        /// Build the string to persist: "Protocol" or "Protocol|Port".
        /// Throws Exception with a user-facing message on invalid input.
        /// </summary>
        private static string BuildProtocolString(string label,
                                                  ComboBox cmbProtocol, TextBox txtPort)
        {
            // No selection throws, with the label naming the side, e.g. "internal", in the
            // message.
            if (cmbProtocol.SelectedIndex < 0)
            {
                throw new Exception($"Please select a protocol for the {label} Gateway access.");
            }

            string protocol = (string)cmbProtocol.SelectedItem;
            string portText = txtPort.Text.Trim();

            ushort port = 0;
            if (!string.IsNullOrEmpty(portText))
            {
                // Port 0 is rejected like unparsable text, so leaving the box blank is the only
                // way to omit the port.
                if (!ushort.TryParse(portText, out port) || port == 0)
                {
                    throw new Exception($"Port for the {label} Gateway access must be a number between 1 and 65535, or blank.");
                }
            }

            // Stores the display name, so a loaded "UDP/IP|3074" is saved back as "UDP|3074", and
            // a blank port gives just "SSL".
            return port > 0 ? $"{protocol}|{port}" : protocol;
        }

        /// <summary>
        /// Map a stored/detection-string protocol to its display name for the combo box.
        /// </summary>
        private static string StoredToDisplay(string stored)
        {
            if (string.IsNullOrEmpty(stored)) return null;
            // Matching is case-insensitive through ToUpperInvariant, so "udp/ip" also maps to
            // "UDP"; "IP" maps to "UDP", "HTTPSYS" maps to "WSS", and anything else returns null.
            switch (stored.ToUpperInvariant())
            {
                case "IP":      return "UDP";
                case "UDP":     return "UDP";
                case "UDP/IP":  return "UDP";
                case "TCP":     return "TCP";
                case "TCP/IP":  return "TCP";
                case "WS":      return "WS";
                case "SSL":     return "SSL";
                case "WSS":     return "WSS";
                case "HTTPSYS": return "WSS";
                default:        return null;
            }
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

        /// <summary>
        /// Both protocol combos are DropDownList with the same five items, so SelectedItem is
        /// always a string StoredToDisplay can return and the cast in BuildProtocolString holds;
        /// the port boxes cap input at five characters.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblExplanation = new System.Windows.Forms.Label();

            this.lblInternal = new System.Windows.Forms.Label();
            this.lblIntProtocol = new System.Windows.Forms.Label();
            this.cmbIntProtocol = new System.Windows.Forms.ComboBox();
            this.lblIntPort = new System.Windows.Forms.Label();
            this.txtIntPort = new System.Windows.Forms.TextBox();
            this.lblIntSpecifier = new System.Windows.Forms.Label();
            this.txtIntSpecifier = new System.Windows.Forms.TextBox();

            this.lblExternal = new System.Windows.Forms.Label();
            this.lblExtProtocol = new System.Windows.Forms.Label();
            this.cmbExtProtocol = new System.Windows.Forms.ComboBox();
            this.lblExtPort = new System.Windows.Forms.Label();
            this.txtExtPort = new System.Windows.Forms.TextBox();
            this.lblExtSpecifier = new System.Windows.Forms.Label();
            this.txtExtSpecifier = new System.Windows.Forms.TextBox();
            this.lblIntCurrent = new System.Windows.Forms.Label();
            this.txtIntCurrentValue = new System.Windows.Forms.TextBox();
            this.txtExtCurrentValue = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(22, 23);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(210, 20);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Gateway Server Access";
            // 
            // lblExplanation
            // 
            this.lblExplanation.Location = new System.Drawing.Point(33, 58);
            this.lblExplanation.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblExplanation.Name = "lblExplanation";
            this.lblExplanation.Size = new System.Drawing.Size(735, 74);
            this.lblExplanation.TabIndex = 1;
            this.lblExplanation.Text = "Specify how clients connect to the Gateway Server.  Protocol and optional port determine the transport; specifier is the hostname or address clients use to reach the Gateway.";
            // 
            // lblInternal
            // 
            this.lblInternal.AutoSize = true;
            this.lblInternal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInternal.Location = new System.Drawing.Point(33, 149);
            this.lblInternal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblInternal.Name = "lblInternal";
            this.lblInternal.Size = new System.Drawing.Size(293, 20);
            this.lblInternal.TabIndex = 2;
            this.lblInternal.Text = "Gateway Server Access (Internal)";
            // 
            // lblIntProtocol
            // 
            this.lblIntProtocol.AutoSize = true;
            this.lblIntProtocol.Location = new System.Drawing.Point(123, 189);
            this.lblIntProtocol.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblIntProtocol.Name = "lblIntProtocol";
            this.lblIntProtocol.Size = new System.Drawing.Size(71, 20);
            this.lblIntProtocol.TabIndex = 3;
            this.lblIntProtocol.Text = "Protocol:";
            // 
            // cmbIntProtocol
            // 
            this.cmbIntProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIntProtocol.FormattingEnabled = true;
            this.cmbIntProtocol.Items.AddRange(new object[] {
            "UDP",
            "TCP",
            "WS",
            "SSL",
            "WSS"});
            this.cmbIntProtocol.Location = new System.Drawing.Point(218, 186);
            this.cmbIntProtocol.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIntProtocol.Name = "cmbIntProtocol";
            this.cmbIntProtocol.Size = new System.Drawing.Size(133, 28);
            this.cmbIntProtocol.TabIndex = 4;
            // 
            // lblIntPort
            // 
            this.lblIntPort.AutoSize = true;
            this.lblIntPort.Location = new System.Drawing.Point(372, 192);
            this.lblIntPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblIntPort.Name = "lblIntPort";
            this.lblIntPort.Size = new System.Drawing.Size(42, 20);
            this.lblIntPort.TabIndex = 5;
            this.lblIntPort.Text = "Port:";
            // 
            // txtIntPort
            // 
            this.txtIntPort.Location = new System.Drawing.Point(428, 186);
            this.txtIntPort.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtIntPort.MaxLength = 5;
            this.txtIntPort.Name = "txtIntPort";
            this.txtIntPort.Size = new System.Drawing.Size(96, 26);
            this.txtIntPort.TabIndex = 6;
            // 
            // lblIntSpecifier
            // 
            this.lblIntSpecifier.AutoSize = true;
            this.lblIntSpecifier.Location = new System.Drawing.Point(119, 232);
            this.lblIntSpecifier.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblIntSpecifier.Name = "lblIntSpecifier";
            this.lblIntSpecifier.Size = new System.Drawing.Size(75, 20);
            this.lblIntSpecifier.TabIndex = 7;
            this.lblIntSpecifier.Text = "Specifier:";
            // 
            // txtIntSpecifier
            // 
            this.txtIntSpecifier.Location = new System.Drawing.Point(218, 229);
            this.txtIntSpecifier.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtIntSpecifier.Name = "txtIntSpecifier";
            this.txtIntSpecifier.Size = new System.Drawing.Size(524, 26);
            this.txtIntSpecifier.TabIndex = 8;
            // 
            // lblExternal
            // 
            this.lblExternal.AutoSize = true;
            this.lblExternal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExternal.Location = new System.Drawing.Point(33, 338);
            this.lblExternal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblExternal.Name = "lblExternal";
            this.lblExternal.Size = new System.Drawing.Size(299, 20);
            this.lblExternal.TabIndex = 9;
            this.lblExternal.Text = "Gateway Server Access (External)";
            // 
            // lblExtProtocol
            // 
            this.lblExtProtocol.AutoSize = true;
            this.lblExtProtocol.Location = new System.Drawing.Point(123, 378);
            this.lblExtProtocol.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblExtProtocol.Name = "lblExtProtocol";
            this.lblExtProtocol.Size = new System.Drawing.Size(71, 20);
            this.lblExtProtocol.TabIndex = 10;
            this.lblExtProtocol.Text = "Protocol:";
            // 
            // cmbExtProtocol
            // 
            this.cmbExtProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExtProtocol.FormattingEnabled = true;
            this.cmbExtProtocol.Items.AddRange(new object[] {
            "UDP",
            "TCP",
            "WS",
            "SSL",
            "WSS"});
            this.cmbExtProtocol.Location = new System.Drawing.Point(218, 375);
            this.cmbExtProtocol.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbExtProtocol.Name = "cmbExtProtocol";
            this.cmbExtProtocol.Size = new System.Drawing.Size(133, 28);
            this.cmbExtProtocol.TabIndex = 11;
            // 
            // lblExtPort
            // 
            this.lblExtPort.AutoSize = true;
            this.lblExtPort.Location = new System.Drawing.Point(372, 381);
            this.lblExtPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblExtPort.Name = "lblExtPort";
            this.lblExtPort.Size = new System.Drawing.Size(42, 20);
            this.lblExtPort.TabIndex = 12;
            this.lblExtPort.Text = "Port:";
            // 
            // txtExtPort
            // 
            this.txtExtPort.Location = new System.Drawing.Point(428, 375);
            this.txtExtPort.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtExtPort.MaxLength = 5;
            this.txtExtPort.Name = "txtExtPort";
            this.txtExtPort.Size = new System.Drawing.Size(96, 26);
            this.txtExtPort.TabIndex = 13;
            // 
            // lblExtSpecifier
            // 
            this.lblExtSpecifier.AutoSize = true;
            this.lblExtSpecifier.Location = new System.Drawing.Point(119, 424);
            this.lblExtSpecifier.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblExtSpecifier.Name = "lblExtSpecifier";
            this.lblExtSpecifier.Size = new System.Drawing.Size(75, 20);
            this.lblExtSpecifier.TabIndex = 14;
            this.lblExtSpecifier.Text = "Specifier:";
            // 
            // txtExtSpecifier
            // 
            this.txtExtSpecifier.Location = new System.Drawing.Point(218, 418);
            this.txtExtSpecifier.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtExtSpecifier.Name = "txtExtSpecifier";
            this.txtExtSpecifier.Size = new System.Drawing.Size(523, 26);
            this.txtExtSpecifier.TabIndex = 15;
            // 
            // lblIntCurrent
            // 
            this.lblIntCurrent.AutoSize = true;
            this.lblIntCurrent.Location = new System.Drawing.Point(87, 280);
            this.lblIntCurrent.Name = "lblIntCurrent";
            this.lblIntCurrent.Size = new System.Drawing.Size(107, 20);
            this.lblIntCurrent.TabIndex = 16;
            this.lblIntCurrent.Text = "Current value:";
            // 
            // txtIntCurrentValue
            // 
            this.txtIntCurrentValue.Enabled = false;
            this.txtIntCurrentValue.Location = new System.Drawing.Point(218, 277);
            this.txtIntCurrentValue.Name = "txtIntCurrentValue";
            this.txtIntCurrentValue.Size = new System.Drawing.Size(524, 26);
            this.txtIntCurrentValue.TabIndex = 17;
            // 
            // txtExtCurrentValue
            // 
            this.txtExtCurrentValue.Enabled = false;
            this.txtExtCurrentValue.Location = new System.Drawing.Point(218, 470);
            this.txtExtCurrentValue.Name = "txtExtCurrentValue";
            this.txtExtCurrentValue.Size = new System.Drawing.Size(524, 26);
            this.txtExtCurrentValue.TabIndex = 19;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(87, 473);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 20);
            this.label1.TabIndex = 18;
            this.label1.Text = "Current value:";
            // 
            // GatewayServerAccessPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtExtCurrentValue);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtIntCurrentValue);
            this.Controls.Add(this.lblIntCurrent);
            this.Controls.Add(this.txtExtSpecifier);
            this.Controls.Add(this.lblExtSpecifier);
            this.Controls.Add(this.txtExtPort);
            this.Controls.Add(this.lblExtPort);
            this.Controls.Add(this.cmbExtProtocol);
            this.Controls.Add(this.lblExtProtocol);
            this.Controls.Add(this.lblExternal);
            this.Controls.Add(this.txtIntSpecifier);
            this.Controls.Add(this.lblIntSpecifier);
            this.Controls.Add(this.txtIntPort);
            this.Controls.Add(this.lblIntPort);
            this.Controls.Add(this.cmbIntProtocol);
            this.Controls.Add(this.lblIntProtocol);
            this.Controls.Add(this.lblInternal);
            this.Controls.Add(this.lblExplanation);
            this.Controls.Add(this.lblTitle);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "GatewayServerAccessPage";
            this.Size = new System.Drawing.Size(810, 600);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
