using System;
using System.Drawing;
using System.Windows.Forms;
using static Proxy.Log.LogManager;

namespace ServerConfigCheck
{
    /// <summary>
    /// The wizard's window: the current page above the Back, Next and Cancel buttons, which go to
    /// the page. Each page sets the buttons it needs when it loads; the others are enabled with
    /// their usual text. An error a button's action throws is shown, and the page stays.
    /// </summary>
    public class MainForm : Form, IWizardPageParentInterface
    {
        private Panel pnlPage;
        private Button btnBack;
        private Button btnNext;
        private Button btnCancel;

        public UserControl CurrentPage { get; private set; }

        public MainForm()
        {
            InitializeComponent();
            LoadWizardPage(new Pages.WelcomePage());
        }

        public void LoadWizardPage(UserControl page)
        {
            pnlPage.Controls.Clear();
            CurrentPage = page;
            pnlPage.Controls.Add(page);
            ConfigureBackButton(true, null);
            ConfigureNextButton(true, null);
            ConfigureCancelButton(true, null);
            ((IWizardPageInterface)page).OnWizardPageLoad(this);
        }

        public void ExitApplication()
        {
            Close();
        }

        public void ConfigureBackButton(bool enabled, string text)
        {
            btnBack.Enabled = enabled;
            btnBack.Text = text ?? "< Back";
        }

        public void ConfigureNextButton(bool enabled, string text)
        {
            btnNext.Enabled = enabled;
            btnNext.Text = text ?? "Next >";
        }

        public void ConfigureCancelButton(bool enabled, string text)
        {
            btnCancel.Enabled = enabled;
            btnCancel.Text = text ?? "Cancel";
        }

        /// <summary>
        /// Drops the edits and returns to the available actions.
        /// </summary>
        public void CancelMainWizardSequence()
        {
            GlobalState._proposedConfiguration = GlobalState._currentConfiguration.Propose();
            LoadWizardPage(new Pages.AvailableActionsPage());
        }

        private void Run(Action<IWizardPageInterface> action)
        {
            try
            {
                action((IWizardPageInterface)CurrentPage);
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void InitializeComponent()
        {
            pnlPage = new Panel { Location = new Point(0, 0), Size = new Size(820, 610) };
            btnBack = new Button { Name = "btnBack", Location = new Point(440, 616), Size = new Size(110, 34) };
            btnBack.Click += (sender, e) => Run(page => page.OnWizardPageBackButton());
            btnNext = new Button { Name = "btnNext", Location = new Point(560, 616), Size = new Size(110, 34) };
            btnNext.Click += (sender, e) => Run(page => page.OnWizardPageNextButton());
            btnCancel = new Button { Name = "btnCancel", Location = new Point(690, 616), Size = new Size(110, 34) };
            btnCancel.Click += (sender, e) => Run(page => page.OnWizardPageCancelButton());
            Controls.AddRange(new Control[] { pnlPage, btnBack, btnNext, btnCancel });
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(820, 666);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Server Configuration Check";
        }
    }
}
