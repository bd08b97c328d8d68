using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The thumbprint of the certificate that encrypts sensitive data, with buttons that run the
    /// secret certificate helper to import or create one.
    /// </summary>
    public class SecretCertificateEntryView : WizardViewBaseUserControl, ISecretCertificateView
    {
        private readonly TextBox thumbprint;

        public event SecretCertWizardEventHandler SecretCertWizard;

        public SecretCertificateEntryView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            thumbprint = table.Row("Certificate thumbprint:", new TextBox());
            table.Row(null, new Button { Text = "Import certificate..." }).Click += (sender, e) => RunWizard("import");
            table.Row(null, new Button { Text = "Create certificate..." }).Click += (sender, e) => RunWizard("create");
        }

        private void RunWizard(string command)
        {
            SecretCertWizardEventArgs args = new SecretCertWizardEventArgs(command);
            SecretCertWizard?.Invoke(this, args);
            if (args.result == DialogResult.OK && !string.IsNullOrEmpty(args.thumbprint))
                thumbprint.Text = args.thumbprint;
        }

        public string SecretCertThumbprint
        {
            get { return this.OnUIThread(() => thumbprint.Text.Trim()); }
            set { this.OnUIThread(() => thumbprint.Text = value ?? ""); }
        }

        /// <summary>
        /// True when the certificate is in the local machine's personal store.
        /// </summary>
        public bool SelectedCertIsInStore
        {
            get
            {
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);
                    return store.Certificates.Find(X509FindType.FindByThumbprint, SecretCertThumbprint, false).Count > 0;
                }
            }
        }
    }
}
