/*
 * Backs the license page. The constructor seeds the view with the model's license keys and trial
 * choice, SaveState copies them back to the model, and Validate asks the native helper whether the
 * choice may proceed.
 */
using static Proxy.Log.LogManager;
using System;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    class GatewayLicenseEntryPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel gwModel;
        private ILicenseEntryView view;
        private INotificationView notificationView;

        public GatewayLicenseEntryPresenter(ILicenseEntryView View, INotificationView NotificationView, IGWSystemInstallationModel GWModel)
        {
            PageName = "Gateway Licenses";
            PageDescription = "Enter Gateway license(s) or select 14 Day Trial Installation.";

            notificationView = NotificationView;
            gwModel = GWModel;
            view = View;

            view.LicenseKeys = gwModel.GatewayLicenseKeys;
            view.isTrialInstall = gwModel.isTrialLicenseSelected;

        }
        public override Task SaveState()
        {
            return Task.Run(() =>
            {
                gwModel.GatewayLicenseKeys = view.LicenseKeys;
                gwModel.isTrialLicenseSelected = view.isTrialInstall;
            });
        }
        public override async Task Validate()
        {
            await Task.Run(() =>
            {

                // A trial install needs only the helper's permission for a trial on this machine.
                // Otherwise all entered keys are checked together as one comma-separated string;
                // for example, keys A and B are sent as "A,B". A failure throws with the message
                // the wizard shows.
                if (view.isTrialInstall)
                {
                    if (!ProxyWixHelperGlue.License_Is30DayAllowed())
                        throw new Exception("Trial installation is not allowed; your trial period on this machine is expired.");

                }
                else
                {
                    if (!ProxyWixHelperGlue.License_CheckAllLicenseKeys(String.Join(",", view.LicenseKeys)))
                        throw new Exception("License(s) are not sufficient to install product.");
                }
            });

        }
    }
}
