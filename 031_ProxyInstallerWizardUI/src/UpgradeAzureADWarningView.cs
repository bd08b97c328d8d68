using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public class UpgradeAzureADWarningView : WizardViewBaseUserControl, IUpgradeAzureADWarningView
    {
        private readonly CheckBox accept;

        public UpgradeAzureADWarningView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            table.Row(null, ViewLayout.Text("This version of the Authentication Manager signs users in with Azure Active Directory/Entra ID in a new way. " +
                "The application registration used by the earlier version must be updated as the release notes describe before users can sign in again."));
            accept = table.Row(null, new CheckBox { Text = "I understand the change and have updated the configuration", AutoSize = true });
        }

        public bool upgradeAccepted
        {
            get { return this.OnUIThread(() => accept.Checked); }
            set { this.OnUIThread(() => accept.Checked = value); }
        }
    }
}
