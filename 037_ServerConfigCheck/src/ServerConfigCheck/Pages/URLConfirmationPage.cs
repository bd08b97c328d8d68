using System;
using System.Drawing;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// The URLs of the Authentication Manager and the Web Console that the farm database keeps.
    /// After a change of the preferred name, the URLs that named the old one are proposed with
    /// the new name and the first web site port.
    /// </summary>
    public class URLConfirmationPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private Label lblTitle;
        private Label lblExplanation;
        private Label lblPIM;
        private TextBox txtPIM;
        private Label lblWCInternal;
        private TextBox txtWCInternal;
        private Label lblWCExternal;
        private TextBox txtWCExternal;

        public URLConfirmationPage()
        {
            InitializeComponent();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
            ConfigurationState proposed = GlobalState._proposedConfiguration;
            string port = proposed.webBindings != null && proposed.webBindings.Count > 0 ? proposed.webBindings[0].port : "443";
            string root = string.Format("https://{0}{1}/", proposed.fqdn, port == "443" ? "" : ":" + port);
            txtPIM.Text = Propose(proposed.urlPIM, root + "auth/");
            txtWCInternal.Text = Propose(proposed.urlWCinternal, root);
            txtWCExternal.Text = Propose(proposed.urlWCexternal, root);
        }

        /// <summary>
        /// An empty URL, or one naming the current server name when the preferred name differs,
        /// becomes the default; any other stays.
        /// </summary>
        private static string Propose(string url, string defaultUrl)
        {
            string current = GlobalState._currentConfiguration.fqdn;
            bool renamed = !string.Equals(GlobalState._proposedConfiguration.fqdn, current, StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(url) || (renamed && Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && string.Equals(uri.Host, current, StringComparison.OrdinalIgnoreCase)))
            {
                return defaultUrl;
            }
            return url;
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(new CertificateSelectionPage());
        }

        public void OnWizardPageNextButton()
        {
            foreach (TextBox box in new[] { txtPIM, txtWCInternal, txtWCExternal })
            {
                string url = box.Text.Trim();
                if (url != "" && !(Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)))
                {
                    throw new Exception(string.Format("'{0}' is not a valid http or https URL.", url));
                }
            }
            GlobalState._proposedConfiguration.urlPIM = txtPIM.Text.Trim();
            GlobalState._proposedConfiguration.urlWCinternal = txtWCInternal.Text.Trim();
            GlobalState._proposedConfiguration.urlWCexternal = txtWCExternal.Text.Trim();
            _parent.LoadWizardPage(new GatewayServerAccessPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "URL Confirmation" };
            lblExplanation = new Label
            {
                Location = new Point(22, 66),
                Size = new Size(760, 74),
                Text = "Confirm the URLs by which users and the other server products reach the Authentication Manager and the Web Console.",
            };
            lblPIM = new Label { AutoSize = true, Location = new Point(22, 160), Text = "Authentication Manager URL:" };
            txtPIM = new TextBox { Location = new Point(300, 157), Size = new Size(480, 26), Name = "txtPIM" };
            lblWCInternal = new Label { AutoSize = true, Location = new Point(22, 206), Text = "Web Console URL (internal):" };
            txtWCInternal = new TextBox { Location = new Point(300, 203), Size = new Size(480, 26), Name = "txtWCInternal" };
            lblWCExternal = new Label { AutoSize = true, Location = new Point(22, 252), Text = "Web Console URL (external):" };
            txtWCExternal = new TextBox { Location = new Point(300, 249), Size = new Size(480, 26), Name = "txtWCExternal" };
            Controls.AddRange(new Control[] { lblTitle, lblExplanation, lblPIM, txtPIM, lblWCInternal, txtWCInternal, lblWCExternal, txtWCExternal });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "URLConfirmationPage";
            Size = new Size(810, 600);
        }
    }
}
