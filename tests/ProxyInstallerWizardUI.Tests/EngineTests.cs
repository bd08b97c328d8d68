using System;
using System.IO;
using System.Linq;
using ProxyHelperManaged;
using ProxyInstallerWizardUI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

/// <summary>
/// The pages that drive the engine: detection, the plan shown before installing, execution and
/// layout.
/// </summary>
public class EngineTests
{
    static Exception Failure(System.Threading.Tasks.Task task)
    {
        return Record.Exception(() => task.GetAwaiter().GetResult());
    }

    [Fact]
    public void DetectionRecordsInstalledVersionsAndChoosesModify()
    {
        string bundle = Bundle.Copy("proxywcinstaller.InstalledVersion", "11.0.4766.0");
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            model.InstallationMode = InstallationModeEnum.NewQuick;
            new DetectionPresenter(new ProgressView(), new RecordingNotificationView(), model).Load().Wait();

            Assert.Equal(new Version(11, 0, 4766, 0), model.PackagesInfo["proxywcinstaller"].InstalledVersion);
            Assert.Equal(RelatedOperation.MajorUpgrade, model.PackagesInfo["proxywcinstaller"].RelatedPackageOperation);
            Assert.Null(model.PackagesInfo["proxygwsinstaller"].InstalledVersion);
            Assert.Equal(InstallationModeEnum.ModifyExistingInstallation, model.InstallationMode);
            Assert.Equal("", application.Engine.GetVariableString("WCOSFEATURESPRESENT"));
        }, bundle);
    }

    [Fact]
    public void DetectionRefusesAGatewayBeforeVersion10()
    {
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            Exception failure = Failure(new DetectionPresenter(null, new RecordingNotificationView(), model).Load());

            Assert.IsType<FailInstallException>(failure);
            Assert.Contains("Gateway Server version 9.5.0 is installed on this computer and cannot be upgraded", failure.Message);
        }, Bundle.Copy("proxygwsinstaller.InstalledVersion", "9.5.0.0"));
    }

    [Fact]
    public void ReadyToInstallShowsThePlanOfAQuickInstallAndOfARemoval()
    {
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            model.InstallationMode = InstallationModeEnum.NewQuick;
            InstallationSummaryView view = new InstallationSummaryView();
            new ReadyToInstallPresenter(view, new RecordingNotificationView(), model).Load().Wait();

            Assert.Contains(view.PackageRows, r => r.SequenceEqual(new[] { "Gateway Server", "", "Install", "11.1.5196.0" }));
            Assert.Contains(view.PackageRows, r => r[0] == "Microsoft SQL Server 2019 Express" && r[2] == "Install");
            Assert.Contains(view.PackageRows, r => r[0] == ".NET Framework 4.8" && r[2] == "None");
            Assert.True(model.isSql2019beingInstalled);
        }, Bundle.Copy());

        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            model.InstallationMode = InstallationModeEnum.Remove;
            InstallationSummaryView view = new InstallationSummaryView();
            new ReadyToInstallPresenter(view, new RecordingNotificationView(), model).Load().Wait();

            Assert.Contains(view.PackageRows, r => r[0] == "Gateway Server" && r[2] == "Remove");
            Assert.Contains(view.PackageRows, r => r[0] == ".NET Framework 4.8" && r[2] == "None");
        }, Bundle.Copy("proxygwsinstaller.InstalledVersion", "11.1.5196.0"), "-uninstall");
    }

    [Fact]
    public void ExecuteSetsTheBundleVariablesAndInstallsThePlannedPackages()
    {
        string bundle = Bundle.Copy();
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            model.InstallationMode = InstallationModeEnum.NewQuick;
            model.SqlAdmin = new ProxyDbHelper.SqlConnectionParameters(".\\SQLEXPRESS", "RemoteControlGatewayDb");
            model.GatewayUserAccount = "CORP\\gateway";
            model.GatewayUserIsSet = true;
            new ReadyToInstallPresenter(new InstallationSummaryView(), new RecordingNotificationView(), model).Load().Wait();
            new ExecutePresenter(new ProgressView(), new RecordingNotificationView(), model).Load().Wait();

            Assert.Equal("CORP\\gateway", application.Engine.GetVariableString("GWSACCOUNTNAME"));
            Assert.Equal("1", application.Engine.GetVariableString("GWSSSLDISABLE"));
            Assert.Equal("443", application.Engine.GetVariableString("PROXY_IIS_WEBSITE_PORTS"));
            var context = new InstallUtil().DecodeBundleContext(application.Engine.GetVariableString("PROXYDBINSTALLERCONTEXT"));
            Assert.Equal(".\\SQLEXPRESS", context["PROXY_SQLSERVER_SERVER"]);
            Assert.Equal("{0E0F96AC-80DE-4400-A40C-429D63293651}", context["PROXY_REMOVE_ODBCDRIVER17"]);
            Assert.Equal(0, application.ExitCode);
            Assert.Equal(15, model.SqlVersionNumber.Major);
        }, bundle);

        Assert.Equal("11.1.5196.0", Bundle.Installed(bundle, "proxygwsinstaller"));
        Assert.Equal("15.0.4430.1", Bundle.Installed(bundle, "sqlexpresscleaninstall"));
        Assert.Null(Bundle.Installed(bundle, "sqlexpressupgradeinstall"));

        // The next run of the registered bundle resumes with the choices saved before the apply.
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            new DetectionPresenter(null, new RecordingNotificationView(), model).Load().Wait();

            Assert.Equal(ResumeType.Arp, application.Command.Resume);
            Assert.Equal("CORP\\gateway", model.GatewayUserAccount);
            Assert.Equal(".\\SQLEXPRESS", model.SqlAdmin.SqlServerAndInstance);
            Assert.Equal(InstallationModeEnum.ModifyExistingInstallation, model.InstallationMode);
        }, bundle);
    }

    [Fact]
    public void ExecuteReportsAPackageThatFails()
    {
        string bundle = Bundle.Copy("proxygwsinstaller.ExecuteStatus", "1603");
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            model.InstallationMode = InstallationModeEnum.NewQuick;
            RecordingNotificationView notifications = new RecordingNotificationView();
            new ReadyToInstallPresenter(new InstallationSummaryView(), notifications, model).Load().Wait();
            Exception failure = Failure(new ExecutePresenter(new ProgressView(), notifications, model).Load());

            Assert.IsType<FailInstallException>(failure);
            Assert.Equal("An error occurred while trying to install the package 'Gateway Server'.", failure.Message);
            Assert.Contains(notifications.Errors, e => e.StartsWith("Package proxygwsinstaller reported an error"));
            Assert.NotEqual(0, application.ExitCode);
        }, bundle);

        Assert.Null(Bundle.Installed(bundle, "proxygwsinstaller"));
        Assert.Equal("11.1.5196.0", Bundle.Installed(bundle, "proxywcinstaller"));
    }

    [Fact]
    public void LayoutCopiesTheBundleAndTheCertificateWizardOrFailsWithoutIt()
    {
        string bundle = Bundle.Copy();
        string layout = Path.Combine(Path.GetDirectoryName(bundle), "layout");
        Bundle.Run(application =>
        {
            ProxyGWSBundleWizardStateModel model = Bundle.Model(application);
            model.InstallationMode = InstallationModeEnum.Layout;
            Exception failure = Failure(new LayoutPresenter(new ProgressView(), new RecordingNotificationView(), model).Load());

            Assert.Equal("Failed to copy Bootstrapper's utility files.", failure.Message);

            File.WriteAllText(Path.Combine(Path.GetDirectoryName(bundle), "ServerCertificateWizard.exe"), "wizard");
            new LayoutPresenter(new ProgressView(), new RecordingNotificationView(), model).Load().Wait();
        }, bundle, "-layout", layout);

        Assert.True(File.Exists(Path.Combine(layout, "Bundle.xml")));
        Assert.Equal("wizard", File.ReadAllText(Path.Combine(layout, "ServerCertificateWizard.exe")));
    }
}
