/*
 * Shows an upgrade notice page and will not let the wizard move past it until the user confirms
 * it. Validate throws when the view's acceptance flag is false. Load is overridden with an empty
 * task, so nothing is read into the view.
 */
using Proxy;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    public class UpgradeAzureADWarningPresenter : WizardPagePresenter
    {
        IGWSystemInstallationModel model;
        IUpgradeAzureADWarningView view;

        public UpgradeAzureADWarningPresenter(IUpgradeAzureADWarningView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Azure Active Directory/Entra ID Integration Change";
            PageDescription = "This page contains information that is important when upgrading from earlier software versions";

            this.model = Model;
            this.view = View;
        }

        public override async Task Load()
        {
            await Task.Run(
                () =>
                {
                }
                );
        }

        public override async Task Validate()
        {
            await Task.Run(
                () =>
                {
                    // Acceptance is read from the view each time Validate runs and is never copied
                    // into the model.
                    if (!view.upgradeAccepted)
                    {
                        throw new Exception("You must indicate that you understand the Azure Active Directory/Entra ID integration change and have updated your configuration.");
                    }
                }
                );
        }
    }
}
