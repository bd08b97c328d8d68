using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The name users reach this machine's services by; this machine's own name is proposed.
    /// </summary>
    public class PreferredFQDNEntryView : WizardViewBaseUserControl, IPreferredFQDNView
    {
        private readonly TextBox fqdn;
        private readonly Label proposed;

        public PreferredFQDNEntryView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            fqdn = table.Row("Preferred DNS name:", new TextBox());
            proposed = table.Row("This computer's name:", ViewLayout.Text(""));
        }

        /// <summary>
        /// Setting an empty name shows the proposed one.
        /// </summary>
        public string FQDN
        {
            get { return this.OnUIThread(() => fqdn.Text); }
            set { this.OnUIThread(() => fqdn.Text = string.IsNullOrEmpty(value) ? proposed.Text : value); }
        }

        public string FQDNProposed
        {
            get { return this.OnUIThread(() => proposed.Text); }
            set { this.OnUIThread(() => proposed.Text = value ?? ""); }
        }
    }
}
