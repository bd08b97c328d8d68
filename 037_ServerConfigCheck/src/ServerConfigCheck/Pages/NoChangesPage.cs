using System.Drawing;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// Shown instead of the confirmation when the proposed configuration changes nothing. Back
    /// returns to the page that asked, by default the last editing page.
    /// </summary>
    public class NoChangesPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;
        private UserControl _previousPage;

        private Label lblTitle;
        private Label lblExplanation;

        public NoChangesPage(UserControl previousPage)
        {
            _previousPage = previousPage;
            InitializeComponent();
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;
            _parent.ConfigureNextButton(false, null);
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(_previousPage ?? new GatewayDirectoriesPage());
        }

        public void OnWizardPageNextButton()
        {
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        private void InitializeComponent()
        {
            lblTitle = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), Location = new Point(22, 23), Text = "No Changes" };
            lblExplanation = new Label
            {
                Location = new Point(22, 66),
                Size = new Size(760, 80),
                Text = "The settings you chose are the ones the server already has, so there is nothing to change.  " +
                    "Click Back to edit them again, or Cancel to return to the available actions.",
            };
            Controls.AddRange(new Control[] { lblTitle, lblExplanation });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "NoChangesPage";
            Size = new Size(810, 600);
        }
    }
}
