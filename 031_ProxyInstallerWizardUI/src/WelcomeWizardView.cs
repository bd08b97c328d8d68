namespace ProxyInstallerWizardUI
{
    public class WelcomeWizardView : WizardViewBaseUserControl
    {
        public WelcomeWizardView() : this("This wizard installs the " + BrandInfoManaged.Resource1.ProductName + " Server components on this computer. Click Next to continue.")
        {
        }

        protected WelcomeWizardView(string Message)
        {
            ViewLayout.Table(this).Row(null, ViewLayout.Text(Message));
        }
    }
}
