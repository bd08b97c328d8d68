using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// A service account's name and password.
    /// </summary>
    public class WindowsUserEntryView : WizardViewBaseUserControl, IWindowsUserEntryView
    {
        private readonly TextBox username, password;

        public WindowsUserEntryView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            username = table.Row("Account (DOMAIN\\user):", new TextBox());
            password = table.Row("Password:", new TextBox { UseSystemPasswordChar = true });
        }

        public string Username
        {
            get { return this.OnUIThread(() => username.Text); }
            set { this.OnUIThread(() => username.Text = value ?? ""); }
        }

        public string Password
        {
            get { return this.OnUIThread(() => password.Text); }
            set { this.OnUIThread(() => password.Text = value ?? ""); }
        }
    }
}
