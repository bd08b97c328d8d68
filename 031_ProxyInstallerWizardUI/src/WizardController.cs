using System;
using System.Threading.Tasks;
using Proxy.Log;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Base of the wizard controllers: it answers the container's Next, Back and Cancel buttons.
    /// Next validates and saves the current page before the subclass moves on; a page that fails
    /// validation stays, with its error shown, unless the failure ends the installation.
    /// </summary>
    public abstract class WizardController
    {
        protected WizardContainerView wizardContainer;
        protected IWizardModel model;
        protected IWizardPresenter currentPresenter;

        public event EventHandler<WizardCloseEventArgs> RequestClose;

        protected WizardController(WizardContainerView WizardContainer)
        {
            wizardContainer = WizardContainer;
            wizardContainer.RequestNext += (sender, e) => MoveForward();
            wizardContainer.RequestBack += (sender, e) => MoveBackwards();
            wizardContainer.RequestCancel += async (sender, e) =>
            {
                model.WizardWasCanceled = true;
                await OnWizardRequestCancel();
            };
        }

        public abstract Task OnMoveForward();
        public abstract Task OnMoveBackwards();
        public abstract void OnWizardFailure(Exception FailureException);
        public abstract Task OnWizardRequestCancel();

        public async void MoveForward()
        {
            if (currentPresenter != null)
            {
                try
                {
                    await currentPresenter.Validate();
                    await currentPresenter.SaveState();
                    wizardContainer.NotificationView.HideBusyMessage();
                }
                catch (Exception ex)
                {
                    // Validation may leave its busy message up.
                    wizardContainer.NotificationView.HideBusyMessage();
                    // Nobody answers a refusal in a quiet or passive run: it fails the installation.
                    if (ex is FailInstallException || (model is IGWSystemInstallationModel gws && gws.Quiet))
                    {
                        OnWizardFailure(ex);
                    }
                    else if (!(ex is ValidationSilentFailException))
                    {
                        LogManager.PrxLog.WriteInfo("Validation failed: {0}", ex.Message);
                        wizardContainer.NotificationView.ShowError(ex);
                    }
                    return;
                }
            }

            try
            {
                await OnMoveForward();
            }
            catch (Exception ex)
            {
                OnWizardFailure(ex);
            }
        }

        public async void MoveBackwards()
        {
            try
            {
                if (currentPresenter != null)
                {
                    await currentPresenter.SaveState();
                }
                await OnMoveBackwards();
            }
            catch (Exception ex)
            {
                OnWizardFailure(ex);
            }
        }

        protected void NotifyControllerRequestClose(bool Reboot, int ExitCode)
        {
            RequestClose?.Invoke(this, new WizardCloseEventArgs(Reboot, ExitCode));
        }
    }

    public class WizardCloseEventArgs : EventArgs
    {
        public WizardCloseEventArgs(bool Reboot, int ExitCode)
        {
            this.Reboot = Reboot;
            this.ExitCode = ExitCode;
        }

        public bool Reboot { get; }
        public int ExitCode { get; }
    }
}
