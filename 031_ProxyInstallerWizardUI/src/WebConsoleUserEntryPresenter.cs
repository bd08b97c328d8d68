/*
 * Runs the page for the account that the Web Console application pool and the web applications
 * service run under. The constructor fills the view from the model. SaveState writes the username
 * and password back and marks the account as set. Validate passes the credentials to
 * ProxyWixHelperGlue.Account_ProcessUserAccount and turns its integer result into success, an
 * error or a cancellation.
 */
using Proxy;
using Proxy.Log;
using System;
using System.Threading.Tasks;
using static Proxy.Log.LogManager;

namespace ProxyInstallerWizardUI
{
    public class WebConsoleUserEntryPresenter : WizardPagePresenter
    {
        IGWSystemInstallationModel model;
        IWindowsUserEntryView view;
        private INotificationView notificationView;

        public WebConsoleUserEntryPresenter(IWindowsUserEntryView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Web Console and Web Applications Service Account";
            PageDescription = "Enter the user account under which the Web Console IIS Application Pool, and Web Applications service, will run.";

            this.model = Model;
            this.view = View;
            notificationView = NotificationView;

            view.Username = model.WebConsoleUserAccount;
            view.Password = model.WebConsoleUserPassword;

            // If this account was never saved or has no password, and the PIM account has the same
            // username, that account's password is shown instead. For example, web console user
            // "svc" with an empty password and PIM user "svc" shows the PIM password.
            if ((!model.WebConsoleUserIsSet) || string.IsNullOrEmpty(model.WebConsoleUserPassword))
            {
                if (model.PIMUserIsSet)
                {
                    if (model.WebConsoleUserAccount == model.PIMUserAccount)
                    {
                        view.Password = model.PIMUserPassword;// allow some prepopulation if the username matches
                    }
                }
            }

            // This check reads the model, not the view, so when both the PIM and gateway accounts
            // match the username, the gateway password overwrites the PIM one set above.
            if ((!model.WebConsoleUserIsSet) || string.IsNullOrEmpty(model.WebConsoleUserPassword))
            {
                if (model.GatewayUserIsSet)
                {
                    if (model.WebConsoleUserAccount == model.GatewayUserAccount)
                    {
                        view.Password = model.GatewayUserPassword;// allow some prepopulation if the username matches
                    }
                }
            }
        }

        public override async Task SaveState()
        {
            await Task.Run(
                () =>
                {
                    model.WebConsoleUserAccount = view.Username;
                    model.WebConsoleUserPassword = view.Password;
                    // Once this flag is set with a non-empty password, the constructor's fallback
                    // from the PIM and gateway passwords no longer applies.
                    model.WebConsoleUserIsSet = true;
                }
                );
        }

        public override async Task Validate()
        {
            await Task.Run(
                () =>
                {
                    string errMsg;
                    int result = ProxyWixHelperGlue.Account_ProcessUserAccount(
                        1,//in win service
                        this.view.Username,//in username
                        this.view.Password,//in password
                        this.notificationView.WindowHandle,//in window handle
                        out errMsg);

                    // A result of 0 is a failure whose errMsg is logged and thrown, a negative
                    // result means the user cancelled, and a positive result lets Validate
                    // complete normally.
                    if (result == 0)
                    {
                        PrxLog.WriteWarning("Account_ProcessUserAccount for user={0} failed reason={1}", view.Username, errMsg);

                        throw new Exception(errMsg);
                    }

                    if (result < 0)
                    {
                        throw new Exception("Create service account operation cancelled.  Please enter the correct or desired account name and password, and try again.");
                    }

                    // result>0 means success
                }
                );
        }
    }
}
