/*
 * Runs the page where a certificate for encrypting sensitive data is chosen. SaveState copies the
 * view's thumbprint into the installation model. Validate throws when no thumbprint is entered or
 * when the view reports that the certificate is not in the local machine store. When the view
 * raises its certificate-wizard event, the presenter starts a helper executable that sits beside
 * this assembly and waits for it to exit. It then reads the thumbprint and dialog result from an
 * INI file the helper was told to write, and deletes that file. Errors from this path go to the
 * notification view and are not passed on.
 */
using Proxy;
using Proxy.Log;
using System;
using System.Threading.Tasks;
using static Proxy.Log.LogManager;

namespace ProxyInstallerWizardUI
{
    class SecretCertificatePresenter : WizardPagePresenter
    {
        IGWSystemInstallationModel model;
        ISecretCertificateView view;
        private INotificationView notificationView;

        public SecretCertificatePresenter(ISecretCertificateView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Certificate to Encrypt Sensitive Information";
            PageDescription = "Enter what authentication credentials the product services use to access the database";

            this.model = Model;
            this.view = View;
            notificationView = NotificationView;

            view.SecretCertWizard += View_SecretCertWizard;
        }

        public override async Task SaveState()
        {
            await Task.Run(
                () =>
                {
                    model.SecretCertThumbprint = view.SecretCertThumbprint;
                }
                );
        }

        public override async Task Validate()
        {
            await Task.Run(
                () =>
                {
                    // Validation failures are signalled by throwing, and the exception message
                    // carries the reason back to whoever awaits Validate.
                    if (String.IsNullOrEmpty(view.SecretCertThumbprint))
                    {
                        throw new Exception("No certificate is selected; please import or create one.");
                    }

                    if (!view.SelectedCertIsInStore)
                    {
                        throw new Exception("Certificate is not present in local machine store; please import that certificate, or create a new one.");
                    }


                }
                );
        }

        private void View_SecretCertWizard(object sender, SecretCertWizardEventArgs e)
        {
            notificationView.ShowBusyMessage("");
            try
            {
                string exepath = "";

                System.Diagnostics.Process p = null;
                try
                {
                    string userdir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    exepath = System.IO.Path.Combine(userdir, "SecretCertificateHelper.exe");
                    string resultfile = System.IO.Path.Combine(userdir, "result.ini");

                    // For a command X the arguments become X output "<dir>\result.ini"; the quotes
                    // keep a directory path that contains spaces as one argument.
                    string commandstr = e.command + " output \"" + resultfile + "\"";
                    p = System.Diagnostics.Process.Start(exepath, commandstr);
                    // This blocks the thread that raised the event until the helper exits, and
                    // only an exit code of 0 leads to the result file being read.
                    p.WaitForExit();

                    PrxLog.WriteInfo("Secret Certificate wizard process returned {0}", p.ExitCode);

                    if (p.ExitCode != 0)
                    {
                        notificationView.ShowError("Error while attempting to launch the certificate wizard at {0}: {1}", exepath, p.ExitCode);
                    }
                    else
                    {
                        //parse result file
                        e.thumbprint = ReadWriteIniFile.IniFileHelper.ReadValue("Result", "thumbprint", resultfile, "");
                        // A missing key yields "2", which casts to DialogResult.Cancel. A value
                        // that is not an integer makes TryParse set iresult to 0, which is
                        // DialogResult.None, not 2.
                        string s_result = ReadWriteIniFile.IniFileHelper.ReadValue("Result", "result", resultfile, "2");

                        int iresult = 2;
                        int.TryParse(s_result, out iresult);

                        // Results go back through the event args, so the view that raised the
                        // event reads e.thumbprint and e.result after the handler returns.
                        e.result = (System.Windows.Forms.DialogResult)iresult;
                    }


                    //delete result file
                    System.IO.File.Delete(resultfile);
                }
                catch (Exception ex)
                {
                    notificationView.ShowError("Error while attempting to launch the certificate wizard at {0}: {1}", exepath, ex.Message);
                    return;
                }
            }
            finally
            {
                // This runs on the normal path and on the early return from the catch, so the busy
                // message shown on entry is always hidden.
                notificationView.HideBusyMessage();
            }
        }
    }
}
