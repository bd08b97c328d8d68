/*
 * Fills the final wizard page on a worker task. It passes the installation mode to the view and
 * maps the model's restart mode to a message: RestartAfterComplete to a reboot-required message,
 * RestartWithResume to a resume-after-reboot message, and any other value to plain completion.
 */
using System.Threading.Tasks;
namespace ProxyInstallerWizardUI
{
    public class FinishPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model;
        private IFinishView view;
        public FinishPresenter(IFinishView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Finished";
            PageDescription = "";

            model = Model;
            view = View;
        }
        public override Task Load()
        {
            return Task.Run(() =>
            {
                view.InstallationMode = model.InstallationMode;
                if (model.RestartRequired == RestartMode.RestartAfterComplete)
                    view.FinishMessage = FinishMessageType.CompleteRebootRequired;
                else if (model.RestartRequired == RestartMode.RestartWithResume)
                    view.FinishMessage = FinishMessageType.ResumeRebootRequired;
                else
                    view.FinishMessage = FinishMessageType.Complete;
            });
        }
    }

}
