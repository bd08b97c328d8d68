/*
 * Lets a wizard page choose how on-demand applications are reached, and keeps that choice in a
 * field that mirrors two radio buttons. The setter stores the value and calls UpdateUI to check
 * the matching button. The getter calls ExtractUI first, so it always returns what the user last
 * picked. Both helpers hop onto the UI thread with Invoke when called from elsewhere.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using ProxyDbHelper;

namespace ProxyInstallerWizardUI
{
    public partial class OnDemandApplicationConfigurationView : WizardViewBaseUserControl, IOnDemandApplicationConfigurationView
    {
        /// <summary>
        /// Cached choice; it is only current after ExtractUI has run.
        /// </summary>
        OnDemandApplicationAccessType onDemandApplicationAccess;

        public OnDemandApplicationConfigurationView()
        {
            InitializeComponent();
            // The designer text carries a ~OEM~ token, replaced here with the brand company name.
            onDemandViaProductsEntry.Text =
                onDemandViaProductsEntry.Text.Replace(
                "~OEM~",
                BrandInfoManaged.Resource1.CompanyName
                );
        }

        public OnDemandApplicationAccessType OnDemandApplicationAccess
        {
            get
            {
                // Refreshes the field from the radio buttons before returning it.
                ExtractUI();
                return onDemandApplicationAccess;
            }
            set
            {
                onDemandApplicationAccess = value;
                UpdateUI();
            }
        }

        private void UpdateUI()
        {
            if (this.InvokeRequired)
            {
                Invoke(new Action(() => UpdateUI()));
                return;
            }

            // Any value other than Local checks the products button. Radio buttons sharing a
            // parent uncheck each other, so exactly one ends up checked.
            if (onDemandApplicationAccess == OnDemandApplicationAccessType.Local)
                onDemandViaLocalEntry.Checked = true;
            else
                onDemandViaProductsEntry.Checked = true;
        }

        private void ExtractUI()
        {
            if (this.InvokeRequired)
            {
                Invoke(new Action(() => ExtractUI()));
                return;
            }

            if (onDemandViaLocalEntry.Checked)
                onDemandApplicationAccess = OnDemandApplicationAccessType.Local;
            else
                onDemandApplicationAccess = OnDemandApplicationAccessType.Products;
        }

        /// <summary>
        /// Focuses whichever button is checked; if neither is checked, focus is left alone.
        /// </summary>
        public override void ResetDefaultFocus()
        {
            if (onDemandViaLocalEntry.Checked)
                onDemandViaLocalEntry.Select();
            else
                if (onDemandViaProductsEntry.Checked)
                    onDemandViaProductsEntry.Select();
        }
    }
}
