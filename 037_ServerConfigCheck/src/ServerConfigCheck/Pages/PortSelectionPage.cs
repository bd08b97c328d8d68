using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// The Gateway Server's SSL port (0 turns SSL off) and the IIS web site's https ports. Each
    /// field applies only when its product is installed here.
    /// </summary>
    public class PortSelectionPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private Label lblTitle;
        private Label lblExplanation;
        private Label lblGwsPort;
        private TextBox txtGwsPort;
        private Label lblWebPorts;
        private TextBox txtWebPorts;

        public PortSelectionPage()
        {
            InitializeComponent();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
            ConfigurationState proposed = GlobalState._proposedConfiguration;
            txtGwsPort.Enabled = proposed.bIsGWSInstalled;
            txtGwsPort.Text = proposed.gwsSSLPort;
            txtWebPorts.Enabled = proposed.bIsWCInstalled;
            txtWebPorts.Text = proposed.webBindings == null ? "" : string.Join(",", proposed.webBindings.Select(b => b.port));
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(new PreferredDNSPage());
        }

        /// <summary>
        /// Bindings of ports that stay keep their certificate; new ports start without one.
        /// </summary>
        public void OnWizardPageNextButton()
        {
            ConfigurationState proposed = GlobalState._proposedConfiguration;
            string gwsPort = proposed.gwsSSLPort;
            if (proposed.bIsGWSInstalled)
            {
                if (!ushort.TryParse(txtGwsPort.Text.Trim(), out ushort port))
                {
                    throw new Exception("The Gateway Server SSL port must be a number from 1 to 65535, or 0 to turn SSL off.");
                }
                gwsPort = port.ToString();
            }
            List<IISBindings> bindings = proposed.webBindings;
            if (proposed.bIsWCInstalled)
            {
                List<string> ports = new List<string>();
                foreach (string text in txtWebPorts.Text.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    if (!ushort.TryParse(text, out ushort port) || port == 0)
                    {
                        throw new Exception(string.Format("'{0}' is not a port number from 1 to 65535.", text));
                    }
                    if (!ports.Contains(port.ToString()))
                    {
                        ports.Add(port.ToString());
                    }
                }
                if (ports.Count == 0)
                {
                    throw new Exception("The web site needs at least one https port.");
                }
                bindings = ports.Select(p => proposed.webBindings.FirstOrDefault(b => b.port == p) ?? new IISBindings("https", p, null)).ToList();
            }
            proposed.gwsSSLPort = gwsPort;
            proposed.webBindings = bindings;
            _parent.LoadWizardPage(new CertificateSelectionPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "Port Selection" };
            lblExplanation = new Label
            {
                Location = new Point(22, 66),
                Size = new Size(760, 74),
                Text = "Choose the port the Gateway Server listens on for SSL connections (0 turns SSL off), and the https ports of the " +
                    "IIS web site of the Web Console, separated by commas.",
            };
            lblGwsPort = new Label { AutoSize = true, Location = new Point(22, 160), Text = "Gateway Server SSL port:" };
            txtGwsPort = new TextBox { Location = new Point(260, 157), Size = new Size(120, 26), MaxLength = 5, Name = "txtGwsPort" };
            lblWebPorts = new Label { AutoSize = true, Location = new Point(22, 206), Text = "IIS web site https ports:" };
            txtWebPorts = new TextBox { Location = new Point(260, 203), Size = new Size(480, 26), Name = "txtWebPorts" };
            Controls.AddRange(new Control[] { lblTitle, lblExplanation, lblGwsPort, txtGwsPort, lblWebPorts, txtWebPorts });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "PortSelectionPage";
            Size = new Size(810, 600);
        }
    }
}
