using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The page that ends a failed or cancelled run: it shows what went wrong.
    /// </summary>
    public class FinishWithErrorsPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model;
        private IFinishWithErrorView view;

        public FinishWithErrorsPresenter(IFinishWithErrorView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Installation Incomplete";
            PageDescription = "The installation did not complete.";
            model = Model;
            view = View;
        }

        /// <summary>
        /// The message lists the failure and the causes it carries, each once.
        /// </summary>
        public override Task Load()
        {
            return Task.Run(() =>
            {
                Exception failure = model.InstallationException;
                view.WizardWasCanceled = model.WizardWasCanceled || failure is OperationCanceledException;
                List<string> messages = new List<string>();
                for (Exception ex = failure; ex != null; ex = ex.InnerException)
                {
                    if (!messages.Contains(ex.Message))
                        messages.Add(ex.Message);
                }
                view.ErrorMessage = string.Join(Environment.NewLine + Environment.NewLine, messages);
            });
        }
    }
}
