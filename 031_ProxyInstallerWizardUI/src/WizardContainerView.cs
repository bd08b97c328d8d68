using System;
using System.Drawing;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The wizard's main window: the page title and description on top, the current page in the
    /// middle, Back, Next and Cancel below. Pages and the controller report through the page host,
    /// which is also the notification view.
    /// </summary>
    public class WizardContainerView : Form, IWizardView
    {
        private readonly Label pageNameDisplay = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Label pageDescriptionDisplay = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly WizardViewBaseUserControl pageHost = new WizardViewBaseUserControl { Dock = DockStyle.Fill };
        private readonly Button backButton = new Button { Text = "< Back", Width = 90 };
        private readonly Button nextButton = new Button { Text = "Next >", Width = 90 };
        private readonly Button cancelButton = new Button { Text = "Cancel", Width = 90 };
        private bool closeAllowed;

        public event EventHandler RequestNext;
        public event EventHandler RequestBack;
        public event EventHandler RequestCancel;

        public WizardContainerView()
        {
            Text = BrandInfoManaged.Resource1.ProductName + " Server Installation";
            ClientSize = new Size(840, 740);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancelButton, nextButton, backButton });
            Controls.Add(pageHost);
            Controls.Add(pageDescriptionDisplay);
            Controls.Add(pageNameDisplay);
            Controls.Add(buttons);
            backButton.Click += (sender, e) => RequestBack?.Invoke(this, EventArgs.Empty);
            nextButton.Click += (sender, e) => RequestNext?.Invoke(this, EventArgs.Empty);
            cancelButton.Click += (sender, e) => RequestCancel?.Invoke(this, EventArgs.Empty);
            AcceptButton = nextButton;
        }

        public INotificationView NotificationView => pageHost;

        public bool NextEnabled { set { nextButton.Enabled = value; } }

        public bool BackEnabled { set { backButton.Enabled = value; } }

        public bool CancelIsClose { set { cancelButton.Text = value ? "Close" : "Cancel"; } }

        public NextButtonLabels NextButtonType
        {
            set { nextButton.Text = value == NextButtonLabels.Install ? "Install" : value == NextButtonLabels.Remove ? "Remove" : "Next >"; }
        }

        public void ShowWizardPage(string PageName, string PageDescription, IWizardPageView WizardPage)
        {
            pageNameDisplay.Text = PageName;
            pageDescriptionDisplay.Text = PageDescription;
            Control page = (Control)WizardPage.NativeUIObject;
            page.Dock = DockStyle.Fill;
            pageHost.Controls.Clear();
            pageHost.Controls.Add(page);
            ResetDefaultSelectedButton();
            WizardPage.ResetDefaultFocus();
        }

        public void ShowPopup(IWizardPopupView PopupView)
        {
            ((Form)PopupView.NativeUIObject).ShowDialog(this);
        }

        public void ResetDefaultSelectedButton()
        {
            AcceptButton = nextButton;
        }

        /// <summary>
        /// Closes the window for good; closing it otherwise asks the wizard to cancel.
        /// </summary>
        public void CloseWizard()
        {
            closeAllowed = true;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!closeAllowed && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                RequestCancel?.Invoke(this, EventArgs.Empty);
            }
            base.OnFormClosing(e);
        }
    }
}
