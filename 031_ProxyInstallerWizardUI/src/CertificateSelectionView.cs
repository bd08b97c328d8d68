using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PrxCertificateLib;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The certificates for the preferred name, one to select; Refresh lists them again and the
    /// certificate wizard makes a new one.
    /// </summary>
    public class CertificateSelectionView : WizardViewBaseUserControl, ICertificateSelectionView
    {
        private readonly Label fqdn;
        private readonly ListView certificates;
        private List<CertificateInfo> availableCertificates = new List<CertificateInfo>();
        private int selectedIndex = -1;

        public event EventHandler RequestRefresh;
        public event EventHandler RequestWizard;

        public CertificateSelectionView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            fqdn = table.Row("Preferred DNS name:", ViewLayout.Text(""));
            certificates = table.Row(null, new ListView { View = View.Details, Height = 300, FullRowSelect = true, MultiSelect = false, HideSelection = false });
            certificates.Columns.Add("Certificate", 420);
            certificates.Columns.Add("Usable", 300);
            certificates.SelectedIndexChanged += (sender, e) => selectedIndex = certificates.SelectedIndices.Count > 0 ? certificates.SelectedIndices[0] : -1;
            table.Row(null, new Button { Text = "Refresh" }).Click += (sender, e) => RequestRefresh?.Invoke(this, EventArgs.Empty);
            table.Row(null, new Button { Text = "Certificate wizard..." }).Click += (sender, e) => RequestWizard?.Invoke(this, EventArgs.Empty);
        }

        public List<CertificateInfo> AvailableCertificates
        {
            get { return availableCertificates; }
            set
            {
                availableCertificates = value;
                this.OnUIThread(() =>
                {
                    certificates.Items.Clear();
                    foreach (CertificateInfo certificate in value)
                        certificates.Items.Add(new ListViewItem(new[] { certificate.Description, certificate.CanBeUsed ? "Yes" : certificate.ValidationStatusOnlyErrors }));
                });
            }
        }

        public int SelectedCertificateIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                this.OnUIThread(() =>
                {
                    foreach (ListViewItem item in certificates.Items)
                        item.Selected = item.Index == value;
                });
            }
        }

        public string FQDN { set { this.OnUIThread(() => fqdn.Text = value); } }
    }
}
