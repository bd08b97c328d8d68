/*
 * Shows the license agreement as rich text loaded from a branded resource, and exposes the
 * acceptance checkbox as a read-write flag.
 */
using System.IO;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public partial class LicenseAgreementView : WizardViewBaseUserControl, ILicenseAgreementView
    {
        public LicenseAgreementView(INotificationView NotificationView)
        {
            InitializeComponent();

            // The resource string is encoded as UTF-8 bytes so LoadFile can parse it as RTF from a
            // stream. The stream is disposed once loading finishes.
            using (var ms = new System.IO.MemoryStream( System.Text.Encoding.UTF8.GetBytes( BrandInfoManaged.Resource1.UniveralLicense ) ) )
            {
                textLicenseAgreement.LoadFile( ms, RichTextBoxStreamType.RichText );
            }
        }

        /// <summary>
        /// Reads and writes the checkbox directly, with no cached copy.
        /// </summary>
        public bool licenseAgreementAccepted
        {
            get
            {
                return checkBoxAccept.Checked;
            }

            set
            {
                checkBoxAccept.Checked = value;
            }
        }
    }
}
