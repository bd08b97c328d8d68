/*
 * Handles the service account page. The constructor prefills the name and password from the model
 * and SaveState writes them back with a set flag. Validate passes them to
 * ProxyWixHelperGlue.Account_ProcessUserAccount and faults on a zero or negative result.
 */
using System;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    public class PIMUserEntryPresenter : WizardPagePresenter
    {
        // Assumes service account password is entered
        IGWSystemInstallationModel  model;
        IWindowsUserEntryView       view;
        INotificationView           notificationView;

        public PIMUserEntryPresenter(IWindowsUserEntryView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            this.PageName = "Authentication Manager Service Account";
            this.PageDescription = "Enter the user account under which the Authentication Manager service will run.";
            this.model = Model;
            this.view = View;

            this.notificationView = NotificationView;

            // Username and password
            this.view.Username = model.PIMUserAccount;
            this.view.Password = this.model.PIMUserPassword;
			// While this account has no saved password, a password already entered for the same
			// account name as the web console or gateway user is reused. The gateway check runs
			// second, so it wins when both match.
			if ((!model.PIMUserIsSet || string.IsNullOrEmpty(model.PIMUserPassword)) && model.WebConsoleUserIsSet && (model.PIMUserAccount == model.WebConsoleUserAccount))
			{ view.Password = model.WebConsoleUserPassword; }
			if ((!model.PIMUserIsSet || string.IsNullOrEmpty(model.PIMUserPassword)) && model.GatewayUserIsSet && (model.PIMUserAccount == model.GatewayUserAccount))
			{ view.Password = model.GatewayUserPassword; }
        }

        public async override Task SaveState()
        {
            await Task.Run(() =>
            {
                // Username and password
                model.PIMUserAccount = view.Username;
                model.PIMUserPassword = view.Password;
                // Once this is set with a non-empty password, the constructor shows this page's
                // own password instead of borrowing another account's.
                model.PIMUserIsSet = true;
            });
        }

		public override async Task Validate()
		{
			await Task.Run(() =>
                {
                    notificationView.ShowBusyMessage("");

                    string errorMessage;
                    // A result of 0 fails with the helper's errorMessage; a negative result is
                    // reported as cancelled; any positive value passes.
                    int result = ProxyWixHelperGlue.Account_ProcessUserAccount(2, view.Username, view.Password, notificationView.WindowHandle, out errorMessage);

                    if (result == 0)
                    {
                        throw new Exception(errorMessage);
                    }

                    if (result < 0)
                    {
                        throw new Exception("Create service account cancelled");
                    }
                });
        }
    }
}
