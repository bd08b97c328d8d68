namespace ProxyInstallerWizardUI
{
    public class WelcomeUninstallWizardView : WelcomeWizardView
    {
        public WelcomeUninstallWizardView() : base("This wizard removes the " + BrandInfoManaged.Resource1.ProductName + " Server components from this computer. Click Next to continue.")
        {
        }
    }
}
