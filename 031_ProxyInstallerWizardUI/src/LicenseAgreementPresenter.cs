/*
 * Backs the license page. The model's accepted flag is shown in the view on construction and
 * written back by SaveState, and Validate refuses to go on while the view's flag is false.
 */
using System;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    class LicenseAgreementPresenter : WizardPagePresenter
    {
        IGWSystemInstallationModel gwModel;
        ILicenseAgreementView view;
        INotificationView notificationView;

        public LicenseAgreementPresenter(ILicenseAgreementView View, INotificationView NotificationView, IGWSystemInstallationModel GWModel)
        {
            this.PageName = "License Agreement";
            this.PageDescription = "Please read the following license agreement carefully.";
            this.notificationView = NotificationView;
            this.gwModel = GWModel;
            this.view = View;
            
            // If we are back at this step, we need to
            // update it to its initial state.
            this.view.licenseAgreementAccepted = this.gwModel.licenseAgreementAccepted;
        }

        /// <summary>
        /// Copies a false value back too, so clearing acceptance is remembered when the page is
        /// shown again.
        /// </summary>
        override public async Task SaveState()
        {
            await Task.Run(() =>
            {
                gwModel.licenseAgreementAccepted = view.licenseAgreementAccepted;
            });
        }

        /// <summary>
        /// Throws from the pool thread, so the returned task faults with the message while
        /// acceptance is false.
        /// </summary>
        public override async Task Validate()
        {
            await Task.Run(() =>
                {
                    if ( false == view.licenseAgreementAccepted )
                    {
                        throw new Exception("You must accept the license agreement in order to continue.");
                    }
                });
        }
    }
}
