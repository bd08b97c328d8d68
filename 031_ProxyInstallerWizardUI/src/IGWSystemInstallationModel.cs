using System;
using System.Collections.Generic;
using WixToolset.BootstrapperApplicationApi;
using ProxyDbHelper;

namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for the core wizard model.
  /// </summary>
  public interface IGWSystemInstallationModel : IWizardModel
  {
    // Bootstrapper and Bundle information
    /// <summary>
    /// Gets the Bootstrapper interface.
    /// </summary>
    IBootstrapperWrapper Bootstrapper { get; }

    /// <summary>
    /// The installation package Info
    /// Pass this list directly off to the detect processing code, which will contstruct
    /// a list of all the processors that will participate in the wizard steps.
    /// </summary>
    Dictionary<string, PackageInfo> PackagesInfo { get; set; }

    /// <summary>
    /// gets the description unless the manifest didn't specify one in which case the id is returned
    /// </summary>
    /// <param name="PackageId"></param>
    /// <returns></returns>
    string GetBestPackageDescription(string PackageId);


    /// <summary>
    /// Stored as strings, not flags, so they can pass through as bundle variables.
    /// </summary>
    string Upgradev10tov11 { get; set; }

    string UninstallDriver17 { get; set; }
    string UninstallOleDbDriver { get; set; }

    /// <summary>
    /// Encapsulates the list of what's there. PackageId to PackageInfo structures
    /// </summary>
    Dictionary<string, LocallyInstalledProxyPackageInfo> LocallyInstalledProxyPackages { get; set; }
    /// <summary>
    /// When true the wizard runs without user interaction, so views may not be shown.
    /// </summary>
    bool Quiet { get; set; }

    /// <summary>
    /// Method used by IDetect package to specify what needs to be done for each package.
    /// This may be based on custom per package logic, user input, or other parameters.
    /// </summary>
    void ProcessPackagePlan(string PackageId, ref RequestState PlannedState);

    /// <summary>
    /// Version of the Proxy database that was found in the DB server, 0 if none
    /// </summary>
    int DetectedDatabaseSchemaVersion { get; set; }

    /// <summary>
    /// Local install request per package, mirrored from the existing installation summary page.
    /// </summary>
    UserRequestState UserRequestedLocalGWSInstall { get; set; }
    UserRequestState UserRequestedLocalWCInstall { get; set; }
    UserRequestState UserRequestedLocalPIMInstall { get; set; }
    UserRequestState UserRequestedLocalWEBAPPSInstall { get; set; }

    // Flag set by Apply commands that indicates a restart is required to continue.
    RestartMode RestartRequired { get; set; }

    /// <summary>
    /// True if resume state was detected.
    /// </summary>
    bool HasResumeStatePersisted { get; }

    /// <summary>
    /// True if we restarted after the install of netfx
    /// </summary>
    bool RestartedAfterNetfxForBootstrapper { get; }

    /// <summary>
    /// Two separate connections: one with admin rights for setup, one for the running services.
    /// </summary>
    ProxyDbHelper.SqlConnectionParameters SqlAdmin { get; set; }
    ProxyDbHelper.SqlConnectionParameters SqlService { get; set; }
    /// <summary>
    /// When true the database connection chosen earlier may not be changed on later pages.
    /// </summary>
    bool DisallowDbChange { get; set; }


    /// <summary>
    /// Each account pairs with an IsSet flag so an empty password is told apart from one not yet
    /// entered.
    /// </summary>
    string WebConsoleUserAccount { get; set; }
    string WebConsoleUserPassword { get; set; }
    bool WebConsoleUserIsSet { get; set; }

    string GatewayUserAccount { get; set; }
    string GatewayUserPassword { get; set; }
    bool GatewayUserIsSet { get; set; }

    string PIMUserAccount { get; set; }
    string PIMUserPassword { get; set; }
    bool PIMUserIsSet { get; set; }


    /// <summary>
    /// Several keys may be entered; the trial flag is an alternative to entering any.
    /// </summary>
    List<string> GatewayLicenseKeys { get; set; }
    bool isTrialLicenseSelected { get; set; }

    bool licenseAgreementAccepted { get; set; }


    /// <summary>
    /// Name found for this machine; PreferredFQDN is the name the user picks and may differ.
    /// </summary>
    string MachineFQDN { get; set; }
    string PreferredFQDN { get; set; }
    string CertificateThumbprint { get; set; }

    /// <summary>
    /// A ushort keeps the gateway port in the valid 0 to 65535 range; website ports are held as
    /// long values.
    /// </summary>
    ushort GatewaySSLProtocolPort { get; set; }
    List<long> WebSitePorts { get; set; }

    // New in 10.4, Feature GUI
    OnDemandApplicationAccessType OnDemandApplicationAccess { get; set; }

    string SecretCertThumbprint { get; set; }

    /// <summary>
    /// Runs asynchronously; exceptions are caught there, not in detection.
    /// </summary>
    void PreflightServiceDbAccess();  // Async, EA catches exceptions, detect does not.
    /// <summary>
    /// Runs synchronously during detection; the flag forces the database to be contacted even when
    /// data is already loaded.
    /// </summary>
    FarmDbInfo PreLoadDbData(bool bForceTouchDatabase, ProxyDbHelper.SqlConnectionParameters sqlParms);  // Sync, Detect calls this.

    void EvaluateSQLInformationForPlanning(ProxyDbHelper.SqlConnectionParameters sqlParms);

    List<string> LocalSQLInstanceNames { get; set; }

    /// <summary>
    /// Lowest version this bundle accepts as a base.
    /// </summary>
    Version VersionMin { get; }

    bool requireupgradeSqlExpressInstallation { get; set; }
    bool upgradeSqlExpressInstallation { get; set; }
    bool isSql2019beingInstalled { get; set; }

    /// <summary>
    /// Page order plus a per-page enabled map; the wizard steps through the order and skips
    /// disabled pages.
    /// </summary>
    List<WizardPages> wizardPageOrder { get; }
    Dictionary<WizardPages, bool> wizardPageEnabled { get; }
    InstallationModeEnum InstallationMode { get; set; }
    bool InstallSqlExpress { get; set; }
    /// <summary>
    /// Database install mode, kept apart from the overall installation mode.
    /// </summary>
    FarmDbInstallationModeEnum FarmDbInstallationMode { get; set; }

    //10.6.0.1925 - added to provide user info for the tasks list.
    //10.6.0.1959 - Update format to replace platform with x64 and x86
    string SqlVersionDescription { get; set; }

    //10.6.0.1959 - track the version for logic determining if upgrades are required.
    Version SqlVersionNumber { get; set; }
  }
}
