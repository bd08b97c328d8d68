using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public class FinishWithErrorView : WizardViewBaseUserControl, IFinishWithErrorView
    {
        private readonly Label heading;
        private readonly TextBox errorDisplay;

        public FinishWithErrorView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            heading = table.Row(null, ViewLayout.Text("The installation failed:"));
            errorDisplay = table.Row(null, new TextBox { Multiline = true, ReadOnly = true, Height = 300, ScrollBars = ScrollBars.Vertical });
        }

        public bool WizardWasCanceled
        {
            set { this.OnUIThread(() => heading.Text = value ? "The installation was cancelled." : "The installation failed:"); }
        }

        public string ErrorMessage
        {
            set { this.OnUIThread(() => errorDisplay.Text = value); }
            get { return this.OnUIThread(() => errorDisplay.Text); }
        }

        public string Heading => heading.Text;
    }
}
