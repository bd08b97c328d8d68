using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProxyDbHelper;
using WixToolset.BootstrapperApplicationApi;
using static Proxy.Log.LogManager;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Everything the wizard's pages find out and choose, shared by all of them, and the per-package
    /// decisions the engine asks for when it plans.
    /// </summary>
    public class ProxyGWSBundleWizardStateModel : IGWSystemInstallationModel
    {
        private FarmDbInfo preloadedFarmDb;

        public ProxyGWSBundleWizardStateModel(IBootstrapperWrapper Bootstrapper)
        {
            this.Bootstrapper = Bootstrapper;
        }

        public IBootstrapperWrapper Bootstrapper { get; }
        public bool WizardWasCanceled { get; set; }
        public Exception InstallationException { get; set; }

        public Dictionary<string, PackageInfo> PackagesInfo { get; set; } = new Dictionary<string, PackageInfo>();
        public Dictionary<string, LocallyInstalledProxyPackageInfo> LocallyInstalledProxyPackages { get; set; } = new Dictionary<string, LocallyInstalledProxyPackageInfo>();
        public string Upgradev10tov11 { get; set; }
        public string UninstallDriver17 { get; set; }
        public string UninstallOleDbDriver { get; set; }
        public bool Quiet { get; set; }
        public int DetectedDatabaseSchemaVersion { get; set; }

        public UserRequestState UserRequestedLocalGWSInstall { get; set; }
        public UserRequestState UserRequestedLocalWCInstall { get; set; }
        public UserRequestState UserRequestedLocalPIMInstall { get; set; }
        public UserRequestState UserRequestedLocalWEBAPPSInstall { get; set; }
        public RestartMode RestartRequired { get; set; }

        /// <summary>
        /// The wizard's choices saved before an apply, which the engine keeps for a later run.
        /// </summary>
        public bool HasResumeStatePersisted =>
            Bootstrapper.Engine.ContainsVariable("PROXYBUNDLERESUMESTATE") && !string.IsNullOrEmpty(Bootstrapper.Engine.GetVariableString("PROXYBUNDLERESUMESTATE"));

        /// <summary>
        /// True when this run follows the restart that installing the bootstrapper's .NET needed.
        /// </summary>
        public bool RestartedAfterNetfxForBootstrapper =>
            Bootstrapper.Command.Resume == ResumeType.RebootPending &&
            PackagesInfo.TryGetValue(PackageIds.NetfxForBootstrapper, out PackageInfo netfx) && netfx.DetectedState == PackageState.Present;

        public SqlConnectionParameters SqlAdmin { get; set; } = new SqlConnectionParameters();
        public SqlConnectionParameters SqlService { get; set; } = new SqlConnectionParameters();
        public bool DisallowDbChange { get; set; }

        public string WebConsoleUserAccount { get; set; } = "";
        public string WebConsoleUserPassword { get; set; } = "";
        public bool WebConsoleUserIsSet { get; set; }
        public string GatewayUserAccount { get; set; } = "";
        public string GatewayUserPassword { get; set; } = "";
        public bool GatewayUserIsSet { get; set; }
        public string PIMUserAccount { get; set; } = "";
        public string PIMUserPassword { get; set; } = "";
        public bool PIMUserIsSet { get; set; }

        public List<string> GatewayLicenseKeys { get; set; } = new List<string>();
        public bool isTrialLicenseSelected { get; set; }
        public bool licenseAgreementAccepted { get; set; }

        public string MachineFQDN { get; set; } = "";
        public string PreferredFQDN { get; set; } = "";
        public string CertificateThumbprint { get; set; } = "";
        public ushort GatewaySSLProtocolPort { get; set; }
        public List<long> WebSitePorts { get; set; } = new List<long> { 443 };
        public OnDemandApplicationAccessType OnDemandApplicationAccess { get; set; }
        public string SecretCertThumbprint { get; set; } = "";

        /// <summary>
        /// Read from the farm database's authentication manager settings (UseAzureAD).
        /// </summary>
        public bool IsAzureActiveDirectoryInUse { get; set; }

        public List<string> LocalSQLInstanceNames { get; set; } = new List<string>();
        public Version VersionMin { get; } = new Version(10, 0);
        public bool requireupgradeSqlExpressInstallation { get; set; }
        public bool upgradeSqlExpressInstallation { get; set; }
        public bool isSql2019beingInstalled { get; set; }

        public List<WizardPages> wizardPageOrder { get; set; } = new List<WizardPages>();
        public Dictionary<WizardPages, bool> wizardPageEnabled { get; set; } = new Dictionary<WizardPages, bool>();
        public InstallationModeEnum InstallationMode { get; set; }
        public bool InstallSqlExpress { get; set; } = true;
        public FarmDbInstallationModeEnum FarmDbInstallationMode { get; set; }
        public string SqlVersionDescription { get; set; }
        public Version SqlVersionNumber { get; set; }

        public string GetBestPackageDescription(string PackageId)
        {
            return PackageId != null && PackagesInfo.TryGetValue(PackageId, out PackageInfo package) && !string.IsNullOrEmpty(package.Description)
                ? package.Description : PackageId;
        }

        /// <summary>
        /// Removal and layout keep the engine's plan. Otherwise the SQL Express packages go in only
        /// when chosen; the product packages go in for a quick install, stay out of a
        /// database-only one, and else follow the choice made on the installed components page.
        /// </summary>
        public void ProcessPackagePlan(string PackageId, ref RequestState PlannedState)
        {
            if (InstallationMode == InstallationModeEnum.Remove || InstallationMode == InstallationModeEnum.Layout)
            {
                return;
            }
            bool upgradeSql = upgradeSqlExpressInstallation && SqlVersionNumber != null;
            switch (PackageId)
            {
                case PackageIds.SQLExpressCleanInstall:
                    PlannedState = InstallSqlExpress ? RequestState.Present : RequestState.None;
                    break;
                case PackageIds.SQLExpressUpgradeInstall:
                    PlannedState = upgradeSql && SqlVersionNumber.Major < ProxySQLExpressManagement.SQLDistributionMajorVersion ? RequestState.Present : RequestState.None;
                    break;
                case PackageIds.SQLExpressCumulativeUpdate:
                    PlannedState = upgradeSql && SqlVersionNumber.Major == ProxySQLExpressManagement.SQLDistributionMajorVersion ? RequestState.Present : RequestState.None;
                    break;
                case PackageIds.GWS:
                    PlannedState = ProductPlan(UserRequestedLocalGWSInstall, PlannedState);
                    break;
                case PackageIds.WC:
                    PlannedState = ProductPlan(UserRequestedLocalWCInstall, PlannedState);
                    break;
                case PackageIds.PIM:
                    PlannedState = ProductPlan(UserRequestedLocalPIMInstall, PlannedState);
                    break;
                case PackageIds.WEBAPPS:
                    PlannedState = ProductPlan(UserRequestedLocalWEBAPPSInstall, PlannedState);
                    break;
            }
            if (PackageId.StartsWith("sqlexpress") && PlannedState == RequestState.Present)
            {
                isSql2019beingInstalled = true;
            }
            PrxLog.WriteInfo("ProcessPackagePlan: {0} -> {1}", PackageId, PlannedState);
        }

        private RequestState ProductPlan(UserRequestState Requested, RequestState Planned)
        {
            if (InstallationMode == InstallationModeEnum.NewQuick)
                return Planned;
            if (InstallationMode == InstallationModeEnum.NewDatabaseOnly)
                return RequestState.None;
            if (Requested == UserRequestState.Install || Requested == UserRequestState.Upgrade)
                return RequestState.Present;
            if (Requested == UserRequestState.Remove)
                return RequestState.Absent;
            return RequestState.None;
        }

        /// <summary>
        /// Checks in the background that the services' login reaches the farm database.
        /// </summary>
        public void PreflightServiceDbAccess()
        {
            SqlConnectionParameters service = SqlService;
            Task.Run(() =>
            {
                try
                {
                    Version version = null;
                    string description = null;
                    Util.ValidateAcceptableSQLInstanceNoSMO(service.SqlServerAndInstance, service.SqlDatabaseName, service.authType, service.authUsername, service.authPassword, ref version, ref description);
                    service.authValidation = SqlCredentialsValidation.SqlRoleValid;
                }
                catch (Exception ex)
                {
                    PrxLog.WriteInfo("PreflightServiceDbAccess: {0}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Reads the farm database's schema and settings. Without bForceTouchDatabase only what was
        /// loaded before is returned (null when nothing was), so a database that is still to be
        /// created is not touched.
        /// </summary>
        public FarmDbInfo PreLoadDbData(bool bForceTouchDatabase, SqlConnectionParameters sqlParms)
        {
            if (!bForceTouchDatabase)
            {
                return preloadedFarmDb;
            }
            FarmDbInfo farmDb = new FarmDbInfo(new PrxDbConnectionInfo(sqlParms.SqlServerAndInstance, sqlParms.SqlDatabaseName, sqlParms.authType, sqlParms.authUsername, sqlParms.authPassword));
            DetectedDatabaseSchemaVersion = farmDb.GetSchemaVersion();
            sqlParms.authValidation = SqlCredentialsValidation.SqlRoleValid;
            if (DetectedDatabaseSchemaVersion > 0)
            {
                FarmDbInstallationMode = FarmDbInstallationModeEnum.Join;
                string useAzureAD = farmDb.GetPIMSetting("UseAzureAD");
                IsAzureActiveDirectoryInUse = useAzureAD == "1" || string.Equals(useAzureAD, "true", StringComparison.OrdinalIgnoreCase);
                if (OnDemandApplicationAccess == OnDemandApplicationAccessType.Uninitialized &&
                    int.TryParse(farmDb.GetConfigItem("OnDemandAccessMode"), out int accessMode))
                {
                    OnDemandApplicationAccess = (OnDemandApplicationAccessType)accessMode;
                }
            }
            PrxLog.WriteInfo("PreLoadDbData: schema={0} AzureAD={1}", DetectedDatabaseSchemaVersion, IsAzureActiveDirectoryInUse);
            preloadedFarmDb = farmDb;
            return farmDb;
        }

        /// <summary>
        /// Reads the SQL Server version; a SQL Express instance that this bundle can upgrade turns
        /// the database upgrade page on.
        /// </summary>
        public void EvaluateSQLInformationForPlanning(SqlConnectionParameters sqlParms)
        {
            Version version = null;
            string description = null;
            Util.ValidateAcceptableSQLInstanceNoSMO(sqlParms.SqlServerAndInstance, "master", sqlParms.authType, sqlParms.authUsername, sqlParms.authPassword, ref version, ref description);
            SqlVersionNumber = version;
            SqlVersionDescription = description;
            if ((ProxySQLExpressManagement.IsSqlEligibleForVersionUpgrade(sqlParms.SqlServerAndInstance, version) ||
                 ProxySQLExpressManagement.IsSqlEligibleForCumulativeUpdate(sqlParms.SqlServerAndInstance, version, description)) &&
                wizardPageEnabled.ContainsKey(WizardPages.DatabaseUpgrade))
            {
                wizardPageEnabled[WizardPages.DatabaseUpgrade] = true;
                isSql2019beingInstalled = true;
            }
        }
    }
}
