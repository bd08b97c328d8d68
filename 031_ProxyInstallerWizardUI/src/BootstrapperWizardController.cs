/*
 * Runs the page flow of the bundle's installer wizard. The constructor turns the bootstrapper
 * launch command into an installation mode and a quiet flag, and fills in default service
 * accounts, package info and FQDN. It then builds a first page list, which is either Detection
 * alone or Layout followed by Finish. Navigation works on two tables in the shared state: the
 * ordered wizardPageOrder list and the wizardPageEnabled map. currentWizardIndex points into that
 * list, and -1 means no page. OnMoveForward applies rules for the page being left, which switch
 * later pages on or off, then NextPage skips disabled pages and DisplayWizardStep shows the
 * result. Leaving Detection replaces the whole list to suit the mode. Failures and cancels lead to
 * the FinishWithError page and a close request that carries a reboot flag and an exit code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.DirectoryServices;

using Proxy.Log;
using ProxyHelperManaged;

using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
    {
    /// <summary>
    /// Owns the wizard's navigation. It keeps the page position itself and keeps every other
    /// decision in wizardState, which it shares with the page generator.
    /// </summary>
    public class BootstrapperWizardController : WizardController
        {
        /// <summary>
        /// Position in wizardState.wizardPageOrder of the page on screen. It is -1 before the first
        /// page is shown, right after a page list is rebuilt, and while the error page is shown,
        /// because that page is not part of the list.
        /// </summary>
        private int currentWizardIndex;

        /// <summary>
        /// Shared state for the whole run: mode, SQL parameters, package info, user choices and the
        /// page order and enabled tables. Every navigation method here reads and writes it.
        /// </summary>
        public ProxyGWSBundleWizardStateModel wizardState;
        /// <summary>
        /// Source of the launch command (action, display level, resume type) and of the bundle's
        /// package properties.
        /// </summary>
        public IBootstrapperWrapper bootstrapperApp;

        public BootstrapperWizardController(WizardContainerView WizardContainer, IBootstrapperWrapper BootstrapperApp)
            : base(WizardContainer)
            {

            // Stored first because the log line below and the state model both read its Command.
            this.bootstrapperApp = BootstrapperApp;

            // This is for debugging, do not remove
            LogManager.PrxLog.WriteInfo("Launch action={0} relation={1} resume={2}", 
                    bootstrapperApp.Command.Action, bootstrapperApp.Command.Relation, bootstrapperApp.Command.Resume);

            // The state model is built around the same bootstrapper wrapper, which is why it can
            // report Command.Resume later.
            wizardState = new ProxyGWSBundleWizardStateModel(this.bootstrapperApp);

            // Maps the launch action to a starting mode: Uninstall becomes Remove, Layout becomes
            // Layout, Repair becomes Repair. Any other action becomes NewQuick, and the
            // IntallationMode page may change that later.
            if (bootstrapperApp.Command.Action == LaunchAction.Uninstall)
                {
                wizardState.InstallationMode = InstallationModeEnum.Remove;
                }
            else if (bootstrapperApp.Command.Action == LaunchAction.Layout)
                {
                wizardState.InstallationMode = InstallationModeEnum.Layout;
                }
            else if (bootstrapperApp.Command.Action == LaunchAction.Repair)
                {
                wizardState.InstallationMode = InstallationModeEnum.Repair;
                }
            else 
                {
                wizardState.InstallationMode = InstallationModeEnum.NewQuick;
                // The wizard will present the installation mode page and default to "Express Install" which will 
                // prompt for a minimal number of settings.  Other options are available such as "Custom Install" 
                // and a database-only install.
                }

            // Hands the same state object to the inherited model field, so code in the base
            // controller sees the values set here.
            model = wizardState;

            // Check the command line for display mode.  If not full, go into quiet mode
            if (this.bootstrapperApp.Command.Display != Display.Full)
                {
                LogManager.PrxLog.WriteInfo("Quiet mode");
                wizardState.Quiet = true;
                }

            // Get the list of existing valid license keys on the local system.
            wizardState.GatewayLicenseKeys = ProxyWixHelperGlue.License_FindExistingLicenseKeys();

            // setup the default users
            SetupDefaultUsers();

            // Setup local package info, used to determine the local install state
            SetupPackages();
            // PreferredFQDN starts empty. Because of that, the ExistingInstallationSummary rules
            // turn on the PreferredFQDNEntry page for installs unless a value has been filled in
            // by then.
            SetupDefaultFQDN();

            // Start with a Create database mode.  Later, if we detect an existing database, we'll set Join or Edit.
            wizardState.FarmDbInstallationMode = FarmDbInstallationModeEnum.Create;

            // Puts the page generator in the static Instance slot before any page is shown.
            // DisplayWizardStep and DisplayErrorPage both create presenters through it.
            WizardPageGenerator.Instance = new BootstrapperWizardPageGenerator(wizardContainer, wizardState, wizardContainer.NotificationView);

            // Must run last because it reads the InstallationMode set above. It throws
            // FailInstallException for Repair, so construction fails in that mode.
            SetupInitialWizardPageOrder();
            }

        /**********************************************************************
         * OnMoveForward
         * The current wizard page is obtained (from the wizardState 
         * object) and depending on what step of the wizard the user
         * is on, extra steps are performed to prepare the data for the next
         * wizard page.
         **********************************************************************/
        public async override System.Threading.Tasks.Task OnMoveForward()
            {

            // At -1 no page has been completed yet (fresh start, rebuilt list or error page). The
            // leaving rules are skipped, and NextPage(-1) starts the search at index 0.
            if (currentWizardIndex >= 0)
                {
                // Reads the page being left before the index moves, because the rules below depend
                // on which page the user just finished.
                WizardPages currentPage = wizardState.wizardPageOrder[currentWizardIndex];

                LogManager.PrxLog.WriteInfo("OnMoveForward: Index={0}, Page={1}", currentWizardIndex, currentPage.ToString());
                // Each case changes wizardPageEnabled for later pages based on choices made on the
                // page being left. A page with no case simply advances.
                switch (currentPage)
                    {
                    case WizardPages.Detection:
                        // Now that we know whether we have an existing DB, we can reconfigure the wizard page order
                        wizardState.DisallowDbChange = (wizardState.FarmDbInstallationMode == FarmDbInstallationModeEnum.Join) && (!string.IsNullOrEmpty(wizardState.SqlAdmin.SqlServerAndInstance) && !string.IsNullOrEmpty(wizardState.SqlAdmin.SqlDatabaseName));

                        // Replaces the page list and the enabled table and resets
                        // currentWizardIndex to -1. The NextPage call at the end of this method
                        // then lands on the first enabled page of the new list, not on index 1 of
                        // the old Detection-only list.
                        SetupWizardPageOrderPostDetection();

                        // If the user has ongoing db access through an AD group, don't ask for the db credentials
                        if (wizardState.DisallowDbChange && wizardState.SqlAdmin.authValidation == ProxyDbHelper.SqlCredentialsValidation.SqlRoleValid) 
                            {
                            // Must come after the rebuild above. The rebuild recreates the enabled
                            // table with every page except DatabaseUpgrade turned on, so setting
                            // this earlier would be lost.
                            wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = false;
                            }

                        break;
                    case WizardPages.IntallationMode:
                        // Cleared on every pass through this page. Only the PIM upgrade branch
                        // under ExistingInstallationSummary turns it back on.
                        wizardState.wizardPageEnabled[WizardPages.UpgradeAzureADWarningEntry] = false;
                        if (wizardState.InstallationMode == InstallationModeEnum.NewQuick)
                            {
                            // A quick install always creates a new farm database, even if a
                            // different value was set earlier.
                            wizardState.FarmDbInstallationMode = FarmDbInstallationModeEnum.Create;

                            #region custom install pages

                            if (wizardState.InstallSqlExpress)
                                {
                                // Quick options
                                wizardState.SqlAdmin = new ProxyDbHelper.SqlConnectionParameters(".\\SQLEXPRESS", "RemoteControlGatewayDb");
                                wizardState.wizardPageEnabled[WizardPages.ExistingInstallationSummary] = false;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = false;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = false;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseUpgrade] = false;
                                }
                            else
                                {
                                // Without SQL Express the user has to enter both the admin and the
                                // service connections, so those two pages are turned on again.
                                wizardState.wizardPageEnabled[WizardPages.ExistingInstallationSummary] = false;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = true;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = true;
                                }

                            // A quick install asks for all three service users, the license
                            // agreement and the gateway license, whichever database path was
                            // taken.
                            wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = true;
                            wizardState.wizardPageEnabled[WizardPages.PIMUserEntry] = true;
                            wizardState.wizardPageEnabled[WizardPages.GatewayUserEntry] = true;
                            wizardState.wizardPageEnabled[WizardPages.LicenseAgreement] = true;
                            wizardState.wizardPageEnabled[WizardPages.GatewayLicenseEntry] = true;
                                
                            #endregion
                            }
                        else if (wizardState.InstallationMode == InstallationModeEnum.NewDatabaseOnly)
                            {
                            #region database setup only pages
                        
                            // A database-only run keeps just the two database credential pages.
                            // The user, network, license, certificate and upgrade pages are all
                            // switched off.
                            wizardState.FarmDbInstallationMode = FarmDbInstallationModeEnum.Create;

                            wizardState.wizardPageEnabled[WizardPages.ExistingInstallationSummary] = false;
                            wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = true;
                            wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = true;
                            wizardState.wizardPageEnabled[WizardPages.DatabaseUpgrade] = false;

                            wizardState.wizardPageEnabled[WizardPages.PreferredFQDNEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.PortSelectionEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.OnDemandApplicationConfiguration] = false;

                            wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.PIMUserEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.GatewayUserEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.LicenseAgreement] = false;
                            wizardState.wizardPageEnabled[WizardPages.GatewayLicenseEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.CertificateSelection] = false;
                            #endregion
                            }
                        else if ((wizardState.InstallationMode == InstallationModeEnum.ContinueInstallation) ||
                            (wizardState.InstallationMode == InstallationModeEnum.ModifyExistingInstallation))
                            {
                            // Continuing an installation joins the existing farm database and
                            // always asks for both sets of credentials.
                            if (wizardState.InstallationMode == InstallationModeEnum.ContinueInstallation) 
                                {
                                wizardState.FarmDbInstallationMode = FarmDbInstallationModeEnum.Join;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = true;
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = true;
                                }
                            else 
                                {
                                // When modifying, a credential page is skipped if detection
                                // already found working access. The admin page is skipped only for
                                // SqlRoleValid; the service page is also skipped for
                                // UnauthorizedSysAdmin.
                                if (wizardState.SqlAdmin.authValidation == ProxyDbHelper.SqlCredentialsValidation.SqlRoleValid) 
                                    {
                                    wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = false;
                                    }
                                else 
                                    {
                                    wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = true;
                                    }
                                if (wizardState.SqlService.authValidation == ProxyDbHelper.SqlCredentialsValidation.UnauthorizedSysAdmin ||
                                    wizardState.SqlService.authValidation == ProxyDbHelper.SqlCredentialsValidation.SqlRoleValid) 
                                    {
                                    wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = false;
                                    }
                                else
                                    {
                                    wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = true;
                                    }
                                }

                            // Both existing-install modes go through the summary page. Every page
                            // that the summary rules decide on later is switched off here until
                            // the user has made component choices.
                            wizardState.wizardPageEnabled[WizardPages.ExistingInstallationSummary] = true;
                            wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.PIMUserEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.GatewayUserEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.LicenseAgreement] = false;
                            wizardState.wizardPageEnabled[WizardPages.GatewayLicenseEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.PortSelectionEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.PreferredFQDNEntry] = false;
                            wizardState.wizardPageEnabled[WizardPages.CertificateSelection] = false;
                            wizardState.wizardPageEnabled[WizardPages.OnDemandApplicationConfiguration] = false;
                            }
                        break;
                    case WizardPages.ExistingInstallationSummary:
                        // The rules below read only these four per-component request states, which
                        // the summary page leaves behind.
                        LogManager.PrxLog.WriteInfo("Leaving ExistingInstallationSummary: gws={0} wc={1} authmgr={2} webapps={3}",
                            wizardState.UserRequestedLocalGWSInstall,
                            wizardState.UserRequestedLocalWCInstall,
                            wizardState.UserRequestedLocalPIMInstall,
                            wizardState.UserRequestedLocalWEBAPPSInstall
                            );

                        // Credentials are checked again on leaving the summary. Unlike the
                        // mode-page rule, the admin page is skipped here for UnauthorizedSysAdmin
                        // as well as for SqlRoleValid.
                        if (wizardState.InstallationMode == InstallationModeEnum.ModifyExistingInstallation) 
                            {
                            if (wizardState.SqlAdmin.authValidation == ProxyDbHelper.SqlCredentialsValidation.SqlRoleValid ||
                                wizardState.SqlAdmin.authValidation == ProxyDbHelper.SqlCredentialsValidation.UnauthorizedSysAdmin) 
                                {
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = false;
                                }
                            else 
                                {
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsAdmin] = true;
                                }
                            if (wizardState.SqlService.authValidation == ProxyDbHelper.SqlCredentialsValidation.UnauthorizedSysAdmin ||
                                wizardState.SqlService.authValidation == ProxyDbHelper.SqlCredentialsValidation.SqlRoleValid) 
                                {
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = false;
                                }
                            else
                                {
                                wizardState.wizardPageEnabled[WizardPages.DatabaseParamsService] = true;
                                }
                            }
                        // Start off with all page disabled
                        wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = false;
                        wizardState.wizardPageEnabled[WizardPages.PIMUserEntry] = false;
                        wizardState.wizardPageEnabled[WizardPages.GatewayUserEntry] = false;
                        // The license agreement is shown when at least one component is newly
                        // installed; upgrades alone do not show it. For example, GWS set to
                        // Upgrade and WC set to Install gives true.
                        wizardState.wizardPageEnabled[WizardPages.LicenseAgreement] = 
                            wizardState.UserRequestedLocalGWSInstall == UserRequestState.Install ||
                            wizardState.UserRequestedLocalWCInstall == UserRequestState.Install ||
                            wizardState.UserRequestedLocalPIMInstall == UserRequestState.Install ||
                            wizardState.UserRequestedLocalWEBAPPSInstall == UserRequestState.Install;
                        wizardState.wizardPageEnabled[WizardPages.GatewayLicenseEntry] = false;
                        wizardState.wizardPageEnabled[WizardPages.PortSelectionEntry] = false;
                        wizardState.wizardPageEnabled[WizardPages.PreferredFQDNEntry] = false;
                        wizardState.wizardPageEnabled[WizardPages.CertificateSelection] = false;
                        wizardState.wizardPageEnabled[WizardPages.OnDemandApplicationConfiguration] = false;
                        wizardState.wizardPageEnabled[WizardPages.UpgradeAzureADWarningEntry] = false;

                        // Set options based on what is being installed or in case of an upgrade scenario what is being upgraded
                        if (wizardState.UserRequestedLocalGWSInstall == UserRequestState.Install)
                            {
                            // A gateway install needs its service account and a license key.
                            wizardState.wizardPageEnabled[WizardPages.GatewayUserEntry] = true;
                            wizardState.wizardPageEnabled[WizardPages.GatewayLicenseEntry] = true;
                            }
                        if (wizardState.UserRequestedLocalWCInstall == UserRequestState.Install)
                            {
                            // A web console install needs its service account, a certificate and
                            // the on-demand application settings.
                            wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = true;
                            wizardState.wizardPageEnabled[WizardPages.CertificateSelection] = true;
                            wizardState.wizardPageEnabled[WizardPages.OnDemandApplicationConfiguration] = true;
                            }
                        if (wizardState.UserRequestedLocalPIMInstall == UserRequestState.Install)
                            {
                            wizardState.wizardPageEnabled[WizardPages.PIMUserEntry] = true;
                            }
                        else if (wizardState.UserRequestedLocalPIMInstall == UserRequestState.Upgrade)
                            {
                            // upgrade from v10.* -> v11.0.0 will trigger PIM -> AuthenticationMgr and WC upgrade
                            Version v1100 = new Version(11, 0);
                            // Only an installed PIM below 11.0 gets here. Version compares part by
                            // part, so 10.5 is below 11.0 and shows the PIM user page, while 11.1
                            // does not. A null InstalledVersion (not installed) skips the branch.
                            if (wizardState.PackagesInfo["proxypiminstaller"].InstalledVersion != null && wizardState.PackagesInfo["proxypiminstaller"].InstalledVersion < v1100)
                                {
                                wizardState.wizardPageEnabled[WizardPages.PIMUserEntry] = true;
                                LogManager.PrxLog.WriteInfo("ExistingInstallationSummary: upgrading PIM->AuthMgr, WC version={0}", wizardState.PackagesInfo["proxywcinstaller"].InstalledVersion != null ?  wizardState.PackagesInfo["proxywcinstaller"].InstalledVersion.ToString() : "not installed");

                                // if there's a prior WC in the system that is not being upgraded, install and upgrade it too
                                if (wizardState.PackagesInfo["proxywcinstaller"].InstalledVersion != null)
                                    {
                                    // Stores the two legacy registry path constants in
                                    // Upgradev10tov11, joined with a comma.
                                    wizardState.Upgradev10tov11 = string.Join(",", new string[] { CommonHelper.PROXYV10_WC_REG_PATH, CommonHelper.PROXYV10_PIM_REG_PATH });
                                    LogManager.PrxLog.WriteInfo("ExistingInstallationSummary: Found WC so triggering WC install, changing UserRequestedLocalWCInstall from {0} to {1}",
                                        wizardState.UserRequestedLocalWCInstall.ToString(),
                                        UserRequestState.Upgrade.ToString());
                                    // WC is promoted to Upgrade here, before the WC version check
                                    // further down, so that check also looks at this web console
                                    // and can keep its user page on.
                                    wizardState.UserRequestedLocalWCInstall =  UserRequestState.Upgrade;
                                    wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = true;
                                    }
                                }
                            // Only the major numbers are compared. An installed gateway 10.9 gives
                            // 10 < 11 and shows the license page; 11.2 does not.
                            if (wizardState.PackagesInfo["proxygwsinstaller"].InstalledVersion != null && wizardState.PackagesInfo["proxygwsinstaller"].InstalledVersion.Major < v1100.Major)
                                {
                                wizardState.wizardPageEnabled[WizardPages.GatewayLicenseEntry] = true;
                                }
                            if (wizardState.PackagesInfo["proxypiminstaller"].InstalledVersion != null && wizardState.PackagesInfo["proxypiminstaller"].InstalledVersion < v1100 && wizardState.IsAzureActiveDirectoryInUse)
                                {
                                LogManager.PrxLog.WriteInfo("ExistingInstallationSummary upgrading PIM from {0}, show AzureADWarning", wizardState.PackagesInfo["proxypiminstaller"].InstalledVersion.ToString());
                                // The Azure AD warning needs both an installed PIM below 11.0 and
                                // IsAzureActiveDirectoryInUse. If either is missing, the page
                                // stays off from the reset above.
                                wizardState.wizardPageEnabled[WizardPages.UpgradeAzureADWarningEntry] = true;
                                }
                            else
                                {
                                LogManager.PrxLog.WriteInfo("ExistingInstallationSummary upgrading PIM from {0}, IsAADInUse={1}, not showing AzureADWarning", 
                                    wizardState.PackagesInfo["proxypiminstaller"].InstalledVersion.ToString(), wizardState.IsAzureActiveDirectoryInUse);
                                }
                            }

                        // A WC older than 11.0.4766 being upgraded needs the web console user again.
                        if (wizardState.UserRequestedLocalWCInstall == UserRequestState.Upgrade)
                            {
                            Version v11004066 = new Version(11, 0, 4766);
                            // Compared against the three-part value. For example, an installed
                            // 11.0.4000 is lower and turns the web console user page back on,
                            // while 11.1 is higher and leaves it off.
                            if (wizardState.PackagesInfo["proxywcinstaller"].InstalledVersion != null && wizardState.PackagesInfo["proxywcinstaller"].InstalledVersion < v11004066)
                                {
                                wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = true;
                                }
                            }
                        if (wizardState.UserRequestedLocalWEBAPPSInstall == UserRequestState.Install)
                            {
                            // A web apps install uses the web console user page.
                            wizardState.wizardPageEnabled[WizardPages.WebConsoleUserEntry] = true;
                            }

                        // Ports are asked for on any gateway install. For a PIM or WC install they
                        // are asked for only when neither proxywcinstaller nor proxypiminstaller
                        // is already installed locally. For example, WC set to Install next to a
                        // local PIM leaves the page off.
                        if (((wizardState.UserRequestedLocalPIMInstall == UserRequestState.Install ||
                             wizardState.UserRequestedLocalWCInstall == UserRequestState.Install) &&
                             (!wizardState.LocallyInstalledProxyPackages.ContainsKey("proxywcinstaller") && 
                            !wizardState.LocallyInstalledProxyPackages.ContainsKey("proxypiminstaller"))) ||
                            (wizardState.UserRequestedLocalGWSInstall == UserRequestState.Install))
                            {
                            wizardState.wizardPageEnabled[WizardPages.PortSelectionEntry] = true;
                            }
                        if (wizardState.UserRequestedLocalPIMInstall == UserRequestState.Install ||
                            wizardState.UserRequestedLocalWCInstall == UserRequestState.Install ||
                            wizardState.UserRequestedLocalGWSInstall == UserRequestState.Install ||
                            wizardState.UserRequestedLocalWEBAPPSInstall == UserRequestState.Install)
                            {
                            // fqdn and certificate always needed, even on upgrade
                            if (string.IsNullOrEmpty(wizardState.PreferredFQDN))
                            {
                                // Shown only while no preferred name has been set.
                                // SetupDefaultFQDN starts the value empty.
                                wizardState.wizardPageEnabled[WizardPages.PreferredFQDNEntry] = true;
                            }
                            if (string.IsNullOrEmpty(wizardState.CertificateThumbprint))
                            {
                                // This only ever turns the page on. It may already be on from a WC
                                // install above, and here it is also forced on when no thumbprint
                                // is stored.
                                wizardState.wizardPageEnabled[WizardPages.CertificateSelection] = true;
                            }
                            }
                        break;
                    // These pages have no follow-up rules. They are listed so the switch names
                    // them, and they just advance.
                    case WizardPages.UpgradeAzureADWarningEntry:
                        break;
                    case WizardPages.OnDemandApplicationConfiguration:
                        break;
                    case WizardPages.DatabaseUpgrade:
                        break;
                    } // switch
                } // if != -1
            else 
                {
                LogManager.PrxLog.WriteInfo("OnMoveForward: {0} -- starting new sequence", currentWizardIndex);
                }

            // Advance to the next page, which will skip disabled pages
            currentWizardIndex = NextPage(currentWizardIndex);
            // NextPage returns -1 when no enabled page follows, for example when moving forward
            // from Finish. The index is already -1 when this exception is thrown.
            if ((currentWizardIndex >= wizardState.wizardPageOrder.Count) || (currentWizardIndex < 0))
                {
                throw new Exception("Wizard page index out of range");
                }

            // Display wizard step indexed by currentWizardIndex
            await DisplayWizardStep();

            } // OnMoveForward

        /// <summary>
        /// Returns the index of the next enabled page after ndx, or -1 when there is none. Trace
        /// with the list [ReadyToInstall, Execute, Finish] and Execute disabled: NextPage(-1) gives
        /// 0, and NextPage(0) checks 1 (off), then 2, and returns 2. Only pages in the list are
        /// looked up, and both setup methods give each of them a key.
        /// </summary>
        private int NextPage(int ndx)
            {
            // An index already at or past the end cannot move forward.
            if (ndx >= wizardState.wizardPageOrder.Count) { return -1; }
            ndx++;
            while (ndx < wizardState.wizardPageOrder.Count)
                {
                if (wizardState.wizardPageEnabled[wizardState.wizardPageOrder[ndx]]) return ndx;
                ndx++;
                }
            return -1;
            }

        /// <summary>
        /// Mirror of NextPage. PreviousPage(0) is -1, which turns Back off on the first page. From
        /// -1, the decrement gives -2, the loop is skipped, and the result is -1.
        /// </summary>
        private int PreviousPage(int ndx)
            {
            if (ndx == 0) { return -1; }
            ndx--;
            while (ndx >= 0 )
                {
                if (wizardState.wizardPageEnabled[wizardState.wizardPageOrder[ndx]]) return ndx;
                ndx--;
                }
            return -1;
            }


        /**********************************************************************
         * OnMoveBackwards
         * Moves to the previous enabled wizard page
         **********************************************************************/
        public async override System.Threading.Tasks.Task OnMoveBackwards()
            {
            LogManager.PrxLog.WriteInfo("OnMoveBackwards: {0}", currentWizardIndex);

            try
                {
                // From -1 (error page or a freshly built list) there is no earlier page, so this
                // throws. The catch below logs the exception and rethrows it.
                currentWizardIndex = PreviousPage(currentWizardIndex);
                if (currentWizardIndex < 0)
                    {
                    throw (new Exception("Wizard page out of range"));
                    }

                // Display wizard step indexed by currentWizardIndex
                await DisplayWizardStep();

                }
            catch (Exception ex)
                {
                LogManager.PrxLog.WriteInfo("OnMoveBackwards Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                throw ex;
                }

            } // OnMoveBackwards


        /**********************************************************************
         * OnWizardFailure
         * It handles exceptions thrown from both workflows (OnMoveForward & 
         * OnMoveBackwards)
         **********************************************************************/
        public override void OnWizardFailure(Exception FailureException)
            {
            // Handles exceptions that reach the controller from forward or backward moves by
            // switching to the error page.
            LogManager.PrxLog.WriteInfo("OnWizardFailure");
            try
                {
                // Stored so the error page can show it and OnWizardRequestCancel can use its
                // HResult as the close code.
                wizardState.InstallationException = FailureException;
                DisplayErrorPage();
                }
            catch (Exception ex)
                {
                LogManager.PrxLog.WriteInfo("OnWizardFailure Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                // If even the error page fails to load, the fault is reported through the
                // notification view instead.
                wizardContainer.NotificationView.ShowError(ex);
                }
            }

        public async override System.Threading.Tasks.Task OnWizardRequestCancel()
            {
            LogManager.PrxLog.WriteInfo("OnWizardRequestCancel");
		    try
                {
                // The FinishWithError default covers index -1. That is the state while the error
                // page is shown, because DisplayErrorPage sets it.
                WizardPages page = WizardPages.FinishWithError;

                if (currentWizardIndex >= 0 && currentWizardIndex < wizardState.wizardPageOrder.Count)
                    {
                    page = wizardState.wizardPageOrder[currentWizardIndex];
                    LogManager.PrxLog.WriteInfo("OnWizardRequestCancel: Index={0}, Page={1}", currentWizardIndex, page.ToString());
                    }

                // Closing from Finish is a normal end, so the exit code is 0.
                if (page == WizardPages.Finish)
                    {
                    // A reboot is requested for either restart mode; any other RestartRequired
                    // value closes without one.
                    bool shouldReboot = wizardState.RestartRequired == RestartMode.RestartAfterComplete || wizardState.RestartRequired == RestartMode.RestartWithResume;
                    LogManager.PrxLog.WriteInfo("OnWizardRequestCancel from Finish page - notify close (shouldReboot = {0})", shouldReboot);
                    NotifyControllerRequestClose(shouldReboot, 0);
                    }
                else if (page == WizardPages.FinishWithError)
                    {
                    bool shouldReboot = wizardState.RestartRequired == RestartMode.RestartAfterComplete || wizardState.RestartRequired == RestartMode.RestartWithResume;
                    // With a stored exception, its HResult becomes the close code. Without one,
                    // the error page closes with 0.
                    if (wizardState.InstallationException != null)
                        {
                        LogManager.PrxLog.WriteInfo("OnWizardRequestCancel from FinishWithError page - notify close, errorcode = {0} (0x{0:x})", wizardState.InstallationException.HResult);
                        NotifyControllerRequestClose(shouldReboot, wizardState.InstallationException.HResult);
                        }
                    else 
                        {
                        LogManager.PrxLog.WriteInfo("OnWizardRequestCancel from FinishWithError page - notify close");
                        NotifyControllerRequestClose(shouldReboot, 0);
                        }
                    }
                else
                    {
                    LogManager.PrxLog.WriteInfo("OnWizardRequestCancel from {0} - display error page", page.ToString());
                    // On any other page the presenter cancels its own work first, and then the
                    // error page replaces it. The actual close comes from a later cancel on that
                    // page, which takes the FinishWithError branch.
                    await currentPresenter.Cancel();
                    DisplayErrorPage();
                    }
                }
            catch (Exception ex)
                {
                LogManager.PrxLog.WriteException(ex);
                wizardContainer.NotificationView.ShowError(ex);
                }
            } // OnWizardRequestCancel



        /**********************************************************************
         * DisplayWizardStep
         **********************************************************************/
        private async System.Threading.Tasks.Task DisplayWizardStep()
            {
            // Callers make sure currentWizardIndex is a valid list position before calling this.
            WizardPages wizardPage = wizardState.wizardPageOrder[currentWizardIndex];
            LogManager.PrxLog.WriteInfo("DisplayWizardStep: Index={0}, Page={1}", currentWizardIndex, wizardPage);

            // Back and Next are available only if an enabled page exists on that side. For
            // example, on the first enabled page PreviousPage returns -1 and Back is turned off.
            wizardContainer.BackEnabled = (PreviousPage(currentWizardIndex) >= 0) ? true : false;
            wizardContainer.NextEnabled = (NextPage(currentWizardIndex) >= 0) ? true : false;
            wizardContainer.CancelIsClose = false;

            // On end pages there is nowhere to go, so both buttons are turned off and Cancel is
            // shown as Close.
            if ((wizardPage == WizardPages.Finish) || (wizardPage == WizardPages.FinishWithError))
                {
                wizardContainer.CancelIsClose = true;
                wizardContainer.BackEnabled = false;
                wizardContainer.NextEnabled = false;
                }

            // The confirmation page labels Next as Remove for uninstall and as Install otherwise.
            // Every other page shows a plain Next.
            if (wizardPage == WizardPages.ReadyToInstall)
                {
                if (wizardState.InstallationMode == InstallationModeEnum.Remove)
                    {
                    wizardContainer.NextButtonType = NextButtonLabels.Remove;
                    }
                else
                    {
                    wizardContainer.NextButtonType = NextButtonLabels.Install;
                    }
                }
            else 
                {
                wizardContainer.NextButtonType = NextButtonLabels.Next;
                }
            // Navigation is blocked while the Execute or Layout page does its work.
            if ((wizardPage == WizardPages.Execute) || (wizardPage == WizardPages.Layout))
                {
                wizardContainer.NextEnabled = false;
                wizardContainer.BackEnabled = false;
                }

            /////
            // Display wizard
            currentPresenter = WizardPageGenerator.Instance.DisplayWizardPage(wizardPage);

            try
                {
                // Load wizard page
                wizardContainer.NotificationView.ShowBusyMessage("");
                // The finally block hides the busy indicator even if Load throws. The exception
                // still reaches the caller.
                await currentPresenter.Load();
            } finally
                {
                wizardContainer.NotificationView.HideBusyMessage();
                }

            // Handle 'special' Quiet mode operations.
            if (wizardState.Quiet)
                {
                // In a quiet run, Finish closes right away with the reboot flag. Every other page
                // is advanced with no Next click. The error page is not handled here because
                // DisplayErrorPage has its own quiet handling.
                if (wizardPage == WizardPages.Finish)
                    {
                    bool shouldReboot = wizardState.RestartRequired == RestartMode.RestartAfterComplete || wizardState.RestartRequired == RestartMode.RestartWithResume;
                    LogManager.PrxLog.WriteInfo("Quiet mode - reached Finish page, shouldReboot = {0}", shouldReboot);
                    NotifyControllerRequestClose(shouldReboot, 0);
                    }
                else
                    {
                    LogManager.PrxLog.WriteInfo("Quiet mode - auto advancing wizard");
                    MoveForward();
                    }
                }
            // Handle 'special' Full mode operations.
            else 
                {
                // With full UI, the Detection, Execute and Layout pages call MoveForward as soon
                // as their Load finishes, without waiting for a Next click.
                if (wizardPage == WizardPages.Detection || wizardPage == WizardPages.Execute)
                    {
                    MoveForward();
                    }
                else if (wizardPage == WizardPages.Layout)
                    {
                    MoveForward();
                    }
                }

            } // DisplayWizardStep

        /**********************************************************************
         * DisplayErrorPage
         **********************************************************************/
        private async void DisplayErrorPage()
            {
            // The error page allows no navigation; Cancel becomes Close.
            wizardContainer.BackEnabled = false;
            wizardContainer.NextEnabled = false;
            wizardContainer.CancelIsClose = true;

            /////
            // Display error page
            currentPresenter = WizardPageGenerator.Instance.DisplayWizardPage(WizardPages.FinishWithError);
            // The error page is not in wizardPageOrder. Setting -1 makes OnWizardRequestCancel
            // fall back to its FinishWithError default, makes OnMoveBackwards refuse, and makes a
            // later forward move skip the leaving rules.
            currentWizardIndex = -1;

            try
                {
                // Load wizard page
                wizardContainer.NotificationView.ShowBusyMessage("");
                await currentPresenter.Load();
            } finally
                {
                wizardContainer.NotificationView.HideBusyMessage();
                }

            // Nobody answers the error page of a quiet run: it closes with the failure's code.
            if (wizardState.Quiet)
                {
                await OnWizardRequestCancel();
                }
            } // DisplayErrorPage


        // /////////////////////////////////////////////////////////////////////////////
        //                          Bootstrapper functions
        // /////////////////////////////////////////////////////////////////////////////

        // Sets the default service user accounts, prefixed by the domain NetBIOS name or the computer name
        void SetupDefaultUsers()
            {

            // The computer name is the fallback prefix if the domain lookup below fails.
            string machineName = System.Environment.MachineName;
            LogManager.PrxLog.WriteInfo("SetupDefaultUsers: Computer name={0}", machineName);
            try
                {
                LogManager.PrxLog.WriteInfo("Checking domain");
                // Throws when the computer is not joined to a domain. The catch then keeps the
                // computer name.
                string domainName = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;
                LogManager.PrxLog.WriteInfo("In domain {0}, getting netbios name...", domainName);
                // Reads configurationNamingContext from the domain's RootDSE to find the
                // Partitions container under it.
                System.DirectoryServices.DirectoryEntry loRootDSE = new System.DirectoryServices.DirectoryEntry(string.Format("LDAP://{0}/RootDSE", domainName));
                string configurationNamingContext = loRootDSE.Properties["configurationNamingContext"][0].ToString();
                System.DirectoryServices.DirectoryEntry searchRoot = new System.DirectoryServices.DirectoryEntry("LDAP://cn=Partitions," + configurationNamingContext);
                // One-level search for the crossRef entry whose dnsRoot matches the DNS domain
                // name and which has a netBIOSName. FindOne returns null if no entry matches.
                SearchResult result = new DirectorySearcher(searchRoot)
                {
                    SearchScope = System.DirectoryServices.SearchScope.OneLevel,
                    PropertiesToLoad = { "netbiosname" },
                    Filter = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", domainName)
                }.FindOne();


                if (result != null) 
                    {
                    // From here the variable holds the NetBIOS domain name, not the computer name.
                    machineName = result.Properties["netbiosname"][0].ToString();
                    LogManager.PrxLog.WriteInfo("netbios domain name={0}", machineName);
                    }
                } catch(Exception ex)
                {
                // Any failure in the lookup is only logged, and the default accounts are still
                // built from the computer name.
                LogManager.PrxLog.WriteInfo("Exception: {0}", ex.Message);
                }

            // For example, a NetBIOS name DOM1 gives DOM1\RemoteControlConsole. The web console
            // and PIM accounts get the same default name.
            wizardState.WebConsoleUserAccount = string.Format("{0}\\RemoteControlConsole", machineName);
            wizardState.GatewayUserAccount = string.Format("{0}\\RemoteControlGateway", machineName);
            wizardState.PIMUserAccount = string.Format("{0}\\RemoteControlConsole", machineName);
            } // SetupDefaultUsers


        // Adds local package information to the state tracker.  This is used to determine local install state
        // to compare to the bundle being installed.
        void SetupPackages()
            {
            // Adds one entry per bundle package, keyed by package Id; a repeated Id overwrites the
            // earlier entry. The summary rules later look up proxypiminstaller, proxywcinstaller
            // and proxygwsinstaller by these keys.
            foreach (WixPackageProperties package in this.bootstrapperApp.PackageProperties)
                {
                LogManager.PrxLog.WriteInfo("SetupPackages: adding ID={0}, DisplayName={1}, Version={2}",
                    package.Id, package.DisplayName, package.Version);
                wizardState.PackagesInfo[package.Id] = new PackageInfo(package.Id, package.DisplayName, package.Version);
                }
            } // SetupPackages


        void SetupDefaultFQDN()
            {
            // Only the machine's own FQDN is filled in. The preferred name is left for the user to
            // enter.
            wizardState.MachineFQDN = HelperUtils.GetMachineFQDN();
            wizardState.PreferredFQDN = "";
            }


        // SetupInitialWizardPageOrder
        // Define the initial wizard pages for this run
        void SetupInitialWizardPageOrder()
            {
            LogManager.PrxLog.WriteInfo("SetupInitialWizardPageOrder: InstallationMode={0} Command.Resume={1}", 
                                   wizardState.InstallationMode, wizardState.Bootstrapper.Command.Resume);
            LogManager.PrxLog.WriteInfo("SetupInitialWizardPageOrder: HasResumeStatePersisted={0} RestartedAfterNetfxForBootstrapper={1}",
                                  wizardState.HasResumeStatePersisted, wizardState.RestartedAfterNetfxForBootstrapper);

            if (wizardState.InstallationMode == InstallationModeEnum.Layout)
                {
                // nothing other than copying files
                LogManager.PrxLog.WriteInfo("SetupInitialWizardPageOrder: Layout");
                // Layout only copies files, so the run goes straight to the Layout page and then
                // Finish.
                wizardState.wizardPageOrder = new List<WizardPages>() {
                    WizardPages.Layout,
                    WizardPages.Finish
                    };
                }
            else 
                {
                if (wizardState.InstallationMode == InstallationModeEnum.Repair)
                    {
                    // Repair is rejected during construction, before any page is shown.
                    throw new FailInstallException(new Exception("Installation Repair not supported for the Server Products installer.  Please repair the individual compoents."));
                    }
                else
                    {
                    LogManager.PrxLog.WriteInfo("SetupInitialWizardPageOrder: Detection");
                    // Detection is the initial step, then we run SetupWizardPageOrderPostDetection to edit it
                    wizardState.wizardPageOrder = new List<WizardPages>() {
                        WizardPages.Detection
                        };
                    }
                }

            // At -1 the first OnMoveForward skips the leaving rules and shows index 0.
            currentWizardIndex = -1;

            // A fresh table in which every listed page starts enabled.
            wizardState.wizardPageEnabled = new Dictionary<WizardPages, bool>();

            for (int i = 0; i < wizardState.wizardPageOrder.Count; i++)
                {
                wizardState.wizardPageEnabled[wizardState.wizardPageOrder[i]] = true;
                }

            } // SetupInitialWizardPageOrder


        // SetupWizardPageOrder
        // Setup the wizard pages to be used in this run based on modes, detection and the like
        void SetupWizardPageOrderPostDetection()
            {
            LogManager.PrxLog.WriteInfo("SetupWizardPageOrderPostDetection: InstallationMode={0} Command.Resume={1}", 
                                     wizardState.InstallationMode, wizardState.Bootstrapper.Command.Resume);
            LogManager.PrxLog.WriteInfo("SetupWizardPageOrderPostDetection: HasResumeStatePersisted={0} RestartedAfterNetfxForBootstrapper={1}",
                                     wizardState.HasResumeStatePersisted, wizardState.RestartedAfterNetfxForBootstrapper);

            // These modes have no page list after detection, so reaching this point with one of
            // them throws.
            if (wizardState.InstallationMode == InstallationModeEnum.Layout ||
                wizardState.InstallationMode == InstallationModeEnum.Repair ||
                wizardState.InstallationMode == InstallationModeEnum.ContinueInstallation)
                {
                // cant happen
                throw new Exception("Fatal error in SetupWizardPageOrderPostDetection");
                }
            else if (wizardState.InstallationMode == InstallationModeEnum.Remove)
                {
                // no choice in remove mode
                LogManager.PrxLog.WriteInfo("SetupWizardPageOrderPostDetection: Remove");
                // Remove has only confirm, run and finish.
                wizardState.wizardPageOrder = new List<WizardPages>() {
                    WizardPages.ReadyToInstall,
                    WizardPages.Execute,
                    WizardPages.Finish
                };
                }
            else if (wizardState.InstallationMode == InstallationModeEnum.ModifyExistingInstallation && 
                     wizardState.Bootstrapper.Command.Resume == ResumeType.RebootPending &&
                     wizardState.HasResumeStatePersisted)
                {
                // we're running after a forced reboot that requires state persisted earlier
                LogManager.PrxLog.WriteInfo("SetupWizardPageOrderPostDetection: Resuming");
                wizardState.wizardPageOrder = new List<WizardPages>() {
                    WizardPages.ReadyToInstall,
                    WizardPages.Execute,
                    WizardPages.Finish
                };
                }
            else if (wizardState.InstallationMode == InstallationModeEnum.ModifyExistingInstallation)
                {
                // all pages and wizard logic where modifiying existing installation
                LogManager.PrxLog.WriteInfo("SetupWizardPageOrderPostDetection: ModifyExistingInstallation");
                // The modify list has no IntallationMode page and no PreferredFQDNEntry page, so
                // the summary rule that enables PreferredFQDNEntry has no effect here.
                // DatabaseParamsAdmin comes before the summary.
                wizardState.wizardPageOrder = new List<WizardPages>() {
                    WizardPages.DatabaseParamsAdmin,
                    WizardPages.ExistingInstallationSummary,
                    WizardPages.LicenseAgreement,
                    WizardPages.UpgradeAzureADWarningEntry,
                    WizardPages.PIMUserEntry,
                    WizardPages.WebConsoleUserEntry,
                    WizardPages.GatewayUserEntry,
                    WizardPages.DatabaseParamsService,
                    WizardPages.GatewayLicenseEntry,
                    WizardPages.PortSelectionEntry,
                    WizardPages.CertificateSelection,
                    WizardPages.OnDemandApplicationConfiguration,
                    WizardPages.DatabaseUpgrade,
                    WizardPages.ReadyToInstall,
                    WizardPages.Execute,
                    WizardPages.Finish
                };
                }
            else
                {
                // all the steps for new & join are the same, the wizard logic will drop the ones that do not apply dynamically
                LogManager.PrxLog.WriteInfo("SetupWizardPageOrder: NewQuick/NewDatabaseOnly/ContinueInstallation");
                LogManager.PrxLog.WriteInfo("==> Command.Resume={0}, HasResumeStatePersisted={1}", wizardState.Bootstrapper.Command.Resume, wizardState.HasResumeStatePersisted);
                // The same resume shortcut applies to new installs after a pending reboot with
                // persisted state.
                if (wizardState.Bootstrapper.Command.Resume == ResumeType.RebootPending &&
                     wizardState.HasResumeStatePersisted)
                    {
                    // we're running after a forced reboot that requires state persisted earlier
                    wizardState.wizardPageOrder = new List<WizardPages>() {
                        WizardPages.ReadyToInstall,
                        WizardPages.Execute,
                        WizardPages.Finish
                    };
                    }
                else
                    {
                    // this is everything
                    wizardState.wizardPageOrder = new List<WizardPages>() {
                        WizardPages.IntallationMode,
                        WizardPages.DatabaseParamsAdmin,
                        WizardPages.ExistingInstallationSummary,
                        WizardPages.LicenseAgreement,
                        WizardPages.UpgradeAzureADWarningEntry,
                        WizardPages.PIMUserEntry,
                        WizardPages.WebConsoleUserEntry,
                        WizardPages.GatewayUserEntry,
                        WizardPages.DatabaseParamsService,
                        WizardPages.GatewayLicenseEntry,
                        WizardPages.PreferredFQDNEntry,
                        WizardPages.PortSelectionEntry,
                        WizardPages.CertificateSelection,
                        WizardPages.OnDemandApplicationConfiguration,
                        WizardPages.DatabaseUpgrade,
                        WizardPages.ReadyToInstall,
                        WizardPages.Execute,
                        WizardPages.Finish
                    };

                    }

                }

            // Reset so the caller's following NextPage(-1) starts at the first enabled page of
            // this new list.
            currentWizardIndex = -1;

            // The table is rebuilt from scratch, so every enabled flag set before detection is
            // discarded.
            wizardState.wizardPageEnabled = new Dictionary<WizardPages, bool>();

            for (int i = 0; i < wizardState.wizardPageOrder.Count; i++)
                {
                // Enable the pages in the list....
                if (wizardState.wizardPageOrder[i] == WizardPages.DatabaseUpgrade)
                    {
                    // This will be enabled automatically by the wizard logic if the database is not up to date.
                    wizardState.wizardPageEnabled[wizardState.wizardPageOrder[i]] = false;
                    }
                else
                    {
                    wizardState.wizardPageEnabled[wizardState.wizardPageOrder[i]] = true;
                    }
                }

            } // SetupWizardPageOrder
        } // class BootstrapperWizardController

    } // namespace ProxyInstallerWizardUI
