using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

using ProxyDbHelper;
using Proxy.Log;
using ProxyInstaller;
using BrandInfoManaged;

namespace ProxyInstallerWizardUI
{
    public class DatabaseparamsPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model;
        private IDatabaseParamsView view;
        private INotificationView notificationView;
        private bool _bCollectAdminCredentials = false;

        private SqlConnectionParameters _currentSqlParameters;
        private Version _currentSqlVersion;
        private String _currentSqlDescription;

        // ----------------------------------------------
        public DatabaseparamsPresenter(IDatabaseParamsView View, INotificationView NotificationView, IGWSystemInstallationModel Model, bool bCollectAdminCredentials)
        {
            _bCollectAdminCredentials = bCollectAdminCredentials;

            model = Model;
            view = View;
            notificationView = NotificationView;
            view.RequestDatabaseServerBrowse += View_RequestDatabaseServerBrowse;
            view.RequestDatabaseBrowse += View_RequestDatabaseBrowse;

            if (_bCollectAdminCredentials)
            {
                PageName = "Database Information and Administrative Credentials";
                PageDescription = "Enter database instance, database name, and credentials with SYSADMIN rights";
                _currentSqlParameters = model.SqlAdmin;
            }
            else
            {
                PageName = "Database Credentials for Service Use";
                PageDescription = "Specify how the services (Authentication Manager, Web Console, Web Applications, Gateway Server) connect to the database";
                _currentSqlParameters = model.SqlService;
            }
        }

        // ----------------------------------------------
        public override async Task Load()
        {
            await Task.Run(() =>
            {
                LogManager.PrxLog.WriteError("DatabasePresenter.Load: SqlServerAndInstance={0}", _currentSqlParameters.SqlServerAndInstance);

                if (string.IsNullOrEmpty(_currentSqlParameters.SqlServerAndInstance))
                {
                    // This runs only when no server is stored yet, so a value saved by an earlier
                    // visit to the page is kept.
                    List<string> lSqlInstances = Util.FindAvailableSQLServers(true);
                    LogManager.PrxLog.WriteError("DatabasePresenter.Load: Found {0} SQL servers", lSqlInstances.Count);

                    if (lSqlInstances.Count > 0)
                    {
                        // An SQL instance exists, default to that: often ".\\SQLEXPRESS"
                        _currentSqlParameters.SqlServerAndInstance = lSqlInstances[0];
                    }
                    else
                    {
                        // No instance exists, default to a local SQLExpress instance which will be scheduled for installation
                        _currentSqlParameters.SqlServerAndInstance = ".\\SQLEXPRESS";
                    }
                }

                if (string.IsNullOrEmpty(_currentSqlParameters.SqlDatabaseName))
                {
                    _currentSqlParameters.SqlDatabaseName = "RemoteControlGatewayDb";
                }

                // The service pass always locks the database fields. SaveState on the admin pass
                // copies the server and database into SqlService, so the service credentials
                // always target the same database.
                view.DisallowDbChange = (_bCollectAdminCredentials ? model.DisallowDbChange : true);

                // Transfer active SQL parameters to the view
                view.SQLServerAndInstance = _currentSqlParameters.SqlServerAndInstance;
                view.SQLDatabase = _currentSqlParameters.SqlDatabaseName;
                view.Username = _currentSqlParameters.authUsername;
                view.Password = _currentSqlParameters.authPassword;
                view.AuthenticationType = _currentSqlParameters.authType;
            });
        }

        // ----------------------------------------------
        public override async Task SaveState()
        {
            await Task.Run(() =>
            {
                // Capture the SQL parameters that the user just provided to the model-- whichever set is appropriate
                _currentSqlParameters.SqlDatabaseName = view.SQLDatabase;
                _currentSqlParameters.SqlServerAndInstance = view.SQLServerAndInstance;
                _currentSqlParameters.authUsername = view.Username;
                _currentSqlParameters.authPassword = view.Password;
                _currentSqlParameters.authType = view.AuthenticationType;

                if (_bCollectAdminCredentials)
                {
                    // Very limited scope, just keep them consistent
                    model.SqlService.SqlServerAndInstance = model.SqlAdmin.SqlServerAndInstance;
                    model.SqlService.SqlDatabaseName = model.SqlAdmin.SqlDatabaseName;
                }
            });
        }

        // ----------------------------------------------
        private bool IsMachineLocalSqlInstance(string sqlServerAndInstance)
        {
            // The check relies on the normalized name starting with ".\", so a local instance
            // given under another form counts as local only if normalization rewrites it to that
            // prefix.
            return SqlConnectionParameters.NormalizeSqlServerAndInstanceName(sqlServerAndInstance).StartsWith(@".\");
        }

        // ----------------------------------------------
        private bool IsMachineLocalAccount(string account)
        {
            if (string.IsNullOrEmpty(account))
                return false;

            // Only the account is upper-cased, so this match assumes Environment.MachineName is
            // already upper case. An account that has only a machine name and no backslash is not
            // treated as local.
            if (account.ToUpper().StartsWith(Environment.MachineName + @"\"))
                return true;

            return false;
        }

        // ----------------------------------------------
        public override async Task Validate()
        {
            try
            {
                await Validate_Internal();
            }
            catch (SqlException sqlException)
            {
                try
                {
                    Util.ProcessSqlException(sqlException);
                    // ProcessSqlException is expected to map the SqlException onto a more specific
                    // type. When it returns without throwing, this rethrow sends the original
                    // SqlException on to the caller unchanged. Only ProxySqlLoginFailed is handled
                    // here.
                    throw;
                }
                catch (ProxySqlLoginFailed)
                {
                    // This is simply failure to log in, with a translatable meaning.
                    // Provide some context to the user on how to fix it depending on setup

                    if ((view.AuthenticationType == SqlAuthenticationType.Windows) && (IsMachineLocalSqlInstance(view.SQLServerAndInstance)) && (TokenInformation.ProcessElevationType == TokenInformation.TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited))
                    {
                        notificationView.ShowError("Your identity '{0}\\{1}' is unable to login to SQL instance {2}. You are a member of the local Administrators group, and SQL Server may allow access based on that membership. You need to run the ServerProducts installer elevated ('Run as Administrator') to do this.  Click the Cancel button, and try again elevated.", Environment.UserDomainName, Environment.UserName, view.SQLServerAndInstance);
                        // This case gets its own silent failure right after the message, so the
                        // more general Windows-authentication message below is never shown as
                        // well.
                        throw new ValidationSilentFailException();
                    }
                    else if (view.AuthenticationType == SqlAuthenticationType.Windows)
                    {
                        notificationView.ShowError("User '{0}\\{1}' is unable to login to SQL instance {2}.  This can be fixed by running as a different user (who does have rights), granting rights to this user on the SQL instance, or using a SQL account.", Environment.UserDomainName, Environment.UserName, view.SQLServerAndInstance);
                    }
                    else
                    {
                        notificationView.ShowError("Account '{0}' is unable to login to SQL instance {1}.  Verify the account name and password.", view.Username, view.SQLServerAndInstance);
                    }

                    // The user has already seen an error dialog, so a silent-fail exception stops
                    // the page from advancing without a second message.
                    throw new ValidationSilentFailException();
                }
            }
            catch (SqlRequiresUpgradeException upgradeException)
            {
                // On the service-credentials pass the upgrade exception is caught and dropped, so
                // that pass never prompts for an engine upgrade.
                if (_bCollectAdminCredentials)
                {
                    if (model.InstallationMode == InstallationModeEnum.NewDatabaseOnly)
                    {
                        throw new Exception(string.Format("{0}\n\nYou must manually upgrade the SQL instance to a supported version.", upgradeException.Message));
                    }

                    // Upgrade is possible, ASSUMING this is the instance we installed to.
                    bool bCanRequestVersionUpgrade = false;
                    bool bCanRequestBuildUpgrade = false;
                    if ((_currentSqlVersion != null) && !string.IsNullOrEmpty(_currentSqlDescription))
                    {
                        bCanRequestVersionUpgrade = (ProxySQLExpressManagement.IsSqlEligibleForVersionUpgrade(view.SQLServerAndInstance, _currentSqlVersion));
                        bCanRequestBuildUpgrade = (ProxySQLExpressManagement.IsSqlEligibleForCumulativeUpdate(view.SQLServerAndInstance, _currentSqlVersion, _currentSqlDescription));
                    }

                    // Both upgrade paths are offered only when the version and description were
                    // read during validation; a null version or empty description leaves both
                    // flags false, so the user must upgrade manually. Any major version above 15
                    // is also sent to manual upgrade, even when the instance would otherwise be
                    // eligible.
                    if (!(bCanRequestVersionUpgrade || bCanRequestBuildUpgrade) || (upgradeException.SqlMajorVersion > 15))
                    {
                        throw new Exception(string.Format("{0}\n\nYou must manually upgrade the SQL instance to a supported version before upgrading this software.", upgradeException.Message));
                    }

                    // Ok, give users a chance to respond here. Change the error into a Yes/No prompt, which is exactly identical
                    // to what happens in the "new SqlExpress upgrade" scenario: one where a valid SqlExpress instance is found but it's not upgrade eligible.
                    DialogResult result = notificationView.UserPrompt(string.Format("{0}\n\nClick YES if you'd like to upgrade SQL during this installation process, or NO to take other action.", upgradeException.Message),
                        Resource1.ProductName + @" SQL Server Incompatibility", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                    if (result == DialogResult.Yes)
                    {
                        // Note that we do NOT force the installation mode...you can still do a ModifyExistingInstallation
                        // without a database upgrade, and don't want to block it this early.
                        model.requireupgradeSqlExpressInstallation = true;
                    }
                    else
                    {
                        // Declining the prompt rethrows the original upgrade exception, and its
                        // message becomes the page's error.
                        throw;
                    }
                }
            }

            // Only need these checks for the admin pass, since they affect DB setup
            if (_bCollectAdminCredentials)
            {
                // If I'm going to install the farm, or create a new one, need sysadmin
                if (model.InstallationMode == InstallationModeEnum.NewQuick || model.InstallationMode == InstallationModeEnum.NewDatabaseOnly)
                {
                    // ValidateUserHasDatabaseRole may leave an open connection in conn even when
                    // it returns false or throws, so conn is disposed in finally on every path.
                    SqlConnection conn = null;
                    try
                    {
                        if (!Util.ValidateUserHasDatabaseRole(ref conn, "sysadmin", view.SQLServerAndInstance, view.AuthenticationType, view.Username, view.Password))
                        {
                            throw new Exception("SQL administrative credentials must have the 'sysadmin' role in order to create a new database.");
                        }
                    }
                    finally
                    {
                        if (conn != null)
                            conn.Dispose();
                    }
                }
            }
        }

        // ----------------------------------------------
        private async Task Validate_Internal()
        {
            // Reset eligibility info, it'll be rechecked if needed
            _currentSqlVersion = null;
            _currentSqlDescription = null;

            // Check UI bounds first, before going into the utility calls
            if (view.SQLServerAndInstance.Trim() == string.Empty)
            {
                throw new Exception("Server entry cannot be blank");
            }

            if (view.SQLDatabase.Trim() == string.Empty)
            {
                throw new Exception("Database entry cannot be blank");
            }

            // Non-Windows authentication types need a uid and password in the view
            bool bNonWindowsAuth = (view.AuthenticationType != SqlAuthenticationType.Windows);
            // Windows authentication uses the process identity, so an empty username or password
            // is accepted only for that type.
            if (bNonWindowsAuth && (view.Username.Trim() == string.Empty))
            {
                throw new Exception("Username cannot be blank for this authentication type");
            }
            if (bNonWindowsAuth && (view.Password.Trim() == string.Empty))
            {
                throw new Exception("Password cannot be blank for this authentication type");
            }

            LogManager.PrxLog.WriteInfo("DatabasePresenter.Validate: FarmDbInstallationMode={0}", model.FarmDbInstallationMode);

            // Ok, UI level checks passed, check generic SQL parameters
            notificationView.ShowBusyMessage("Validating SQL Server and Database");

            SqlRequiresUpgradeException caughtUpgradeException = null;

            if (_bCollectAdminCredentials)
            {
                bool bForPreDBUser = false;

                // Cases:
                //      Installing a new farm: databse needs to be empty, or new, and can be MSSQL version
                //      Use an existing farm: database needs to be a farm, and has to meet MSSQL min version

                if ((model.FarmDbInstallationMode == FarmDbInstallationModeEnum.NewFarmDatabase) && (model.InstallationMode != InstallationModeEnum.ModifyExistingInstallation))
                {
                    // If we're installing a new farm, validate that this is an empty or (ok, if its new) error-free database.
                    bForPreDBUser = false;

                    Util.ValidateDatabaseName(view.SQLDatabase, true);
                    // The upgrade exception is returned rather than thrown. This lets the planning
                    // and preload steps below run before it is raised at the end.
                    caughtUpgradeException = await ValidateEmptyDatabase();

                    // If we made it to this point, we can do a static context
                    // model loading: they've selected a good SQL instance.
                    var sqlParameters = new SqlConnectionParameters
                    {
                        authType = view.AuthenticationType,
                        authUsername = view.Username,
                        authPassword = view.Password,
                        SqlServerAndInstance = view.SQLServerAndInstance,
                        SqlDatabaseName = view.SQLDatabase,
                        authValidation = SqlCredentialsValidation.NoCredentialsValidation,
                    };
                    model.EvaluateSQLInformationForPlanning(sqlParameters);
                }
                else
                {
                    // bForPreDBUser is true only on the existing-farm path, where PreLoadDbData
                    // may read settings already stored in the database.
                    bForPreDBUser = true;

                    caughtUpgradeException = await ValidateDatabaseIsAFarm();
                }

                // Re-use the installer's normal operating codepath to load old data, saves having two UIs
                // doing work.  Backend knows how to transparently merge local or database values.  And since this
                // is the admin pass, it's OK to load AppPac or database settings here
                SqlConnectionParameters prelimParams = new SqlConnectionParameters
                {
                    authType = view.AuthenticationType,
                    authUsername = view.Username,
                    authPassword = view.Password,
                    SqlServerAndInstance = view.SQLServerAndInstance,
                    SqlDatabaseName = view.SQLDatabase,
                    authValidation = SqlCredentialsValidation.NoCredentialsValidation,
                };

                FarmDbInfo parametersToUse = model.PreLoadDbData(bForPreDBUser, prelimParams);
                // A null result from PreLoadDbData skips this second planning pass. The new-farm
                // branch has already run one with the same connection values.
                if (parametersToUse != null)
                {
                    model.EvaluateSQLInformationForPlanning(prelimParams);
                }
            }
            else
            {
                // The service pass never does the empty-database or farm checks, because the
                // service account may lack the rights for them.
                if (view.AuthenticationType != SqlAuthenticationType.Windows)
                {
                    // Check the login/validity and general SQL version without database enumeration
                    Util.ValidateAcceptableSQLInstanceNoSMO(view.SQLServerAndInstance, "master", view.AuthenticationType, view.Username, view.Password,
                        ref _currentSqlVersion, ref _currentSqlDescription);

                    // Also validate the actual DB, but note that we don't do version checking because permissions are limited
                    if ((model.FarmDbInstallationMode != FarmDbInstallationModeEnum.NewFarmDatabase) || (model.InstallationMode == InstallationModeEnum.ModifyExistingInstallation))
                    {
                        Util.ValidateAcceptableSQLInstanceNoSMO(view.SQLServerAndInstance, view.SQLDatabase, view.AuthenticationType, view.Username, view.Password,
                            ref _currentSqlVersion, ref _currentSqlDescription);
                    }
                }
                else
                {
                    // Windows authentication, ensure the service accounts aren't some local machine account not already on SQL Server accepting off-machine Windows users
                    if (!IsMachineLocalSqlInstance(view.SQLServerAndInstance) && (IsMachineLocalAccount(model.GatewayUserAccount) || IsMachineLocalAccount(model.PIMUserAccount) || IsMachineLocalAccount(model.WebConsoleUserAccount)))
                    {
                        throw new Exception("SQL Windows Authentication cannot be used with off-machine SQL and machine-local service accounts.");
                    }
                }
            }

            // Fall through--if there was an SQL upgrade exception and we're OK with them, raise it here
            if (caughtUpgradeException != null)
            {
                // The upgrade exception is rethrown only after the planning and preload work above
                // has run, so the model is already populated when Validate turns the exception
                // into a Yes/No prompt. Throwing it earlier would skip that work.
                throw caughtUpgradeException;
            }
        }
        
        // ----------------------------------------------
        private void View_RequestDatabaseBrowse(object sender, EventArgs e) 
        {            
            WizardPageGenerator.Instance.DisplayPopupPage(PopupPages.SqlDatabasePicker);
            // The picker popup is expected to write its choice into the shared parameters object,
            // which is then read back into the view. If the popup leaves that object alone, the
            // view is reset to the last saved database name.
            view.SQLDatabase = _currentSqlParameters.SqlDatabaseName;

            view.ResetDefaultFocus();
        }

        // ----------------------------------------------
        private void View_RequestDatabaseServerBrowse(object sender, EventArgs e)
        {            
            WizardPageGenerator.Instance.DisplayPopupPage(PopupPages.SqlServerPicker);
            view.SQLServerAndInstance = _currentSqlParameters.SqlServerAndInstance;

            view.ResetDefaultFocus();
        }

        // ----------------------------------------------
        private async Task<SqlRequiresUpgradeException> ValidateEmptyDatabase()
        {
            return await Task.Run<SqlRequiresUpgradeException>(() =>
            {
                LogManager.PrxLog.WriteInfo("ValidateEmptyDatabase");

                // The SQL instance doesn't have to be fully acceptable, but the database specified has to be fresh
                // This code path is for a new database: the install does the final DB creation based on whether or not it exists
                SqlRequiresUpgradeException caughtUpgradeException = null;

                if (!Util.ValidateEmptyDatabaseNoSMO(view.SQLServerAndInstance, view.SQLDatabase, view.AuthenticationType, view.Username, view.Password,
                    ref _currentSqlVersion, ref _currentSqlDescription,
                    ref caughtUpgradeException))
                {
                    throw new Exception(Resources.ErrorDbNotEmpty);
                }

                // The version can be null when it could not be read. The model is then left as it
                // was, and the upgrade handler cannot offer an upgrade.
                if (_currentSqlVersion != null)
                {
                    model.SqlVersionNumber = _currentSqlVersion;
                    model.SqlVersionDescription = _currentSqlDescription ?? string.Empty;

                    LogManager.PrxLog.WriteInfo("ValidateEmptyDatabase access SQLInstance={0}, found Version={1}, Description={2}", view.SQLServerAndInstance, _currentSqlVersion.ToString(), _currentSqlDescription);
                }
                else
                {
                    LogManager.PrxLog.WriteInfo("ValidateEmptyDatabase access SQLInstance={0}, but couldn't read SQL version", view.SQLServerAndInstance);
                }

                return caughtUpgradeException;
            });
        }


        // ----------------------------------------------
        private async Task<SqlRequiresUpgradeException> ValidateDatabaseIsAFarm()
        {
            return await Task.Run<SqlRequiresUpgradeException>(() =>
            {
                // SQL instance and database must be SQL-Express-minimum-version...miss these and we abort right away
                SqlRequiresUpgradeException caughtUpgradeException = Util.ValidateAcceptableSQLInstanceNoSMO(view.SQLServerAndInstance, view.SQLDatabase, view.AuthenticationType, view.Username, view.Password, ref _currentSqlVersion, ref _currentSqlDescription);

                FarmDbInfo farmInfo = new FarmDbInfo(new PrxDbConnectionInfo(view.SQLServerAndInstance, view.SQLDatabase, view.AuthenticationType, view.Username, view.Password));
                // An empty SchemaVersion config item is the test for a database that is not a
                // farm. This check runs only after the instance check above, so a login or version
                // failure is reported first.
                if (farmInfo.GetConfigItem("SchemaVersion") == string.Empty)
                {
                    throw new Exception(string.Format(Resources.ErrorInvalidFarmDb, Resource1.ProductName));
                }

                return caughtUpgradeException;
            });
        }

    }
}
