using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ProxyServerConfigUtil;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// The Gateway Server's licence keys, as the farm database keeps them. A key is added only
    /// once the licence validation accepts it (in the form it returns); Next confirms the new
    /// list.
    /// </summary>
    public class LicenseKeyManagementPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;

        private Label lblTitle;
        private Label lblExplanation;
        private ListBox lstKeys;
        private TextBox txtNewKey;
        private Button btnAdd;
        private Button btnRemove;

        public LicenseKeyManagementPage()
        {
            InitializeComponent();
            lstKeys.Items.AddRange((GlobalState._currentConfiguration?.licenseKeys ?? new List<string>()).ToArray());
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
        }

        public void OnWizardPageBackButton()
        {
            _parent.CancelMainWizardSequence();
        }

        public void OnWizardPageNextButton()
        {
            List<string> keys = lstKeys.Items.Cast<string>().ToList();
            if (keys.SequenceEqual(GlobalState._currentConfiguration?.licenseKeys ?? new List<string>()))
            {
                _parent.LoadWizardPage(new NoChangesPage(this));
            }
            else
            {
                _parent.LoadWizardPage(new ConfirmChangesPage(this, new List<ChangeRequest> { new ChangeRequest_SetLicenseKeys(keys) }));
            }
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        /// <summary>
        /// Throws when the validation refuses the key.
        /// </summary>
        internal void AddKey(string key)
        {
            key = key.Trim();
            if (!LicenseHelper.ValidateOneLicense(ref key))
            {
                throw new Exception(string.Format("The license key '{0}' is not valid.", key));
            }
            if (!lstKeys.Items.Contains(key))
            {
                lstKeys.Items.Add(key);
            }
            txtNewKey.Text = "";
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                AddKey(txtNewKey.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invalid License Key");
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (lstKeys.SelectedIndex >= 0)
            {
                lstKeys.Items.RemoveAt(lstKeys.SelectedIndex);
            }
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "License Keys" };
            lblExplanation = new Label
            {
                Location = new Point(22, 66),
                Size = new Size(760, 54),
                Text = "The license keys of the Gateway Server.  Enter a key and click Add to validate and add it, or select a key and click Remove.",
            };
            lstKeys = new ListBox { Location = new Point(22, 130), Size = new Size(600, 300), Name = "lstKeys" };
            btnRemove = new Button { Location = new Point(640, 130), Size = new Size(140, 34), Text = "Remove" };
            btnRemove.Click += btnRemove_Click;
            txtNewKey = new TextBox { Location = new Point(22, 450), Size = new Size(600, 26), Name = "txtNewKey" };
            btnAdd = new Button { Location = new Point(640, 446), Size = new Size(140, 34), Text = "Add" };
            btnAdd.Click += btnAdd_Click;
            Controls.AddRange(new Control[] { lblTitle, lblExplanation, lstKeys, btnRemove, txtNewKey, btnAdd });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "LicenseKeyManagementPage";
            Size = new Size(810, 600);
        }
    }
}
