/*
 * Handles the port page. Load decides from the installation mode and requested component states
 * which of the gateway and web site panels are enabled, then fills the ports from the model;
 * SaveState writes both back. Validate reads the flags Load stored, so its checks depend on Load
 * having run first.
 */
using System;
using System.Threading.Tasks;

using Proxy.Log;

namespace ProxyInstallerWizardUI
{
    class PortSelectionEntryPresenter : WizardPagePresenter
    {
        IPortSelectionEntryView     view;
        INotificationView           notificationView;
        IGWSystemInstallationModel  model;
		/// <summary>
		/// Both start true until Load computes them; Validate reads these fields rather than the
		/// view's panel state.
		/// </summary>
		bool						gatewayPanelEnabled;
		bool						webSitePanelEnabled;

        public PortSelectionEntryPresenter(IPortSelectionEntryView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            this.PageName = "Port Selection";
            this.view = View;
            this.model = Model;
            this.notificationView = NotificationView;

			this.gatewayPanelEnabled = true;
			this.webSitePanelEnabled = true;
        }

        public override async Task Load()
		{
			await Task.Run(() =>
			{				
				LogManager.PrxLog.WriteInfo("PortSelectionPresenter: UserRequestedLocalWCInstall={0} InstallationMode={1}", this.model.UserRequestedLocalWCInstall, this.model.InstallationMode);
				LogManager.PrxLog.WriteInfo("PortSelectionPresenter: UserRequestedLocalPIMInstall={0} UserRequestedLocalWEBAPPSInstall={1}", this.model.UserRequestedLocalPIMInstall, this.model.UserRequestedLocalWEBAPPSInstall);

				// Enabled for NewDatabaseOnly or NewQuick installs, or when
				// UserRequestedLocalWCInstall is Install or Upgrade. Any other mode with another
				// request state leaves the panel off.
				this.webSitePanelEnabled = ((this.model.InstallationMode == InstallationModeEnum.NewDatabaseOnly) ||
											(this.model.InstallationMode == InstallationModeEnum.NewQuick) ||
											(this.model.UserRequestedLocalWCInstall == UserRequestState.Install) ||
											(this.model.UserRequestedLocalWCInstall == UserRequestState.Upgrade)
											);
				view.EnableWebSitePanel = this.webSitePanelEnabled;

				// Same rule as the web site panel, but driven by UserRequestedLocalGWSInstall.
				this.gatewayPanelEnabled = ((this.model.InstallationMode == InstallationModeEnum.NewDatabaseOnly) ||
											(this.model.InstallationMode == InstallationModeEnum.NewQuick) ||
											(this.model.UserRequestedLocalGWSInstall == UserRequestState.Install) ||
											(this.model.UserRequestedLocalGWSInstall == UserRequestState.Upgrade)
											);
				view.EnableGatewayPanel = this.gatewayPanelEnabled;

                // Read existing values from model
				view.GatewaySSLPort = model.GatewaySSLProtocolPort;
                view.WebSitePorts = model.WebSitePorts;
                LogManager.PrxLog.WriteInfo("PortSelectionPresenter: WebSitePorts set to {0} from model", String.Join(",", model.WebSitePorts));
			});
        }

        public async override Task SaveState()
        {
            await Task.Run(() =>
            {
                // Write new values back to model
                model.GatewaySSLProtocolPort = view.GatewaySSLPort;
                // Both values are written even for a disabled panel, so the model keeps whatever
                // the view holds.
                model.WebSitePorts = view.WebSitePorts;
                LogManager.PrxLog.WriteInfo("PortSelectionPresenter: WebSitePorts set to {0} from view", String.Join(",", model.WebSitePorts));
            });
        }

        public override async Task Validate()
        {
            await Task.Run(() =>
            {
                notificationView.ShowBusyMessage("");

                // *****
                // Web Site: we need at least one port
                // *****
				if (this.webSitePanelEnabled && (view.WebSitePorts.Count == 0))
                {
                    // Reached only with the web site panel enabled; an empty list with that panel
                    // disabled passes.
                    throw new Exception("At least one valid Web Site port must be specified.");
                }

                // *****
                // Gateway and Web Site can be on the same machine, therefore, there's the need to check
                // that they do not share a port.
                // *****
				if (this.gatewayPanelEnabled && this.webSitePanelEnabled)
				{
					// Example: web site ports 443 and 8443 with gateway SSL port 443 fail on the
					// first port. With gateway port 9443 no port matches, and validation passes.
					foreach (ushort webPort in view.WebSitePorts)
					{
						if (webPort == view.GatewaySSLPort)
						{
							throw new Exception("The same port cannot be used by both the Gateway and the Web Site.");
						}
					}
				}
            });
        }
    }
}
