using System;
using System.Threading.Tasks;
namespace ProxyInstallerWizardUI
{
    public class GatewayUserEntryPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model;
        private IWindowsUserEntryView view;
        private INotificationView notificationView;
        public GatewayUserEntryPresenter(IWindowsUserEntryView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Gateway Service Account";
            PageDescription = "Enter the user account under which the Gateway service will run.";

            model = Model;
            view = View;
            notificationView = NotificationView;

            // Prefilled from the model, which can hold the RunAs account read from the database on
            // the summary page.
            view.Username = model.GatewayUserAccount;
            view.Password = model.GatewayUserPassword;

            //there is a GW add-on bug here.  GW (registry/file version 100) was assuming that user/pw would be
            //put in global varibles USER_NAME and USER_PW, but it isn't and it ends with missing user/pw.  100 and subsequent
            //versions save the data in the database which is now read in by the wizard.  So two different upgrade scenarious
            //can cause failure:
            //1. system has basic gateway installed that saved database with 100 and user/pw is set and persisted in database.
            //this scenario has no added problems
            //2. system as advanced gateway with PIM installed, and GW add-on upgrade manually.  user/pw megically get
            //set to PIM user/pw (which may or maynot be correct), but export data is lost which needs user/pw.
            //this scenario has added problems
            //3. system has advanced gateway installed, and GW add-on upgrade manually.  this sceanrio has the same problem
            //as 2, but both GW and PIM use the same user/pw.

            //if database didn't have gateway user/pw, see if in PIM user/pw as a hack
            if (!model.GatewayUserIsSet || String.IsNullOrEmpty(model.GatewayUserPassword))
            {
                if (model.PIMUserIsSet && model.GatewayUserAccount == model.PIMUserAccount)
                {
                    view.Password = model.PIMUserPassword;
                }
            }

            // This check runs after the PIM fallback and uses the same model fields, so when both
            // accounts match the Gateway account, the Web Console password replaces the PIM
            // password.
            if (!model.GatewayUserIsSet || String.IsNullOrEmpty(model.GatewayUserPassword))
            {
                if (model.WebConsoleUserIsSet && model.GatewayUserAccount == model.WebConsoleUserAccount)
                {
                    view.Password = model.WebConsoleUserPassword;
                }
            }
        }
        public override async Task SaveState()
        {
            await Task.Run(() =>
            {
                model.GatewayUserAccount = view.Username;
                model.GatewayUserPassword = view.Password;
                // Marking the user as set stops the PIM and Web Console password fallbacks on
                // later visits to the page.
                model.GatewayUserIsSet = true;
            });

        }
        public override async Task Validate()
        {
            await Task.Run(() =>
            {
                notificationView.ShowBusyMessage("");
                string errorMsg;
                // Return values: 0 means failure with errorMsg filled in, a negative value means
                // the user cancelled, and a positive value means success. The window handle lets
                // the helper show dialogs owned by the wizard.
                Int32 lresult = ProxyWixHelperGlue.Account_ProcessUserAccount(0, view.Username, view.Password, notificationView.WindowHandle, out errorMsg);

                if (lresult == 0)
                    throw new Exception(errorMsg);

                if (lresult < 0)
                    throw new Exception("Create service account cancelled");

            });
        }


    }
}
