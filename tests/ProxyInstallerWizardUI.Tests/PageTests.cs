using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using CERTENROLLLib;
using ProxyDbHelper;
using ProxyInstallerWizardUI;
using PrxCertificateLib;
using Xunit;

/// <summary>
/// The pages the user fills in: each presenter with its view, given good input and one mistake
/// it checks.
/// </summary>
public class PageTests
{
    readonly RecordingNotificationView notifications = new RecordingNotificationView();

    /// <summary>
    /// Runs the step away from this thread, whose Windows Forms context nobody pumps while the
    /// test waits.
    /// </summary>
    static void Do(Func<Task> step)
    {
        Task.Run(step).GetAwaiter().GetResult();
    }

    static string Failure(Func<Task> step)
    {
        return Record.Exception(() => Do(step))?.Message;
    }

    /// <summary>
    /// Runs the body with a model over the bundle; the engine runs with the given command line.
    /// </summary>
    static void WithModel(Action<ProxyGWSBundleWizardStateModel> body, params string[] commandLine)
    {
        Bundle.Run(application => body(Bundle.Model(application)), new[] { Bundle.Copy() }.Concat(commandLine).ToArray());
    }

    [Fact]
    public void InstallationModeOffersQuickInstallOrOnlyANewDatabaseOnAnUnsupportedSystem()
    {
        WithModel(model =>
        {
            model.InstallationMode = InstallationModeEnum.NewQuick;
            InstallationModeSelectionView view = new InstallationModeSelectionView();
            InstallationModeSelectionPresenter presenter = new InstallationModeSelectionPresenter(view, notifications, model);
            Do(presenter.Load);
            Do(presenter.Validate);
            Do(presenter.SaveState);

            Assert.Equal(InstallationModeEnum.NewQuick, model.InstallationMode);
            Assert.True(model.InstallSqlExpress);
        }, "PROXYTESTSKIPFEATURES=OSVersion,PreviousVersions");

        // This machine is not 64-bit Windows 10 or later.
        WithModel(model =>
        {
            model.InstallationMode = InstallationModeEnum.NewQuick;
            InstallationModeSelectionPresenter presenter = new InstallationModeSelectionPresenter(new InstallationModeSelectionView(), notifications, model);
            Do(presenter.Load);
            Do(presenter.SaveState);

            Assert.Equal(InstallationModeEnum.NewDatabaseOnly, model.InstallationMode);
        });
    }

    [Fact]
    public void AdministratorDatabasePageNeedsADatabaseName()
    {
        WithModel(model =>
        {
            model.InstallationMode = InstallationModeEnum.NewQuick;
            DatabaseParamsAdminWizardView view = new DatabaseParamsAdminWizardView();
            DatabaseparamsPresenter presenter = new DatabaseparamsPresenter(view, notifications, model, true);
            Do(presenter.Load);

            Assert.Equal(".\\SQLEXPRESS", view.SQLServerAndInstance);
            Assert.Equal("RemoteControlGatewayDb", view.SQLDatabase);

            view.SQLDatabase = " ";
            Assert.Equal("Database entry cannot be blank", Failure(presenter.Validate));

            // With a name, the new farm's database is checked on the server: here the
            // attempt to connect fails.
            view.SQLDatabase = "RemoteControlGatewayDb";
            Assert.NotNull(Failure(presenter.Validate));
            Assert.NotEqual("Database entry cannot be blank", Failure(presenter.Validate));
        });
    }

    [Fact]
    public void ServiceDatabasePageTakesWindowsLoginOnThisMachineAndNeedsANameForASqlLogin()
    {
        WithModel(model =>
        {
            model.SqlAdmin = new SqlConnectionParameters(".\\SQLEXPRESS", "RemoteControlGatewayDb");
            model.SqlService = new SqlConnectionParameters(".\\SQLEXPRESS", "RemoteControlGatewayDb");
            DatabaseParamsServiceWizardView view = new DatabaseParamsServiceWizardView();
            DatabaseparamsPresenter presenter = new DatabaseparamsPresenter(view, notifications, model, false);
            Do(presenter.Load);
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.Equal(SqlAuthenticationType.Windows, model.SqlService.authType);

            view.AuthenticationType = SqlAuthenticationType.SQL;
            Assert.Equal("Username cannot be blank for this authentication type", Failure(presenter.Validate));
        });
    }

    [Fact]
    public void InstalledComponentsPageNeedsTheFarmDatabaseAndPassesTheChoicesOn()
    {
        WithModel(model =>
        {
            ExistingInstallationSummaryView view = new ExistingInstallationSummaryView();
            ExistingInstallationSummaryPresenter presenter = new ExistingInstallationSummaryPresenter(view, notifications, model);
            Assert.Equal("Invalid database configuration found in registry", Failure(presenter.Load));

            view.GWSComponent = new EISVComponentInfo2 { AllowedOperations = { UserRequestState.Upgrade, UserRequestState.LeaveAlone }, SelectedOperation = UserRequestState.Upgrade };
            view.WCComponent = new EISVComponentInfo2 { AllowedOperations = { UserRequestState.Install, UserRequestState.LeaveAlone } };
            view.WCLocalInstallRequested = UserRequestState.Install;
            Do(presenter.Validate);

            Assert.Equal(UserRequestState.Upgrade, model.UserRequestedLocalGWSInstall);
            Assert.Equal(UserRequestState.Install, model.UserRequestedLocalWCInstall);
            Assert.Equal(UserRequestState.LeaveAlone, model.UserRequestedLocalPIMInstall);
        });
    }

    [Fact]
    public void InstalledComponentsPageCanBeCancelledAfterTheFarmDatabaseFailed()
    {
        WithModel(model =>
        {
            model.SqlAdmin = new SqlConnectionParameters("127.0.0.1", "RemoteControlGatewayDb");
            ExistingInstallationSummaryPresenter presenter = new ExistingInstallationSummaryPresenter(new ExistingInstallationSummaryView(), notifications, model);
            Assert.NotNull(Failure(presenter.Load));

            Assert.True(presenter.Cancel().Wait(TimeSpan.FromSeconds(10)));
        });
    }

    [Fact]
    public void LicenseAgreementMustBeAccepted()
    {
        WithModel(model =>
        {
            LicenseAgreementView view = new LicenseAgreementView(notifications);
            LicenseAgreementPresenter presenter = new LicenseAgreementPresenter(view, notifications, model);
            Assert.Equal("You must accept the license agreement in order to continue.", Failure(presenter.Validate));

            view.licenseAgreementAccepted = true;
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.True(model.licenseAgreementAccepted);
        });
    }

    [Fact]
    public void AzureADChangeMustBeAcknowledged()
    {
        WithModel(model =>
        {
            UpgradeAzureADWarningView view = new UpgradeAzureADWarningView();
            UpgradeAzureADWarningPresenter presenter = new UpgradeAzureADWarningPresenter(view, notifications, model);
            Assert.StartsWith("You must indicate that you understand", Failure(presenter.Validate));

            view.upgradeAccepted = true;
            Do(presenter.Validate);
        });
    }

    [Fact]
    public void GatewayAccountIsCheckedAndBorrowsTheConsolePasswordOfTheSameAccount()
    {
        WithModel(model =>
        {
            model.GatewayUserAccount = model.WebConsoleUserAccount = "CORP\\services";
            model.WebConsoleUserPassword = "secret";
            model.WebConsoleUserIsSet = true;
            WindowsUserEntryView view = new WindowsUserEntryView();
            GatewayUserEntryPresenter presenter = new GatewayUserEntryPresenter(view, notifications, model);
            Assert.Equal("secret", view.Password);
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.True(model.GatewayUserIsSet);

            view.Username = "services";
            Assert.Equal("'services' is not an account name; enter it as DOMAIN\\user or user@domain.", Failure(presenter.Validate));
        });
    }

    [Fact]
    public void WebConsoleAccountIsCheckedAndBorrowsTheAuthenticationManagerPassword()
    {
        WithModel(model =>
        {
            model.WebConsoleUserAccount = model.PIMUserAccount = "CORP\\services";
            model.PIMUserPassword = "secret";
            model.PIMUserIsSet = true;
            WindowsUserEntryView view = new WindowsUserEntryView();
            WebConsoleUserEntryPresenter presenter = new WebConsoleUserEntryPresenter(view, notifications, model);
            Assert.Equal("secret", view.Password);
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.True(model.WebConsoleUserIsSet);

            view.Username = "";
            Assert.StartsWith("'' is not an account name", Failure(presenter.Validate));
        });
    }

    [Fact]
    public void AuthenticationManagerAccountIsCheckedAndBorrowsTheGatewayPassword()
    {
        WithModel(model =>
        {
            model.PIMUserAccount = model.GatewayUserAccount = "services@corp.example";
            model.GatewayUserPassword = "secret";
            model.GatewayUserIsSet = true;
            WindowsUserEntryView view = new WindowsUserEntryView();
            PIMUserEntryPresenter presenter = new PIMUserEntryPresenter(view, notifications, model);
            Assert.Equal("secret", view.Password);
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.Equal("services@corp.example", model.PIMUserAccount);

            view.Username = "CORP\\";
            Assert.StartsWith("'CORP\\' is not an account name", Failure(presenter.Validate));
        });
    }

    [Fact]
    public void GatewayLicenceKeysAndTrialAreRefusedByTheLicenceValidator()
    {
        WithModel(model =>
        {
            Assert.Empty(model.GatewayLicenseKeys);
            model.GatewayLicenseKeys = new List<string> { "ABCDE-12345-FGHIJ-67890" };
            GatewayLicenseEntryView view = new GatewayLicenseEntryView(notifications);
            GatewayLicenseEntryPresenter presenter = new GatewayLicenseEntryPresenter(view, notifications, model);
            Assert.Equal("License(s) are not sufficient to install product.", Failure(presenter.Validate));

            view.LicenseKeys = new List<string>();
            view.isTrialInstall = true;
            Assert.Equal("Trial installation is not allowed; your trial period on this machine is expired.", Failure(presenter.Validate));
            Do(presenter.SaveState);
            Assert.True(model.isTrialLicenseSelected);

            string key = "ABCDE-12345-FGHIJ-67890";
            Assert.False(ProxyWixHelperGlue.License_ValidateOneLicenseReformat(ref key));
        });
    }

    [Fact]
    public void PreferredNameMustResolve()
    {
        WithModel(model =>
        {
            model.MachineFQDN = "vm.corp.example";
            PreferredFQDNEntryView view = new PreferredFQDNEntryView();
            PreferredFQDNPresenter presenter = new PreferredFQDNPresenter(view, notifications, model);
            Assert.Equal("vm.corp.example", view.FQDN);

            view.FQDN = "nosuchhost.invalid";
            Assert.IsType<ValidationSilentFailException>(Record.Exception(() => Do(presenter.Validate)));
            Assert.StartsWith("The specified name could not be resolved.", notifications.Errors.Single());

            view.FQDN = "127.0.0.1";
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.Equal("127.0.0.1", model.PreferredFQDN);
        });
    }

    [Fact]
    public void PortsOfTheGatewayAndTheWebSiteMustDiffer()
    {
        WithModel(model =>
        {
            model.InstallationMode = InstallationModeEnum.NewQuick;
            model.GatewaySSLProtocolPort = 8443;
            model.WebSitePorts = new List<long> { 443, 8080 };
            PortSelectionEntryView view = new PortSelectionEntryView(notifications);
            PortSelectionEntryPresenter presenter = new PortSelectionEntryPresenter(view, notifications, model);
            Do(presenter.Load);
            Do(presenter.Validate);
            Do(presenter.SaveState);
            Assert.Equal(new List<long> { 443, 8080 }, model.WebSitePorts);

            view.GatewaySSLPort = 443;
            Assert.Equal("The same port cannot be used by both the Gateway and the Web Site.", Failure(presenter.Validate));
        });
    }

    [Fact]
    public void CertificateForThePreferredNameIsSelectedAndNeeded()
    {
        string fqdn = "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.com";
        WithModel(model =>
        {
            model.PreferredFQDN = fqdn;
            CertificateSelectionView view = new CertificateSelectionView();
            CertificateSelectionPresenter presenter = new CertificateSelectionPresenter(view, notifications, model);
            Do(presenter.Load);
            Assert.Equal("A certificate must be selected to continue.", Failure(presenter.Validate));

            CX500DistinguishedName subject = new CX500DistinguishedName();
            subject.Encode("CN=" + fqdn);
            string thumbprint = new CertificateUtils().CreateSelfSignedCertificate(subject, new List<string> { fqdn }, "Proxy test certificate", false);
            try
            {
                // Validate also wants the private key, which the machine's store keeps with it.
                Do(presenter.Load);
                Do(presenter.Validate);
                Do(presenter.SaveState);
                Assert.Equal(thumbprint.ToLower(), model.CertificateThumbprint);
                Assert.Equal(OnDemandApplicationAccessType.Disabled, model.OnDemandApplicationAccess);
            }
            finally
            {
                RemoveCertificate(thumbprint);
            }
        });
    }

    [Fact]
    public void SecretCertificateMustBeInTheMachineStore()
    {
        string fqdn = "s" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.com";
        WithModel(model =>
        {
            SecretCertificateEntryView view = new SecretCertificateEntryView();
            SecretCertificatePresenter presenter = new SecretCertificatePresenter(view, notifications, model);
            Assert.Equal("No certificate is selected; please import or create one.", Failure(presenter.Validate));

            view.SecretCertThumbprint = "00112233445566778899AABBCCDDEEFF00112233";
            Assert.StartsWith("Certificate is not present in local machine store", Failure(presenter.Validate));

            CX500DistinguishedName subject = new CX500DistinguishedName();
            subject.Encode("CN=" + fqdn);
            string thumbprint = new CertificateUtils().CreateSelfSignedCertificate(subject, new List<string> { fqdn }, "Proxy test certificate", false);
            try
            {
                view.SecretCertThumbprint = thumbprint;
                Do(presenter.Validate);
                Do(presenter.SaveState);
                Assert.Equal(thumbprint, model.SecretCertThumbprint);
            }
            finally
            {
                RemoveCertificate(thumbprint);
            }
        });
    }

    static void RemoveCertificate(string thumbprint)
    {
        using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                store.Remove(certificate);
        }
    }

    [Fact]
    public void OnDemandAccessChoiceGoesBackToTheModel()
    {
        WithModel(model =>
        {
            model.OnDemandApplicationAccess = OnDemandApplicationAccessType.Local;
            OnDemandApplicationConfigurationView view = new OnDemandApplicationConfigurationView();
            OnDemandApplicationConfigurationPresenter presenter = new OnDemandApplicationConfigurationPresenter(view, notifications, model);
            Do(presenter.Load);
            Assert.Equal(OnDemandApplicationAccessType.Local, view.OnDemandApplicationAccess);

            view.OnDemandApplicationAccess = OnDemandApplicationAccessType.Products;
            Do(presenter.SaveState);
            Assert.Equal(OnDemandApplicationAccessType.DefaultHosting, model.OnDemandApplicationAccess);
        });
    }

    [Fact]
    public void DeclinedSqlExpressUpgradeIsNotInstalledUnlessRequired()
    {
        WithModel(model =>
        {
            model.isSql2019beingInstalled = true;
            DatabaseUpgradeWizardView view = new DatabaseUpgradeWizardView();
            DatabaseUpgradePresenter presenter = new DatabaseUpgradePresenter(view, notifications, model);
            view.UpgradeSQLExpressInstance = false;
            Do(presenter.SaveState);
            Assert.False(model.upgradeSqlExpressInstallation);
            Assert.False(model.isSql2019beingInstalled);

            model.requireupgradeSqlExpressInstallation = true;
            presenter = new DatabaseUpgradePresenter(view, notifications, model);
            view.UpgradeSQLExpressInstance = false;
            Do(presenter.SaveState);
            Assert.True(model.upgradeSqlExpressInstallation);
        });
    }

    [Fact]
    public void FinishPagesTellOfARestartAndOfTheFailureWithItsCauses()
    {
        WithModel(model =>
        {
            model.InstallationMode = InstallationModeEnum.NewQuick;
            model.RestartRequired = RestartMode.RestartAfterComplete;
            FinishView finish = new FinishView();
            Do(new FinishPresenter(finish, notifications, model).Load);
            Assert.StartsWith("The installation completed successfully. Restart the computer to finish.", finish.Message);

            model.InstallationException = new FailInstallException(new Exception("Package failed.", new Exception("Error 1603")));
            FinishWithErrorView error = new FinishWithErrorView();
            Do(new FinishWithErrorsPresenter(error, notifications, model).Load);
            Assert.Equal("The installation failed:", error.Heading);
            Assert.Equal("Package failed." + Environment.NewLine + Environment.NewLine + "Error 1603", error.ErrorMessage);
        });
    }
}
