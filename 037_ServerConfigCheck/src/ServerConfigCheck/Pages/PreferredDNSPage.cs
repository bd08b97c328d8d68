using System.Drawing;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// The fully qualified domain name that clients reach this server by. Next accepts only a
    /// name with a dot that DNS resolves.
    /// </summary>
    public class PreferredDNSPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private Label lblTitle;
        private Label lblExplanation;
        private Label lblFQDN;
        private TextBox txtFQDN;
        private Label lblMachine;
        private TextBox txtMachine;

        public PreferredDNSPage()
        {
            InitializeComponent();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
            txtFQDN.Text = GlobalState._proposedConfiguration.fqdn;
            txtMachine.Text = GlobalState.machineServerName;
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(new CurrentConfigurationPage());
        }

        public void OnWizardPageNextButton()
        {
            GlobalState._proposedConfiguration.fqdn = GlobalState.ValidateDNSName(txtFQDN.Text.Trim());
            _parent.LoadWizardPage(new PortSelectionPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "Preferred DNS Name" };
            lblExplanation = new Label
            {
                Location = new Point(22, 66),
                Size = new Size(760, 74),
                Text = "Enter the fully qualified domain name (FQDN) by which clients reach this server.  The server's URLs are built from it, " +
                    "and its SSL certificate must name it.",
            };
            lblFQDN = new Label { AutoSize = true, Location = new Point(22, 160), Text = "Preferred FQDN:" };
            txtFQDN = new TextBox { Location = new Point(200, 157), Size = new Size(540, 26), Name = "txtFQDN" };
            lblMachine = new Label { AutoSize = true, Location = new Point(22, 206), Text = "This machine:" };
            txtMachine = new TextBox { Location = new Point(200, 203), Size = new Size(540, 26), Enabled = false };
            Controls.AddRange(new Control[] { lblTitle, lblExplanation, lblFQDN, txtFQDN, lblMachine, txtMachine });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "PreferredDNSPage";
            Size = new Size(810, 600);
        }
    }
}
