/*
 * Backs the wizard page that compares four product packages, as recorded in the installation
 * database, with what is installed on this machine, and decides which operations the user may pick
 * for each package. Load runs on a worker task. It reads the farm database, then for each package
 * row gathers the database record, the local version and the bundled version, and hands them to
 * ProcessProductComponent. ProcessProductComponent fills the view's component info and may record
 * service accounts in the shared model. Validate copies the user's choices back into the model,
 * where the next Load reads them as starting selections. Cancel and Load coordinate through a
 * lock, cancelFlag, isBusy and an auto-reset handle, so that Cancel can wait for a Load that is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ProxyHelperManaged;
using ProxyDbHelper;
using static Proxy.Log.LogManager;

namespace ProxyInstallerWizardUI
{
    public class ExistingInstallationSummaryPresenter : WizardPagePresenter
    {
        private INotificationView notificationView;
        private IExistingInstallationSummaryView view;
        private IGWSystemInstallationModel gwModel;
        /// <summary>
        /// Set by Cancel and never cleared in this class; once it is true, any Load that reaches
        /// its lock afterwards returns without querying the database.
        /// </summary>
        private bool cancelFlag;
        /// <summary>
        /// True only while a Load is past its lock check and before its finally block; Cancel reads
        /// it to decide whether to wait.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Auto-reset handle signalled when a Load ends; it wakes one waiting Cancel and then
        /// resets itself.
        /// </summary>
        private EventWaitHandle operationComplete;
        #region public interface

        public ExistingInstallationSummaryPresenter(IExistingInstallationSummaryView View, INotificationView NotificationView, IGWSystemInstallationModel GWModel)
        {
            PageName = "Installed Components";
            PageDescription = "Select installation options";
            notificationView = NotificationView;
            gwModel = GWModel;
            view = View;
            isBusy = false;
            cancelFlag = false;
            // Starts unsignalled; Load also resets it before marking itself busy.
            operationComplete = new EventWaitHandle(false, EventResetMode.AutoReset);

        }
        /// <summary>
        /// Returns the worker task without awaiting it. Errors reach the caller through that task,
        /// as a FailInstallException or, for a SQL login failure, as a plain Exception.
        /// </summary>
        public override Task Load()
        {
            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load()");
            return Task.Run(() =>
            {
                PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - in task");
                notificationView.ShowBusyMessage("Querying database");
                try
                {
                    // Fails before any busy state is set when the registry gave no server/instance
                    // or no database name, so the finally block does nothing; the general catch
                    // below wraps this error.
                    if (string.IsNullOrEmpty(gwModel.SqlAdmin.SqlServerAndInstance) || string.IsNullOrEmpty(gwModel.SqlAdmin.SqlDatabaseName))
                        throw new Exception("Invalid database configuration found in registry");

                    // The check and the set happen under the same lock that Cancel takes. Load
                    // therefore either sees a cancel that came first, or is marked busy before
                    // Cancel can look at isBusy.
                    lock (this)
                    {
                        if (!cancelFlag)
                        {
                            operationComplete.Reset();
                            isBusy = true;
                        }
                        else
                        {
                            PrxLog.WriteInfo("Operation canceled");
                            // Signal before returning so a waiting Cancel does not block. This
                            // early return is the only path that never sets isBusy.
                            operationComplete.Set();
                            return;
                        }
                    }

                    // Loads database data with the admin SQL settings; the planning evaluation
                    // runs only when a result came back.
                    FarmDbInfo fdbi = gwModel.PreLoadDbData(true, gwModel.SqlAdmin);

                    if(fdbi!=null)
                        gwModel.EvaluateSQLInformationForPlanning(gwModel.SqlAdmin);

                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - opening database to find schema & components");
                    List<PrxComponent> compTable = null;

                    // The schema version read from the database is stored in the model and shown
                    // beside the fixed schema version that this bundle carries.
                    int sv = fdbi.GetSchemaVersion();
                    gwModel.DetectedDatabaseSchemaVersion = sv;

                    view.DBDatabaseSchemaVersion = sv;

                    view.BundleDatabaseSchemaVersion = 1005196;

                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - database schema={0}, bundle has schema={1}", sv, 1005196);

                    // The view's four component infos are read once here, filled in by the loop,
                    // and written back to the view after the loop.
                    EISVComponentInfo2 GWSComponentInfo = view.GWSComponent;
                    EISVComponentInfo2 WCComponentInfo = view.WCComponent;
                    EISVComponentInfo2 PIMComponentInfo = view.PIMComponent;
                    EISVComponentInfo2 WEBAPPSComponentInfo = view.WEBAPPSComponent;

                    // Each row ties a package id, as keyed in PackagesInfo and
                    // LocallyInstalledProxyPackages, to its database component type, its view info
                    // and the request the user made on an earlier visit, which Validate stores.
                    var table = new[]
                    {
                        new {pid="proxygwsinstaller", componentType= (int) PrxComponentType.prxComponentGWS, componentInfo = GWSComponentInfo, userRequestedState=gwModel.UserRequestedLocalGWSInstall},
                        new {pid="proxywcinstaller", componentType= (int) PrxComponentType.prxComponentWC, componentInfo = WCComponentInfo, userRequestedState=gwModel.UserRequestedLocalWCInstall},
                        new {pid="proxypiminstaller", componentType= (int) PrxComponentType.prxComponentPIM, componentInfo = PIMComponentInfo, userRequestedState=gwModel.UserRequestedLocalPIMInstall},
                        new {pid="proxywebappsinstaller", componentType= (int) PrxComponentType.prxComponentWEBAPPS, componentInfo = WEBAPPSComponentInfo, userRequestedState=gwModel.UserRequestedLocalWEBAPPSInstall},
                    };

                    foreach (var row in table)
                    {
                        PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - starting processing of {0}", row.pid);

                        EISVComponentInfo2 computerInfo = row.componentInfo;
                        ProxyDbHelper.PrxComponent dbComponent = null;
                        string overrideVersionText = "";
                        string overrideDatabaseVersionText = "";

                        LocallyInstalledProxyPackageInfo localInstall = null;

                        // Only the first database record of each component type is used. An empty
                        // table leaves dbComponent null, which ProcessProductComponent treats as
                        // not registered.
                        compTable = fdbi.GetComponentTable((PrxComponentType)row.componentType);

                        if (compTable.Count > 0)
                            dbComponent = compTable[0];

                        PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - checking local status of {0}", row.pid);

                        // The local version text stays empty unless the package is known and has
                        // an installed version. ProcessProductComponent treats empty text as not
                        // installed locally, so a package with a null InstalledVersion goes to
                        // case 2 or case 4 even if it is listed as locally installed.
                        if (gwModel.PackagesInfo.ContainsKey(row.pid))
                        {
                            Version v = gwModel.PackagesInfo[row.pid].InstalledVersion;
                            if (v != null)
                                overrideVersionText = BundleUtils.FormatVersionString(v);
                            // The bundled version is passed on as text; case 1 of
                            // ProcessProductComponent parses it with new Version for the
                            // comparison.
                            overrideDatabaseVersionText = gwModel.PackagesInfo[row.pid].BundledVersion.ToString();
                        }

                        if (gwModel.LocallyInstalledProxyPackages.ContainsKey(row.pid))
                        {
                            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - {0} is installed locally", row.pid);
                            // The local package info only supplies the program directory shown in
                            // ProcessProductComponent's first log line.
                            localInstall = gwModel.LocallyInstalledProxyPackages[row.pid];
                        }

                        ProcessProductComponent(row.pid, ref computerInfo, dbComponent, overrideVersionText, localInstall, overrideDatabaseVersionText, row.userRequestedState);
                    }
                    view.GWSComponent = GWSComponentInfo;
                    view.WCComponent = WCComponentInfo;
                    view.PIMComponent = PIMComponentInfo;
                    view.WEBAPPSComponent = WEBAPPSComponentInfo;

                    view.SQLServerInstance = gwModel.SqlAdmin.SqlServerAndInstance;
                    view.SQLDatabase = gwModel.SqlAdmin.SqlDatabaseName;

                    // The handle is signalled in the finally block below, on success and on error.
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - done");
                }
                catch (ProxySqlLoginFailed dynex)
                {
                    // This throw leaves the try statement, so the general catch below does not
                    // wrap it. A login failure reaches the caller as a plain Exception, without
                    // the logging done for other errors.
                    throw new Exception(string.Format("The logged in user does not have access to the database. This usually means a different user account performed the original installation. Try running the installation elevated (e.g. 'Run as administrator') or using a different user account which has access to the database. Error details:\r\n\r\n{0}", dynex.Message));
                }
                catch (System.Exception ex)
                {
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Load() - Exception: {0}", ex.Message);
                    PrxLog.WriteException(ex);
                    // All other errors, including the configuration check at the top, are logged
                    // and rethrown wrapped in FailInstallException.
                    throw new FailInstallException(ex);
                }
                finally
                {
                    // Only a Load that marked itself busy signals here; the early-cancel path has
                    // already signalled and left isBusy false. This block does not take the lock,
                    // so a Cancel waiting inside the lock does not block it.
                    if (isBusy)
                    {
                        isBusy = false;
                        operationComplete.Set();
                    }
                }
            });
        }

        /// <summary>
        /// Sorts a package into one of four cases, by whether the database has a record
        /// (DbComponent) and whether a local version is known. It then sets location, version,
        /// warnings, allowed operations and the selected operation. The selection starts from the
        /// user's earlier request; each case either forces it or, through ChangeIfUnspecified, sets
        /// a default only when that request is Unspecified.
        /// </summary>
        private void ProcessProductComponent(string pid, ref EISVComponentInfo2 ComponentInfo, ProxyDbHelper.PrxComponent DbComponent, 
            string LocallyInstalledVersion, LocallyInstalledProxyPackageInfo LocalProxyPackageInfo, string VersionInBundle, UserRequestState UserRequestedState)
        {
            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent({0}) - dbComponent.Servername={1} dbComponent.Version={2} LocallyInstalledVersion={3} VersionInBundle={4} ProgramDir={5}",
                pid, DbComponent != null ? DbComponent.ServerName : "", DbComponent != null ? DbComponent.Version : "", LocallyInstalledVersion, VersionInBundle,
                LocalProxyPackageInfo != null ? LocalProxyPackageInfo.programDir : "<not installed>");

            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent() - gwModel.SqlDatabaseName={0} gwModel.SqlServerAndInstance={1}", 
                gwModel.SqlAdmin.SqlDatabaseName, gwModel.SqlAdmin.SqlServerAndInstance);
            // Read on each call and compared with the workstation id stored in the database
            // record, to tell whether that record belongs to this machine.
            Guid wksId = (new ProxyWorkstationId()).GetWorkstationId(false);
            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent() - machine WksID={0}", wksId.ToString());

            ComponentInfo.SelectedOperation = UserRequestedState;
            ComponentInfo.PackageVersion = VersionInBundle;
            
            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: starting with SelectedOperation={0}, PackageVersion={1}", UserRequestedState, VersionInBundle);

            //if database says installed
            if (DbComponent != null)
            {
                // A database record supplies the service account for the gateway, web console and
                // PIM components and marks that account as set, which the gateway service account
                // page reads; the WEBAPPS type records nothing.
                switch (DbComponent.ComponentType)
                {
                    case (int)PrxComponentType.prxComponentGWS:
                        gwModel.GatewayUserAccount = DbComponent.RunAs;
                        gwModel.GatewayUserIsSet = true;
                        break;
                    case (int)PrxComponentType.prxComponentWC:
                        gwModel.WebConsoleUserAccount = DbComponent.RunAs;
                        gwModel.WebConsoleUserIsSet = true;
                        break;
                    case (int)PrxComponentType.prxComponentPIM:
                        gwModel.PIMUserAccount = DbComponent.RunAs;
                        gwModel.PIMUserIsSet = true;
                        break;
                    case (int)PrxComponentType.prxComponentWEBAPPS:
                        break;
                }

                if (!string.IsNullOrEmpty(LocallyInstalledVersion))
                {
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: In case#1, db says installed, and we have local installation");

                    // The record belongs to another machine when its server name differs from this
                    // machine's FQDN (compared case-insensitively) or its workstation id differs.
                    // In that case the database's location and version are shown and the local
                    // copy gets a warning.
                    if (DbComponent.ServerName.ToLower() != HelperUtils.GetMachineFQDN().ToLower() || DbComponent.WorkstationId != wksId)
                    {
                        ComponentInfo.InstalledLocation = DbComponent.ServerName;
                        ComponentInfo.InstalledVersion = DbComponent.Version;
                        ComponentInfo.Warnings.Add(String.Format("* Local version '{0}' not registered in database.", LocallyInstalledVersion));
                    }
                    else
                    {
                        ComponentInfo.InstalledLocation = "Local";
                        ComponentInfo.InstalledVersion = LocallyInstalledVersion;
                    }

                    // Any warning in the list, including one that was already there, limits the
                    // choice to LeaveAlone and overrides the user's earlier request.
                    if (ComponentInfo.Warnings.Count > 0)
                    {
                        //new installations and upgrades are not allowed if warnings exist
                        ComponentInfo.AllowedOperations.Add(UserRequestState.LeaveAlone);
                        ComponentInfo.SelectedOperation = UserRequestState.LeaveAlone;
                        PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: In case#1: warnings force SelectedOperation=LeaveAlone");
                    }
                    else
                    {
                        ComponentInfo.AllowedOperations.Add(UserRequestState.Remove);
                        ComponentInfo.AllowedOperations.Add(UserRequestState.LeaveAlone);

                        // Example: bundle 5.2 against local 5.1 gives v1 > v2, so Upgrade is
                        // allowed and becomes the selection if the user had made none. A local
                        // 5.3, or an equal 5.2, defaults to LeaveAlone, with only Remove and
                        // LeaveAlone allowed.
                        Version v1 = new Version(VersionInBundle);
                        Version v2 = new Version(LocallyInstalledVersion);

                        if (v1 < v2)
                        {
                            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: LocallyInstalledVersion={0} > latest version, default to leave alone",
                                LocallyInstalledVersion);
                            ComponentInfo.SelectedOperation = ChangeIfUnspecified(ComponentInfo.SelectedOperation, UserRequestState.LeaveAlone);

                        }
                        else if (v1 > v2)
                        {
                            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: LocallyInstalledVersion={0} != latest version, default to upgrade",
                                LocallyInstalledVersion);
                            ComponentInfo.SelectedOperation = ChangeIfUnspecified(ComponentInfo.SelectedOperation, UserRequestState.Upgrade);
                            ComponentInfo.AllowedOperations.Add(UserRequestState.Upgrade);

                        }
                        else
                        {
                            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: LocallyInstalledVersion={0} == latest version, default to leave alone",
                                LocallyInstalledVersion);
                            ComponentInfo.SelectedOperation = ChangeIfUnspecified(ComponentInfo.SelectedOperation, UserRequestState.LeaveAlone);
                        }
                    }
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: done with case#1: SelectedOperation={0}", ComponentInfo.SelectedOperation);
                }
                else
                {
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: In case#2, db says installed, but local installation not found");

                    // Case 2: a record for another workstation means the component lives
                    // elsewhere, so the selection is forced to LeaveAlone and no operations are
                    // added.
                    if (DbComponent.WorkstationId != wksId)
                    {
                        ComponentInfo.InstalledLocation = DbComponent.ServerName;
                        ComponentInfo.InstalledVersion = DbComponent.Version;
                        //for GW to GW migration, this is ok because remote installation is normal
                        ComponentInfo.SelectedOperation = UserRequestState.LeaveAlone;
                    }
                    else
                    {
                        // The record points at this machine but nothing is installed locally.
                        // Reinstalling is offered, and selected outright, only when continuing or
                        // modifying an installation; in other modes no operations are added.
                        ComponentInfo.InstalledLocation = "Not Installed but Database says its on this machine";
                        if (gwModel.InstallationMode == InstallationModeEnum.ContinueInstallation || gwModel.InstallationMode == InstallationModeEnum.ModifyExistingInstallation)
                        {
                            ComponentInfo.AllowedOperations.Add(UserRequestState.Install);
                            ComponentInfo.SelectedOperation = UserRequestState.Install;
                            ComponentInfo.AllowedOperations.Add(UserRequestState.LeaveAlone);
                        }
                    }
                }

                PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: done with case#2: SelectedOperation={0}", ComponentInfo.SelectedOperation);
            }
            else
            {
                if (!string.IsNullOrEmpty(LocallyInstalledVersion))
                {
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: In case#3, db says NOT installed, but local installation IS found");

                    // Case 3: installed locally but not registered, so it is shown as local with a
                    // warning, and LeaveAlone is the only operation allowed and selected.
                    ComponentInfo.InstalledLocation = "Local";
                    ComponentInfo.InstalledVersion = LocallyInstalledVersion;
                    ComponentInfo.Warnings.Add(String.Format("* Local version not registered in database."));
                    ComponentInfo.AllowedOperations.Add(UserRequestState.LeaveAlone);
                    ComponentInfo.SelectedOperation = UserRequestState.LeaveAlone;

                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: done with case#3: SelectedOperation={0}", ComponentInfo.SelectedOperation);
                }
                else
                {
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: In case#4, db says NOT installed, and local installation not found");

                    // Case 4: absent everywhere. Install is offered in continue or modify modes
                    // and Remove in Remove mode, each becoming the default only when the user had
                    // no earlier request; LeaveAlone is always added.
                    ComponentInfo.InstalledLocation = "Not Installed";
                    if (gwModel.InstallationMode == InstallationModeEnum.ContinueInstallation || gwModel.InstallationMode == InstallationModeEnum.ModifyExistingInstallation)
                    {
                        ComponentInfo.SelectedOperation = ChangeIfUnspecified(ComponentInfo.SelectedOperation, UserRequestState.Install);
                        ComponentInfo.AllowedOperations.Add(UserRequestState.Install);
                    }
                    else if (gwModel.InstallationMode == InstallationModeEnum.Remove) 
                    {
                        ComponentInfo.SelectedOperation = ChangeIfUnspecified(ComponentInfo.SelectedOperation, UserRequestState.Remove);
                        ComponentInfo.AllowedOperations.Add(UserRequestState.Remove);
                    }

                    ComponentInfo.AllowedOperations.Add(UserRequestState.LeaveAlone);
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent: done with case#4: SelectedOperation={0}", ComponentInfo.SelectedOperation);
                }
            }

            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.ProcessProductComponent exiting");
        }

        /// <summary>
        /// Keeps any request the user already made. For example, (Remove, Upgrade) returns Remove,
        /// while (Unspecified, Upgrade) returns Upgrade.
        /// </summary>
        private UserRequestState ChangeIfUnspecified(UserRequestState SelectedOperation, UserRequestState DesiredState)
        {
            if (SelectedOperation == UserRequestState.Unspecified)
                return DesiredState;

            return SelectedOperation;
        }

        /// <summary>
        /// Stores the four requested states from the view in the model; the next Load passes them
        /// to ProcessProductComponent as starting selections. Any error while reading the view is
        /// logged and rethrown as FailInstallException.
        /// </summary>
        public override async Task Validate()
        {
            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Validate()");
            await Task.Run(() =>
            {
                PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Validate() - in task");
                try
                {
                    gwModel.UserRequestedLocalGWSInstall = view.GWSLocalInstallRequested;
                    gwModel.UserRequestedLocalWCInstall = view.WCLocalInstallRequested;
                    gwModel.UserRequestedLocalPIMInstall = view.PIMLocalInstallRequested;
                    gwModel.UserRequestedLocalWEBAPPSInstall = view.WEBAPPSLocalInstallRequested;
                }
                catch (System.Exception ex)
                {
                    PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Validate() - Exception: {0}", ex.Message);
                    throw new FailInstallException(ex);
                }

            });

        }
        /// <summary>
        /// Sets cancelFlag under the lock that Load uses. If a Load is busy, Cancel waits while
        /// still holding the lock until Load's finally block signals, so a new Load cannot get past
        /// its check in between.
        /// </summary>
        public override Task Cancel()
        {
            PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Cancel()");
            return Task.Run(() => {
                lock (this)
                {
                    cancelFlag = true;
                    if (isBusy)
                    {
                        PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Cancel: Waiting for current operation to complete");
                        // Blocks until the running Load sets the handle, which it does whether it
                        // succeeds or fails.
                        operationComplete.WaitOne();
                        PrxLog.WriteInfo("ExistingInstallationSummaryPresenter.Cancel: operation completed");
                    }

                }
            });
        }
        #endregion
        #region utility functions

        private bool LocallyInstalled(string pid)
        {
            // True when the package is known and has an installed version, the same test Load uses
            // to fill the local version text.
            return gwModel.PackagesInfo.ContainsKey(pid) && gwModel.PackagesInfo[pid].InstalledVersion != null;
        }

        #endregion
    }
}
