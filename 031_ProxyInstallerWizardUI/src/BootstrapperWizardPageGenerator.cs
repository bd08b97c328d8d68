/*
 * Turns a requested wizard or popup page into a live screen. DisplayWizardPage maps each
 * WizardPages value to a private helper. Each helper builds a fresh view, wraps it in its
 * presenter together with the shared notification view and install model, hands the view to the
 * container, and returns the presenter. The caller uses that presenter to read what the user
 * entered or to cancel the step. Every page and popup shares the one model and notification view
 * passed to the constructor. Because of that, a value saved by one page's presenter is what later
 * pages load.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// This class implements the page generator for the bootstrapper application.
    /// </summary>
    public class BootstrapperWizardPageGenerator : WizardPageGenerator
    {
        /// <summary>
        /// Host window that ShowWizardPage and ShowPopup place each new view into; it is set once
        /// in the constructor and reused for every page.
        /// </summary>
        private IWizardView container;
        /// <summary>
        /// Install state shared by all presenters created here; it is passed by reference, so each
        /// page reads what earlier pages wrote.
        /// </summary>
        private ProxyGWSBundleWizardStateModel model;
        /// <summary>
        /// Shared channel for errors and busy messages; every presenter gets it, and so do the
        /// license, gateway license and port views.
        /// </summary>
        private INotificationView notificationView;

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="ContainerView">The object to use as a container for views.</param>
        public BootstrapperWizardPageGenerator(IWizardView ContainerView, ProxyGWSBundleWizardStateModel Model, INotificationView NotificationView)
        {
            // No null checks are made here, so a null container or model only fails later, when a
            // page is first displayed.
            this.container = ContainerView;
            this.model = Model;
            this.notificationView = NotificationView;
        }

        /// <summary>
        /// This function displays the specified page in the GUI.
        /// </summary>
        /// <param name="Page">The page to display.</param>
        /// <returns>The pages presenter, used to retrieve user inputs from the form as well as cancel the operation.</returns>
        public override WizardPagePresenter DisplayWizardPage(WizardPages Page)
        {
            // Each case returns the presenter its helper created, so the caller can keep talking
            // to the page that is now on screen.
            switch (Page)
            {
                case WizardPages.Welcome:
                    return DisplayWelcomePage();
                case WizardPages.WelcomeUninstall:
                    return DisplayWelcomeUninstallPage();
                // The web console, gateway and PIM user pages all reuse the same
                // WindowsUserEntryView class; only the presenter differs, and it decides which
                // model fields are filled.
                case WizardPages.WebConsoleUserEntry:
                    return DisplayWebConsoleUserEntryPage();
                case WizardPages.ExistingInstallationSummary:
                    return DisplayExistingInstallationSummaryPage();
                case WizardPages.UpgradeAzureADWarningEntry:
                    return DisplayUpgradeAzureADWarningPage();
                case WizardPages.GatewayUserEntry:
                    return DisplayGatewayUserEntryPage();
                case WizardPages.SecretCertificateEntry:
                    return DisplaySecretCertificateEntryPage();
                case WizardPages.PIMUserEntry:
                    return DisplayPIMUserEntryPage();
                // FinishWithError and Finish use separate views and presenters, so the error path
                // can show different content from the success path.
                case WizardPages.FinishWithError:
                    return DisplayFinishWithErrorPage();
                case WizardPages.Finish:
                    return DisplayFinishPage();
                case WizardPages.IntallationMode:
                    return DisplayInstallationModePage();
                case WizardPages.Execute:
                    return DisplayExecutePage();
                // The detection page is the only one whose view may be skipped; see
                // DisplayDetectionPage for the quiet-mode case.
                case WizardPages.Detection:
                    return DisplayDetectionPage();
                case WizardPages.DatabaseParamsAdmin:
                    return DisplayDatabaseParamsAdminPage();
                case WizardPages.DatabaseParamsService:
                    return DisplayDatabaseParamsServicePage();
                case WizardPages.LicenseAgreement:
                    return DisplayLicenseAgreement();
                case WizardPages.DatabaseUpgrade:
                    return DisplayDatabaseUpgrade();
                case WizardPages.GatewayLicenseEntry:
                    return DisplayGatewayLicenseEntryPage();
                case WizardPages.PortSelectionEntry:
                    return DisplayPortSelectionEntryPage();
                case WizardPages.ReadyToInstall:
                    return DisplayReadyToInstallPage();
                case WizardPages.PreferredFQDNEntry:
                    return DisplayPreferredFQDNEntryPage();
                case WizardPages.CertificateSelection:
                    return DisplayCertificateSelectionPage();
                case WizardPages.OnDemandApplicationConfiguration:
                    return DisplayOnDemandApplicationConfigurationPage();
                case WizardPages.Layout:
                    return DisplayLayoutPage();

            }
            // A page value with no case here gives null instead of throwing, so callers must check
            // for null before using the result.
            return null;
        }

        /// <summary>
        /// This function displays the specified popup page in the GUI.
        /// </summary>
        /// <param name="Page">The popup page to display.</param>
        public override void DisplayPopupPage(PopupPages Page)
        {
            // Unlike wizard pages, popups return nothing to the caller; the presenter built inside
            // each helper stays alive only through the RequestClose handler tied to its view.
            switch (Page)
            {
                case PopupPages.SqlDatabasePicker:
                    DisplaySQLDatabasePickerPopup();
                    break;

                case PopupPages.SqlServerPicker:
                    DisplaySQLServerPickerPopup();
                    break;

            }

            // An unknown popup value falls through the switch and shows nothing.
            return;
        }

        /// <summary>
        /// This function displays the Welcome page.
        /// </summary>
        /// <returns></returns>
        private WelcomePresenter DisplayWelcomePage()
        {
            // The view is created before the presenter because the presenter constructor takes the
            // view; the page name and description shown by the container then come from the
            // presenter.
            WelcomeWizardView WelcomePage = new WelcomeWizardView();
            WelcomePresenter WelcomePagePresenter = new WelcomePresenter(WelcomePage, notificationView, model);

            container.ShowWizardPage(WelcomePagePresenter.PageName, WelcomePagePresenter.PageDescription, WelcomePage);
            return WelcomePagePresenter;
        }

        private WelcomePresenter DisplayWelcomeUninstallPage()
        {
            // Uses a different view class from the install welcome page but the same
            // WelcomePresenter type, so both welcome pages share one presenter's logic.
            WelcomeUninstallWizardView WelcomePage = new WelcomeUninstallWizardView();
            WelcomePresenter WelcomePagePresenter = new WelcomePresenter(WelcomePage, notificationView, model);

            container.ShowWizardPage(WelcomePagePresenter.PageName, WelcomePagePresenter.PageDescription, WelcomePage);
            return WelcomePagePresenter;
        }

        private DatabaseparamsPresenter DisplayDatabaseParamsAdminPage()
        {
            DatabaseParamsAdminWizardView View = new DatabaseParamsAdminWizardView();
            // The final true argument is the only difference from the service page, which passes
            // false; the admin and service pages otherwise share DatabaseparamsPresenter.
            DatabaseparamsPresenter Presenter = new DatabaseparamsPresenter(View, notificationView, model, true);

            container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            return Presenter;
        }

        private DatabaseparamsPresenter DisplayDatabaseParamsServicePage()
        {
            DatabaseParamsServiceWizardView View = new DatabaseParamsServiceWizardView();
            // Passes false to DatabaseparamsPresenter, where the admin page passes true, so one
            // presenter type serves both database parameter pages.
            DatabaseparamsPresenter Presenter = new DatabaseparamsPresenter(View, notificationView, model, false);

            container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            return Presenter;
        }

        private ReadyToInstallPresenter DisplayReadyToInstallPage()
        {
            // The ready-to-install step reuses InstallationSummaryView, with
            // ReadyToInstallPresenter deciding what summary it shows.
            InstallationSummaryView View = new InstallationSummaryView();
            ReadyToInstallPresenter Presenter = new ReadyToInstallPresenter(View, notificationView, model);

            container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            return Presenter;
        }

        private ExecutePresenter DisplayExecutePage()
        {
            // The execute step shows a ProgressView; DisplayDetectionPage and DisplayLayoutPage
            // use the same view class with other presenters.
            ProgressView View = new ProgressView();
            ExecutePresenter Presenter = new ExecutePresenter(View, notificationView, model);

            container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            return Presenter;
        }

        private FinishPresenter DisplayFinishPage()
        {
            // A new FinishView is created on every call, so showing the page again never reuses an
            // earlier instance.
            FinishView View = new FinishView();
            FinishPresenter Presenter = new FinishPresenter(View, notificationView, model);

            container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            return Presenter;
        }

        private FinishWithErrorsPresenter DisplayFinishWithErrorPage()
        {
            FinishWithErrorView View = new FinishWithErrorView();
            FinishWithErrorsPresenter Presenter = new FinishWithErrorsPresenter(View, notificationView, model);

            container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            return Presenter;
        }

        private DetectionPresenter DisplayDetectionPage()
        {
            // When model.Quiet is true the view stays null, and the presenter is built with a null
            // view. DetectionPresenter must therefore cope with having no view.
            IProgressView View = null;
            if (!model.Quiet) {
                View = new ProgressView();
            }
            DetectionPresenter Presenter = new DetectionPresenter(View, notificationView, model);
            // In quiet mode nothing is handed to the container, yet the presenter is still
            // returned, so detection can run with no visible page.
            if (!model.Quiet) {
                container.ShowWizardPage(Presenter.PageName, Presenter.PageDescription, View);
            }
            return Presenter;
        }

        private InstallationModeSelectionPresenter DisplayInstallationModePage()
        {
            // Same pattern as the other pages: a fresh view and presenter on every call, with the
            // shared model carrying the chosen mode to later pages.
            InstallationModeSelectionView view = new InstallationModeSelectionView();
            InstallationModeSelectionPresenter presenter = new InstallationModeSelectionPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private ExistingInstallationSummaryPresenter DisplayExistingInstallationSummaryPage()
        {
            // The existing-installation summary gets the same model, so it can show whatever
            // earlier steps stored there.
            ExistingInstallationSummaryView view = new ExistingInstallationSummaryView();
            ExistingInstallationSummaryPresenter presenter = new ExistingInstallationSummaryPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private UpgradeAzureADWarningPresenter DisplayUpgradeAzureADWarningPage()
        {
            // The Azure AD upgrade warning follows the same view, presenter, then show order as
            // the other pages.
            UpgradeAzureADWarningView view = new UpgradeAzureADWarningView();
            UpgradeAzureADWarningPresenter presenter = new UpgradeAzureADWarningPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private DatabaseUpgradePresenter DisplayDatabaseUpgrade()
        {
            // The database upgrade page is reached through the DatabaseUpgrade value and follows
            // the same view, presenter, then show order.
            DatabaseUpgradeWizardView view = new DatabaseUpgradeWizardView();
            DatabaseUpgradePresenter presenter = new DatabaseUpgradePresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }


        private WebConsoleUserEntryPresenter DisplayWebConsoleUserEntryPage()
        {
            // This view class is also used by the gateway and PIM user pages; only the presenter
            // type tells the three apart.
            WindowsUserEntryView view = new WindowsUserEntryView();
            WebConsoleUserEntryPresenter presenter = new WebConsoleUserEntryPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private GatewayUserEntryPresenter DisplayGatewayUserEntryPage()
        {
            // Same view class as the web console and PIM user pages; GatewayUserEntryPresenter
            // decides which account this page collects.
            WindowsUserEntryView view = new WindowsUserEntryView();
            GatewayUserEntryPresenter presenter = new GatewayUserEntryPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }
                
        private SecretCertificatePresenter DisplaySecretCertificateEntryPage()
        {
            // The secret certificate entry page gets its own view class rather than the shared
            // user entry view.
            SecretCertificateEntryView view = new SecretCertificateEntryView();
            SecretCertificatePresenter presenter = new SecretCertificatePresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private PIMUserEntryPresenter DisplayPIMUserEntryPage()
        {
            // The third page built on WindowsUserEntryView, this time driven by
            // PIMUserEntryPresenter.
            WindowsUserEntryView view = new WindowsUserEntryView();
            PIMUserEntryPresenter presenter = new PIMUserEntryPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private PreferredFQDNPresenter DisplayPreferredFQDNEntryPage()
        {
            // The FQDN entered here is stored in the model, where CertificateSelectionPresenter
            // later reads it as PreferredFQDN to filter certificates.
            PreferredFQDNEntryView view = new PreferredFQDNEntryView();
            PreferredFQDNPresenter presenter = new PreferredFQDNPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private CertificateSelectionPresenter DisplayCertificateSelectionPage()
        {
            CertificateSelectionView certSelectionView = new CertificateSelectionView();
            // The model is passed as IGWSystemInstallationModel, which is the type this
            // presenter's constructor accepts.
            CertificateSelectionPresenter certSelectionPresenter = new CertificateSelectionPresenter(certSelectionView, notificationView, model);

            container.ShowWizardPage(certSelectionPresenter.PageName, certSelectionPresenter.PageDescription, certSelectionView);
            return certSelectionPresenter;
        }
        
        private LicenseAgreementPresenter DisplayLicenseAgreement()
        {
            // This view takes the notification view directly, as the gateway license and port
            // selection views also do, so it can report to the user without going through the
            // presenter.
            LicenseAgreementView view = new LicenseAgreementView(notificationView);
            LicenseAgreementPresenter presenter = new LicenseAgreementPresenter(view, notificationView, model);
            
            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }
        
        private GatewayLicenseEntryPresenter DisplayGatewayLicenseEntryPage()
        {
            // The notification view is handed to both the view and the presenter.
            GatewayLicenseEntryView view = new GatewayLicenseEntryView(notificationView);
            GatewayLicenseEntryPresenter presenter = new GatewayLicenseEntryPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private PortSelectionEntryPresenter DisplayPortSelectionEntryPage()
        {
            // Like the license views, this view gets the notification view as well as the
            // presenter.
            PortSelectionEntryView view = new PortSelectionEntryView(notificationView);
            PortSelectionEntryPresenter presenter = new PortSelectionEntryPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }

        private OnDemandApplicationConfigurationPresenter DisplayOnDemandApplicationConfigurationPage()
        {
            // Builds the on-demand application page; its access setting may already have been set
            // by CertificateSelectionPresenter.SaveState before this page is shown.
            OnDemandApplicationConfigurationView view = new OnDemandApplicationConfigurationView();
            OnDemandApplicationConfigurationPresenter presenter = new OnDemandApplicationConfigurationPresenter(view, notificationView, model);

            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }


        private LayoutPresenter DisplayLayoutPage()
        {
            // The layout step reuses ProgressView, driven by LayoutPresenter.
            ProgressView view = new ProgressView();
            LayoutPresenter presenter = new LayoutPresenter(view, notificationView, model);
            container.ShowWizardPage(presenter.PageName, presenter.PageDescription, view);
            return presenter;
        }
                
        
        private SQLServerPickerPresenter DisplaySQLServerPickerPopup()
        {
            PickerView popupView = new PickerView();
            // The popup gets the shared model, so a server picked here is visible to the database
            // parameter pages.
            SQLServerPickerPresenter Presenter = new SQLServerPickerPresenter(popupView, notificationView, model);

            // The popup's title bar text comes from the presenter's page name.
            popupView.Text = Presenter.PageName;
            // The presenter closes its own popup by raising RequestClose; this anonymous handler
            // is the only link from the presenter back to the form.
            Presenter.RequestClose += delegate(object sender, EventArgs e) { popupView.Close(); };

            // Shown through the container rather than as a wizard page, so it has no page
            // description.
            container.ShowPopup(popupView);

            return Presenter;
        }
        
        private SQLDatabasePickerPresenter DisplaySQLDatabasePickerPopup()
        {
            PickerView popupView = new PickerView();
            // Same wiring as the server picker: one PickerView class, with the presenter type
            // deciding whether databases or servers are listed.
            SQLDatabasePickerPresenter Presenter = new SQLDatabasePickerPresenter(popupView, notificationView, model);

            popupView.Text = Presenter.PageName;
            // Without this handler the presenter would have no way to dismiss the popup.
            Presenter.RequestClose += delegate(object sender, EventArgs e) { popupView.Close(); };

            container.ShowPopup(popupView);

            return Presenter;
        }
    }
}
