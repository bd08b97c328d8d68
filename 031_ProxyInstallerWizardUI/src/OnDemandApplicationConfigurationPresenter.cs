/*
 * Moves the on-demand application access setting between model and view: Load copies it into the
 * view and SaveState copies the view's value back. Both run through Task.Run and do no validation.
 */
using System;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    class OnDemandApplicationConfigurationPresenter : WizardPagePresenter
    {
        IGWSystemInstallationModel  model;
        IOnDemandApplicationConfigurationView view;
        INotificationView notificationView;

        public OnDemandApplicationConfigurationPresenter(IOnDemandApplicationConfigurationView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            this.PageName = "On Demand Application Access";
            this.PageDescription = "Configure site used to access On Demand applications.";
            this.model = Model;
            this.view = View;
            this.notificationView = NotificationView;
        }

        public override async Task Load()
        {
            await Task.Run(() =>
            {
                // Runs on every Load, so the value last saved to the model replaces whatever the
                // view showed.
                view.OnDemandApplicationAccess = model.OnDemandApplicationAccess;
            });
        }

        public async override Task SaveState()
        {
            await Task.Run(() =>
            {
                model.OnDemandApplicationAccess = view.OnDemandApplicationAccess;
            });
        }
    }
}
