/*
 * Handles the preferred DNS name page. The constructor shows the machine's name and the stored
 * preferred name, and Validate checks the entered name for a dot and a successful DNS lookup. Only
 * a name that passes is recorded, and SaveState writes that recorded name, so an unchecked edit
 * never reaches the model. A failed lookup shows a warning, then throws
 * ValidationSilentFailException.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;


namespace ProxyInstallerWizardUI
{
    public class PreferredFQDNPresenter : WizardPagePresenter
    {
        IPreferredFQDNView view;
        IGWSystemInstallationModel model;
        INotificationView notificationView;
        /// <summary>
        /// Set only after a name passes both checks in Validate; null until then, so SaveState
        /// leaves the model unchanged.
        /// </summary>
        string validatedFQDN;

        public PreferredFQDNPresenter(IPreferredFQDNView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            this.PageName = "Preferred DNS Name";
            this.PageDescription = @"Enter the preferred fully qualified domain name you would like to use to access services installed on this machine.";
            this.model = Model;
            this.view = View;

            this.notificationView = NotificationView;

            // Read existing values from model
            view.FQDNProposed = model.MachineFQDN;
            view.FQDN = model.PreferredFQDN;
        }

        public async override Task SaveState()
        {
            await Task.Run(() =>
            {
                // Write new values back to model
                if (!string.IsNullOrEmpty(validatedFQDN))
                {
                    model.PreferredFQDN = this.validatedFQDN;
                }
            });
        }

        public async override Task Validate()
		{
			await Task.Run(() =>
            {
                notificationView.ShowBusyMessage("");
                // *****
                // Web Site: Ensure that the preferred public service name is not empty and contains a dot
                // *****
                if (view.FQDN.Trim() == "" || view.FQDN.IndexOf('.') < 0)
                {
                    // Example: "server" or an all-space entry fails here, while "host.local" goes
                    // on to the lookup.
                    throw new Exception("Please enter a valid fully qualified domain name, which must include at least one dot.");
                }
                // *****
                // Web Site: Ensure that the preferred public service name resolves to an IP address
                // *****
                try
                {
                    // Only whether this throws matters; the returned addresses are unused. A
                    // non-socket exception escapes the catch and faults the task.
                    Dns.GetHostEntry(view.FQDN);
                }
                catch (SocketException socketException)
                {
                    string hostNotFoundString = String.Empty;
                    if (socketException.SocketErrorCode == SocketError.HostNotFound)
                    {
                        hostNotFoundString = "The specified name could not be resolved. This might be expected if the name has not been entered into DNS yet.\r\n\r\nClick OK to return to the dialog to fix the entry.";
                    }
                    else
                    {
                        hostNotFoundString = String.Format("An error ocurred while trying to resolve the name: {0}.\r\n\r\nClick OK to return to the dialog to fix the entry.", socketException.Message);
                    }

                    // Host-not-found gets a message saying the name may not be in DNS yet, and
                    // other socket errors include the exception text.
                    notificationView.ShowError(MessageBoxButtons.OK, MessageBoxIcon.Warning, hostNotFoundString);
					throw new ValidationSilentFailException();
                }
                // Records the checked name; SaveState reads this field, not the view.
                this.validatedFQDN = view.FQDN;
            });
        }
    }
}
