/*
 * Runs the installer wizard's detection page: gathers local SQL Server instances, restored resume
 * state, registry configuration of installed server packages and IIS readiness, then runs the Burn
 * engine's package detection and waits for it to finish. Load does this on a worker task. It hooks
 * the bootstrapper detection events, starts Engine.Detect under a lock shared with Cancel, and
 * blocks on a manual-reset event that DetectComplete or Error sets. The handlers write detected
 * states and versions into model.PackagesInfo and record failures in detectError. After the wait,
 * Load rejects installed versions below major 10, optionally pre-loads database data, and chooses
 * the installation mode.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using WixToolset.BootstrapperApplicationApi;
using static Proxy.Log.LogManager;
using ProxyDbHelper;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using BrandInfoManaged;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq;
using ProxyHelperManaged;
using System.Security.Principal;

namespace ProxyInstallerWizardUI
{
    public class DetectionPresenter : WizardPagePresenter
    {
        /// <summary>
        /// Shared installation model; detection results, SQL parameters and installation mode are
        /// all written here for later wizard pages.
        /// </summary>
        private IGWSystemInstallationModel model;
        /// <summary>
        /// Optional progress view; every use is guarded by a null check.
        /// </summary>
        private IProgressView view;
        private INotificationView notificationView;
        /// <summary>
        /// Manual-reset handle that Load waits on; DetectComplete, Error or a cancel before Detect
        /// sets it, and once set it stays signaled until the next Load resets it.
        /// </summary>
        private EventWaitHandle detectCompleteEvent;
        /// <summary>
        /// Set only by Cancel; read by Load before starting Detect and by the event handlers to
        /// cancel package detection or classify errors.
        /// </summary>
        private bool cancelFlag;
        /// <summary>
        /// Set under the lock just before Engine.Detect so Cancel knows whether it must wait for
        /// the engine to report back; nothing shown sets it back to false.
        /// </summary>
        private bool isDetecting;
        /// <summary>
        /// Failure reported by the engine callbacks or by the version check; Load clears it at
        /// start and throws it after the wait.
        /// </summary>
        private Exception detectError;

        public DetectionPresenter(IProgressView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            isDetecting = false;
            cancelFlag = false;
            PageName = "Component Detection";
            PageDescription = "Looking for installed components";
            model = Model;
            view = View;
            if (view != null)
            {
                view.MajorTask = "Welcome to the " + Resource1.ProductName + " Server installation. Detecting installed components...";
                view.ProgressIsIndeterminate = true;
            }
            notificationView = NotificationView;
            // Created unsignaled and manual-reset, so a single Set releases every waiter (Load and
            // a pending Cancel) at once.
            detectCompleteEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            PrxLog.WriteInfo("DetectionPresenter");
        }

        /// <summary>
        /// Returns a task that faults with FailInstallException if a preparation step throws, or
        /// with detectError if the engine reported a failure or an unsupported version is
        /// installed; otherwise it leaves InstallationMode set for the next pages.
        /// </summary>
        public override Task Load()
        {
            PrxLog.WriteInfo("StartDetection");

            // Cleared before the task starts so an error from an earlier run cannot fail this one.
            detectError = null;

            return Task.Run(() =>
            {
                PrxLog.WriteInfo("Detection task started");

                try
                {
                    // Runs before any event subscription, so a failure here skips Detect and
                    // reaches the catch and finally blocks without waiting.
                    LoadLocalSQLInstances();

                    // Resume state is restored only when Burn was relaunched from Add/Remove
                    // Programs and state was persisted; ReadProxyServerPackageConfiguration checks
                    // the same condition and then skips its SQL reads so the restored values stay
                    // in place.
                    if (model.Bootstrapper.Command.Resume == ResumeType.Arp && model.HasResumeStatePersisted)
                    {
                        LoadPersistedContextForResume();
                    }

                    // Handlers are attached before ReadProxyServerPackageConfiguration and Detect
                    // and detached in the finally block, so they see only the events of this run.
                    model.Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;
                    model.Bootstrapper.DetectPackageComplete += Bootstrapper_DetectPackageComplete;
                    model.Bootstrapper.DetectRelatedMsiPackage += Bootstrapper_DetectRelatedMsiPackage;
                    model.Bootstrapper.DetectPackageBegin += Bootstrapper_DetectPackageBegin;
                    model.Bootstrapper.DetectRelatedBundle += Bootstrapper_DetectRelatedBundle;
                    model.Bootstrapper.DetectForwardCompatibleBundle += Bootstrapper_DetectForwardCompatibleBundle;
                    model.Bootstrapper.Error += Bootstrapper_Error;

                    PrxLog.WriteInfo("Starting detection");

                    // Registry configuration is read before Detect, so SqlAdmin and WebSitePorts
                    // are already filled when detection starts.
                    ReadProxyServerPackageConfiguration();

                    // Sets the WCOSFEATURESPRESENT Burn variable before Detect, so detection can
                    // take the IIS state into account.
                    DetectWCOSFeatures();

                    // Shares the lock with Cancel: either Cancel sets cancelFlag first and Detect
                    // never starts, or Detect starts first with isDetecting true and Cancel then
                    // waits on the event.
                    lock (this)
                    {
                        if (!cancelFlag)
                        {
                            isDetecting = true;
                            // Reset clears any signal left by an earlier run before Detect is
                            // started.
                            detectCompleteEvent.Reset();
                            model.Bootstrapper.Engine.Detect();
                        }
                        else
                        {
                            PrxLog.WriteInfo("Operation canceled");
                            // Sets the event itself so the WaitOne below returns at once, because
                            // no engine callback will ever set it.
                            detectCompleteEvent.Set();
                        }
                    }

                    // Wait until completed or canceled.
                    PrxLog.WriteInfo("Detection started - waiting for completion");
                    // Blocks the worker thread until Bootstrapper_DetectComplete or
                    // Bootstrapper_Error calls Set.
                    detectCompleteEvent.WaitOne();
                }
                catch (Exception ex)
                {
                    PrxLog.WriteInfo("Exception: {0}", ex.Message);
                    // Wraps only exceptions from the preparation steps and the wait; errors the
                    // engine reports are stored in detectError and thrown after this block.
                    throw new FailInstallException(ex);
                }
                finally
                {
                    PrxLog.WriteInfo("Detection task exiting");

                    // Always runs, also on exception, so handlers from this run cannot fire into a
                    // later Load.
                    model.Bootstrapper.DetectComplete -= Bootstrapper_DetectComplete;
                    model.Bootstrapper.DetectPackageComplete -= Bootstrapper_DetectPackageComplete;
                    model.Bootstrapper.DetectRelatedMsiPackage -= Bootstrapper_DetectRelatedMsiPackage;
                    model.Bootstrapper.DetectPackageBegin -= Bootstrapper_DetectPackageBegin;
                    model.Bootstrapper.DetectRelatedBundle -= Bootstrapper_DetectRelatedBundle;
                    model.Bootstrapper.DetectForwardCompatibleBundle -= Bootstrapper_DetectForwardCompatibleBundle;
                    model.Bootstrapper.Error -= Bootstrapper_Error;
                }

                // At this point all packages are detected. Look into detection result here
                String detectionMessage = null;

                // InstalledVersion is non-null only if detection saw the package, through
                // DetectRelatedMsiPackage or as Present; for example a related 9.5.2 install gives
                // the message "Gateway Server version 9.5.2 ...".
                if (model.PackagesInfo["proxygwsinstaller"].InstalledVersion != null)
                {
                    if (model.PackagesInfo["proxygwsinstaller"].InstalledVersion.Major < 10)
                    {
                        System.Version versionInstalled = model.PackagesInfo["proxygwsinstaller"].InstalledVersion;
                        detectionMessage = string.Format("Gateway Server version {0}.{1}.{2} is installed on this computer and cannot be upgraded.  ",
                                                           versionInstalled.Major, versionInstalled.Minor, versionInstalled.Build);
                    }
                }
                // If both this check and the Gateway check match, this Web Console message
                // replaces the Gateway one because it is assigned later.
                if (model.PackagesInfo["proxywcinstaller"].InstalledVersion != null)
                {
                    if (model.PackagesInfo["proxywcinstaller"].InstalledVersion.Major < 10)
                    {
                        System.Version versionInstalled = model.PackagesInfo["proxywcinstaller"].InstalledVersion;
                        detectionMessage = string.Format("Web Console version {0}.{1}.{2} is installed on this computer and cannot be upgraded.  ",
                                                           versionInstalled.Major, versionInstalled.Minor, versionInstalled.Build);
                    }
                }

                // Appends guidance text to the version message and stores it as a
                // FailInstallException in detectError, which is thrown just below.
                if (detectionMessage != null)
                {
                    detectionMessage += "  A clean installation of this version must be performed.  Please contact technical support if you have any questions about how to proceed.";
                    detectError = new FailInstallException(new Exception(detectionMessage));
                }
                    
                // Thrown outside the try block, so it reaches the task caller as it is, not
                // wrapped again in FailInstallException.
                if (detectError != null)
                    throw detectError;

                // Do we have a database connection (not necessarily more than service access)?
                if (!string.IsNullOrEmpty(model.SqlAdmin.SqlServerAndInstance) && !string.IsNullOrEmpty(model.SqlAdmin.SqlDatabaseName))
                {
                    // Runs only when a SQL instance and database name were found by the registry
                    // read, resume state or command line.
                    model.PreflightServiceDbAccess();

                    try
                    { 
                        // A login failure or any other database error here is only logged, so
                        // detection still finishes and the installation mode below is still
                        // chosen.
                        FarmDbInfo dbinfo = model.PreLoadDbData(true, model.SqlAdmin);
                        if (dbinfo != null)
                        {
                            model.EvaluateSQLInformationForPlanning(model.SqlAdmin);
                        }
                    }
                    catch (ProxyDbHelper.ProxySqlLoginFailed ex)
                    {
                        PrxLog.WriteInfo("DetectionPresenter.Load - ProxyDbHelper.FarmDbInfo.PreLoadDbData failed - ProxySqlLoginFailed Exception: {0}", ex.Message);
                        PrxLog.WriteException(ex);
                    }
                    catch (Exception ex)
                    {
                        PrxLog.WriteInfo("DetectionPresenter.Load - ProxyDbHelper.FarmDbInfo.PreLoadDbData failed  - Exception: {0}", ex.Message);
                        PrxLog.WriteException(ex);
                    }
               }

                // Remove mode is kept as it is; in every other case the mode comes from whether
                // any of the four server packages has an InstalledVersion, for example a related
                // 11.0 Web Console gives ModifyExistingInstallation and none found gives NewQuick.
                if (model.InstallationMode != InstallationModeEnum.Remove)
                {
                    // Detect if this is a NEW install or a MODIFY EXISTING install?
                    if ((model.PackagesInfo["proxygwsinstaller"].InstalledVersion != null) ||
                        (model.PackagesInfo["proxywcinstaller"].InstalledVersion != null) ||
                        (model.PackagesInfo["proxypiminstaller"].InstalledVersion != null)||
                        (model.PackagesInfo["proxywebappsinstaller"].InstalledVersion != null))
                        model.InstallationMode = InstallationModeEnum.ModifyExistingInstallation;
                    else
                        model.InstallationMode = InstallationModeEnum.NewQuick;
                }
            });
        }

        /// <summary>
        /// This presenter will always find out if the task is canceled.
        /// </summary>
        /// <returns></returns>
        public override async Task Cancel()
        {
            // Runs on a worker thread because it may block holding the lock until the engine
            // signals completion.
            await Task.Run(() =>
            {
                // Waits until the calls return before releasing the presenter.
                lock (this)
                {
                    cancelFlag = true;

                    // If Detect is running, this waits for DetectComplete or Error; because the
                    // event is manual-reset, it returns at once when that already happened.
                    if (isDetecting)
                    {
                        detectCompleteEvent.WaitOne();
                    }
                }
            });
        }

        /// <summary>
        /// Flags each package as canceled once Cancel has set cancelFlag, which is how a running
        /// detection is asked to stop.
        /// </summary>
        private void Bootstrapper_DetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
        {
            PrxLog.WriteInfo("DetectPackageBegin: {0} {1}", e.PackageId, e.Cancel);

            if (cancelFlag)
            {
                PrxLog.WriteInfo("DetectPackageBegin: Canceling");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Records the engine's detected state for known packages. For Present packages it also
        /// sets InstalledVersion, except for the two IIS-feature packages, which only get their
        /// state.
        /// </summary>
        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            PrxLog.WriteInfo("DetectPackageComplete: {0} {1} {2}", e.PackageId, e.State, e.Status);

            if (view != null)
                view.MinorTask = "Detected package " + e.PackageId;

            // Package IDs missing from PackagesInfo are only logged, so unknown packages never add
            // entries.
            if (model.PackagesInfo.ContainsKey(e.PackageId))
            {
                var package = model.PackagesInfo[e.PackageId];
                package.DetectedState = e.State;

                if ((e.State == PackageState.Present) &&
                    (e.PackageId.Equals("proxywcosfeatures") == false) && (e.PackageId.Equals("proxywcosfeaturesgui") == false))
                {
                    // The .NET package's version comes from the NetfxForBootstrapperVersion engine
                    // variable when it exists, else from the bundled version text; either way the
                    // string must parse as a Version or the constructor throws.
                    if (e.PackageId.Equals("NetfxForBootstrapper"))
                    {
                        string assemblyVersion = model.PackagesInfo[e.PackageId].BundledVersion.ToString();
                        if (model.Bootstrapper.Engine.ContainsVariable("NetfxForBootstrapperVersion"))
                        {
                            assemblyVersion = model.Bootstrapper.Engine.GetVariableString("NetfxForBootstrapperVersion");
                            PrxLog.WriteInfo("DetectPackageComplete: {0} has NetfxForBootstrapperVersion='{1}'", e.PackageId, assemblyVersion);
                        }
                        Version packageVersion = model.PackagesInfo[e.PackageId].BundledVersion;
                        model.PackagesInfo[e.PackageId].InstalledVersion = new Version(assemblyVersion);
                    }
                    else if (e.PackageId.Equals("proxybundlesettings"))
                    {
                        // Get the version that was authored into *this* bundle (prereq packages don't have this issue).
                        Version packageVersion = model.PackagesInfo[e.PackageId].BundledVersion;
                        model.PackagesInfo[e.PackageId].InstalledVersion = new Version(packageVersion.Major, packageVersion.Minor, packageVersion.Revision);
                    }
                    else if (e.PackageId.Equals("proxyinstallpreflight"))
                    {
                        // Get the version that was authored into *this* bundle (prereq packages don't have this issue).
                        Version packageVersion = model.PackagesInfo[e.PackageId].BundledVersion;
                        model.PackagesInfo[e.PackageId].InstalledVersion = new Version(packageVersion.Major, packageVersion.Minor, packageVersion.Revision);
                    }
                    else if (!e.PackageId.Equals("proxydbinstaller"))
                    {
                        // The database package is left out, so its InstalledVersion stays whatever
                        // DetectRelatedMsiPackage stored, if anything.
                        model.PackagesInfo[e.PackageId].InstalledVersion = model.PackagesInfo[e.PackageId].BundledVersion;
                    }
                }
            }
            else
            {
                PrxLog.WriteInfo("Ignoring unknown package {0}", e.PackageId);
            }
        }

        /// <summary>
        /// Stores the version and planned operation of a related MSI product on the matching
        /// package, which is how older installed versions reach the major-version check and mode
        /// choice in Load.
        /// </summary>
        private void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            PrxLog.WriteInfo("DetectRelatedMsiPackage: {0} {1} {2}", e.PackageId, e.Operation, e.Version);

            if (model.PackagesInfo.ContainsKey(e.PackageId))
            {
                Version oldVersion = null;
                // An unparsable version becomes 0.0. It still counts as installed, and it is below
                // major 10, so for the Gateway or Web Console package Load then fails with the
                // cannot-upgrade message.
                if (!Version.TryParse(e.Version, out oldVersion))
                {
                    oldVersion = new Version();
                }

                // A later Present completion of the same package overwrites this value in
                // Bootstrapper_DetectPackageComplete.
                model.PackagesInfo[e.PackageId].InstalledVersion = oldVersion;
                model.PackagesInfo[e.PackageId].RelatedPackageOperation = e.Operation;
            }
        }

        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            PrxLog.WriteInfo("Bootstrapper_DetectRelatedBundle: Relation={0} BundleTag={1} PerMachine={2} ProductCode={3} Version={4}",
                e.RelationType, e.BundleTag, e.PerMachine, e.ProductCode, e.Version);
        }

        /// <summary>
        /// Stores the outcome of detection and releases Load. A non-zero status becomes
        /// detectError. A successful detect in modify mode also checks the OS unless that check is
        /// skipped for testing.
        /// </summary>
        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            PrxLog.WriteInfo("DetectComplete: {0} action={1} relation={2}", e.Status, model.Bootstrapper.Command.Action, model.Bootstrapper.Command.Relation);

            if (e.Status != 0)
            {
                detectError = new Exception(String.Format("Detection failure: {0}", e.Status));
            }
            else if (   (model.InstallationMode == InstallationModeEnum.ModifyExistingInstallation)
                     && !model.Bootstrapper.SkipFeatureWhenTesting(TestFeature.OSVersion))
            {
                string OSNotSupported = "";
                // OSNotSupported is filled by the helper with the reason text, which becomes the
                // error message.
                if (!BundleUtils.OSIsCompatibleWithBundleInstaller(model, ref OSNotSupported))
                {
                    detectError = new Exception(OSNotSupported);
                }
            }
            // Set is called on every path, so Load's wait always ends when detection completes.
            detectCompleteEvent.Set();
        }

        private void Bootstrapper_DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs e)
        {
            PrxLog.WriteInfo("Bootstrapper_DetectForwardCompatibleBundle: {0} {1} {2}", e.RelationType, e.Version, e.BundleCode);
        }

        /// <summary>
        /// Any engine error during detection ends the wait; with cancelFlag set it is recorded as
        /// OperationCanceledException, otherwise as an exception carrying the engine's message.
        /// </summary>
        private void Bootstrapper_Error(object sender, WixToolset.BootstrapperApplicationApi.ErrorEventArgs e)
        {
            PrxLog.WriteInfo("Bootstrapper_Error: {0}", e.ErrorMessage);

            if (!cancelFlag)
            {
                detectError = new Exception(e.ErrorMessage);
            }
            else
            {
                detectError = new OperationCanceledException();
            }

            detectCompleteEvent.Set();
        }

        /// <summary>
        /// Turns a hex string of protected bytes into text read as UTF-16 (Encoding.Unicode); a
        /// cryptographic failure gives String.Empty, not null.
        /// </summary>
        public string Decrypt(string EncryptedValue)
        {
            byte[] decryptedBytes;

            decryptedBytes = DecryptToBytes(EncryptedValue);
            if (decryptedBytes == null)
            {
                return String.Empty;
            }

            string val = System.Text.Encoding.Unicode.GetString(decryptedBytes);
            return val;
        }

        /// <summary>
        /// Each pair of hex characters becomes one byte: "0A1F" gives 0x0A and 0x1F. The bytes are
        /// then unprotected with DPAPI in machine scope, so only data protected on this machine can
        /// be read back.
        /// </summary>
        public byte[] DecryptToBytes(string EncryptedValue)
        {
            try
            {
                byte[] encryptedBytes = null;

                // The array has Length/2 bytes; an odd-length string makes the last Substring call
                // throw ArgumentOutOfRangeException, and non-hex text throws FormatException.
                // Neither is caught here.
                encryptedBytes = new byte[EncryptedValue.Length / 2];
                for (int index = 0;
                    index < EncryptedValue.Length;
                    index += 2)
                {
                    encryptedBytes[(index / 2)] =
                            byte.Parse(EncryptedValue.Substring(index, 2),
                                       System.Globalization.NumberStyles.HexNumber);
                }
                // No extra entropy is passed, so the data must have been protected with null
                // entropy as well.
                return ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException ex)
            {
                PrxLog.WriteError("InstallUtil.DecryptToBytes failed in ProtectedData.Unrotect:");
                PrxLog.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads a string value from the given key and decrypts it; returns null if the value is
        /// missing and an empty string if decryption fails. A value that is not a string fails the
        /// cast with an exception.
        /// </summary>
        private string GetDecodedValue(string keyName, RegistryKey installerKey)
        {
            // Decrypt the value if it exists.
            string keyValue = (string)installerKey.GetValue(keyName);
            if (keyValue != null)
            {
                keyValue = Decrypt(keyValue);
                // Names containing PASSWORD are logged by name only, so decrypted secrets are not
                // written to the log.
                if (keyName.Contains("PASSWORD"))
                {
                    PrxLog.WriteInfo("ReadProxyServerPackageConfiguration:GetDecodedValue read {0}", keyName);
                }
                else
                {
                    PrxLog.WriteInfo("ReadProxyServerPackageConfiguration:GetDecodedValue {0} = {1}", keyName, keyValue);
                }
            }
            return keyValue;
        }

        /// <summary>
        /// Fills the model from the registry. Each server package's configuration key supplies
        /// program directory, web ports and possibly SQL location. Unless resuming, it then reads
        /// the shared database key for admin and service access and the bundle's own Installer key
        /// for admin credentials.
        /// </summary>
        private void ReadProxyServerPackageConfiguration()
        {
            CommonHelper utilHelper = new CommonHelper(new MsiToBurnLogging());

            var pkgtoregmap = new[]
            {
                new { pid = "proxygwsinstaller", rpath = CommonHelper.PROXYV10_GWS_REG_PATH },
                new { pid = "proxywcinstaller", rpath = CommonHelper.PROXYV10_WC_REG_PATH },
                new { pid = "proxypiminstaller", rpath = CommonHelper.PROXYV11_AUTHMGR_REG_PATH },
                new { pid = "proxywebappsinstaller", rpath = CommonHelper.PROXYV11_WEBAPPS_REG_PATH }
            };

            // A package whose key cannot be read throws, and the empty catch skips it, so
            // LocallyInstalledProxyPackages ends up with only the packages whose configuration was
            // read without error.
            foreach (var pair in pkgtoregmap)
            {
                try
                {
                    var regpath = CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + pair.rpath;
                    var serverProductConfig = new ServerProductConfiguration(regpath, true);
                    var foundProxyPackageInfo = new LocallyInstalledProxyPackageInfo();

                    PrxLog.WriteInfo("ReadProxyServerPackageConfiguration found: ID={0} at Reg='{1}' with PgmDir={2}", pair.pid, pair.rpath, serverProductConfig.ProgramDir);

                    foundProxyPackageInfo.programDir = serverProductConfig.ProgramDir;

                    if (pair.pid == "proxywcinstaller")
                    {
                        // Only the Web Console configuration supplies the IIS secure ports.
                        model.WebSitePorts = serverProductConfig.SecureSitePortList;
                        PrxLog.WriteInfo("Info: WebSitePorts set to {0}; found WC is installed with this configuration", string.Join(",", model.WebSitePorts));
                    }

                    // The SQL location comes from the first readable package configuration while
                    // none is set; later packages do not replace it.
                    if (String.IsNullOrEmpty(model.SqlAdmin.SqlServerAndInstance))
                    {
                        // If no SqlInstance has been set as a forced parameter via command line, use what we found in the configuration
                        model.SqlAdmin.SqlServerAndInstance = serverProductConfig.SqlInstance;
                        model.SqlAdmin.SqlDatabaseName = serverProductConfig.SqlDatabase;
                    }

                    model.LocallyInstalledProxyPackages[pair.pid] = foundProxyPackageInfo;
                }
                catch (Exception)
                {
                }
            }

            // Skipped when resuming from Add/Remove Programs with persisted state, because
            // LoadPersistedContextForResume has already restored the SQL parameters and these
            // reads would replace them.
            if (!((model.Bootstrapper.Command.Resume == ResumeType.Arp) && model.HasResumeStatePersisted))
            {
                try
                { 
                    var regpath = CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH;
                    var serverProductConfig = new ServerProductConfiguration(regpath, true);

                    // The argument selects admin (true) or service (false) parameters; a null
                    // result leaves the model's current object in place, and a failed read is
                    // ignored by the empty catch.
                    ProxyDbHelper.SqlConnectionParameters sqlAdmin = serverProductConfig.ReadAllSqlParameters(true);
                    if (sqlAdmin != null)
                    {
                        model.SqlAdmin = sqlAdmin;
                        PrxLog.WriteInfo("ReadProxyServerPackageConfiguration: Admin DBaccess for SqlInstance = {0} and SqlDatabase = {1} is {2} as user={3}",
                            model.SqlAdmin.SqlServerAndInstance, model.SqlAdmin.SqlDatabaseName, model.SqlAdmin.authType.ToString(), (model.SqlAdmin.authUsername == null) ? "n/a" : model.SqlAdmin.authUsername);
                    }

                    ProxyDbHelper.SqlConnectionParameters sqlService = serverProductConfig.ReadAllSqlParameters(false);
                    if (sqlService != null)
                    {
                        model.SqlService = sqlService;
                        PrxLog.WriteInfo("ReadProxyServerPackageConfiguration: Service DBaccess for SqlInstance = {0} and SqlDatabase = {1} is {2} as user={3}",
                            model.SqlService.SqlServerAndInstance, model.SqlService.SqlDatabaseName, model.SqlService.authType.ToString(), (model.SqlService.authUsername == null) ? "n/a" : model.SqlService.authUsername);
                    }
                }
                catch (Exception)
                {
                }

                // Read the DB Admin credentials from the bundles own Installer RegKey.
                try
                { 
                    // Credentials are read only if a SQL instance is known by now.
                    if (!String.IsNullOrEmpty(model.SqlAdmin.SqlServerAndInstance))
                    {
                        // HKLM Proxy Bundle\Installer not to be cofnfused with Proxy Bundle
                        var regpath = CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH;
                        // Opened in the 32-bit registry view, so on 64-bit Windows the key is
                        // looked up under WOW6432Node.
                        RegistryKey bundleKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(regpath, false);
                        if (bundleKey != null)
                        {
                            RegistryKey installerKey = bundleKey.OpenSubKey("Installer", false);
                            if (installerKey != null)
                            {
                                string strSqlAuth = GetDecodedValue("PROXY_SQLSERVER_AUTHENTICATION", installerKey);
                                string strSqlDbUser = GetDecodedValue("PROXY_SQLSERVER_USERNAME", installerKey);
                                string strSqlDbPwd = GetDecodedValue("PROXY_SQLSERVER_PASSWORD", installerKey);
                                int intSqlAuth = 0;

                                // Username and password are always overwritten, with null if a
                                // value is missing or empty if decryption failed; authType changes
                                // only when the stored text is an integer.
                                model.SqlAdmin.authUsername = strSqlDbUser;
                                model.SqlAdmin.authPassword = strSqlDbPwd;
                                if (Int32.TryParse(strSqlAuth, out intSqlAuth))
                                {
                                    model.SqlAdmin.authType = (SqlAuthenticationType)intSqlAuth;
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    PrxLog.WriteInfo("ReadProxyServerPackageConfiguration hit exception trying to read 'Proxy Bundle\\Installer' registry");
                    PrxLog.WriteException(ex);
                }
                PrxLog.WriteInfo("ReadProxyServerPackageConfiguration exit has SqlInstance = {0} and SqlDatabase = {1}",
                    model.SqlAdmin.SqlServerAndInstance, model.SqlAdmin.SqlDatabaseName);
            }
        }

        /// <summary>
        /// Stores the SQL Server instances the helper finds; the true argument is passed to
        /// Util.FindAvailableSQLServers as it stands.
        /// </summary>
        private void LoadLocalSQLInstances()
        {
            model.LocalSQLInstanceNames = Util.FindAvailableSQLServers(true);
        }

        /// <summary>
        /// Restores the wizard answers saved in the PROXYBUNDLERESUMESTATE Burn variable. Every key
        /// must be present and every numeric value parseable; any miss throws, and Load turns that
        /// into FailInstallException.
        /// </summary>
        private void LoadPersistedContextForResume()
        {
            PrxLog.WriteInfo("DetectionPresenter.LoadPersistedContextForResume()");

            ProxyHelperManaged.InstallUtil encoder = new ProxyHelperManaged.InstallUtil();
            string base64String = model.Bootstrapper.Engine.GetVariableString("PROXYBUNDLERESUMESTATE");
            PrxLog.WriteInfo("DetectionPresenter.LoadPersistedContextForResume(): read {0} characters", (base64String == null) ? 0 : base64String.Length);

            // The saved variable holds base64 text; InstallUtil.DecodeBundleContext turns it into
            // key/value pairs.
            Dictionary<string, string> decodedProperties = encoder.DecodeBundleContext(base64String);
            PrxLog.WriteInfo("DetectionPresenter.LoadPersistedContextForResume(): decoded {0} properties", decodedProperties.Count);

            foreach (KeyValuePair<string, string> param in decodedProperties)
            {
                // Values of keys containing PASSWORD are masked in the log.
                PrxLog.WriteInfo("     Key={0}   Value={1}", param.Key, param.Key.Contains("PASSWORD") ? "********" : param.Value);
            }

            // restore certain key Burn MSI props from the decoded server state
            model.SqlAdmin.SqlServerAndInstance = (string)decodedProperties["PROXY_SQLSERVER_SERVER"];
            model.SqlAdmin.SqlDatabaseName = (string)decodedProperties["PROXY_SQLSERVER_DATABASE"];
            model.SqlAdmin.authType = (SqlAuthenticationType)Int32.Parse((string)decodedProperties["PROXY_SQLSERVER_ADMIN_AUTHENTICATION"]);
            model.SqlAdmin.authUsername = (string)decodedProperties["PROXY_SQLSERVER_ADMIN_USERNAME"];
            model.SqlAdmin.authPassword = (string)decodedProperties["PROXY_SQLSERVER_ADMIN_PASSWORD"];

            // The service connection reuses the admin server and database; only its credentials
            // and auth type are restored separately.
            model.SqlService.SqlServerAndInstance = model.SqlAdmin.SqlServerAndInstance;
            model.SqlService.SqlDatabaseName = model.SqlAdmin.SqlDatabaseName;
            model.SqlService.authType = (SqlAuthenticationType)Int32.Parse((string)decodedProperties["PROXY_SQLSERVER_SERVICE_AUTHENTICATION"]);
            model.SqlService.authUsername = (string)decodedProperties["PROXY_SQLSERVER_SERVICE_USERNAME"];
            model.SqlService.authPassword = (string)decodedProperties["PROXY_SQLSERVER_SERVICE_PASSWORD"];

            model.PIMUserAccount = (string)decodedProperties["PIMACCOUNTNAME"];
            model.PIMUserPassword = (string)decodedProperties["PIMPASSWORD"];
            // Flags are true only for the exact text "1"; anything else, including "true", gives
            // false.
            model.PIMUserIsSet = (((string)decodedProperties["PIMACCOUNTISSET"] == "1") ? true : false);

            model.WebConsoleUserAccount = (string)decodedProperties["WCACCOUNTNAME"];
            model.WebConsoleUserPassword = (string)decodedProperties["WCPASSWORD"];
            model.WebConsoleUserIsSet = (((string)decodedProperties["WCACCOUNTISSET"] == "1") ? true : false);

            model.GatewayUserAccount = (string)decodedProperties["GWSACCOUNTNAME"];
            model.GatewayUserPassword = (string)decodedProperties["GWSPASSWORD"];
            model.GatewayUserIsSet = (((string)decodedProperties["GWSACCOUNTISSET"] == "1") ? true : false);

            model.upgradeSqlExpressInstallation = (((string)decodedProperties["UPGRADESQLEXPRESS"] == "1") ? true : false);
            model.InstallSqlExpress = (((string)decodedProperties["INSTALLSQLEXPRESS"] == "1") ? true : false);

            // Comma-separated keys; an empty value gives a list with one empty string, not an
            // empty list.
            model.GatewayLicenseKeys = new List<string>(((string)decodedProperties["GWSLICENSEKEYS"]).Split(new[] { ',' }));
            // Unlike the other flags, this one expects the text "true".
            model.isTrialLicenseSelected = ((string)decodedProperties["GWSTRIALLICENSESELECTED"] == "true") ? true : false;
            // UInt16.Parse throws for values outside 0 to 65535, for example "70000".
            model.GatewaySSLProtocolPort = UInt16.Parse((string)decodedProperties["GATEWAYSSLPORT"]);
            model.PreferredFQDN = (string)decodedProperties["PREFERREDFQDN"];
            model.OnDemandApplicationAccess = (OnDemandApplicationAccessType)Int32.Parse((string)decodedProperties["ONDEMANDACCESS"]);
            model.CertificateThumbprint = (string)decodedProperties["CERTIFICATE_THUMBPRINT"];
            model.SecretCertThumbprint = (string)decodedProperties["PROXY_SECRETCERTTHUMBPRINT"];

            model.UserRequestedLocalGWSInstall = (UserRequestState)Int32.Parse((string)decodedProperties["USERREQLOCALGWS"]);
            model.UserRequestedLocalWCInstall = (UserRequestState)Int32.Parse((string)decodedProperties["USERREQLOCALWC"]);
            model.UserRequestedLocalPIMInstall = (UserRequestState)Int32.Parse((string)decodedProperties["USERREQLOCALPIM"]);
            model.UserRequestedLocalWEBAPPSInstall = (UserRequestState)Int32.Parse((string)decodedProperties["USERREQLOCALWEBAPPS"]);
            // Restored mode is the one Bootstrapper_DetectComplete sees; Load recomputes it after
            // detection unless it is Remove.
            model.InstallationMode = (InstallationModeEnum)Int32.Parse((string)decodedProperties["BUNDLEINSTALLMODE"]);

            // "443,8443" gives ports 443 and 8443; an empty value makes Int64.Parse throw, which
            // ends the resume load.
            var ports = ((string)decodedProperties["PROXY_IIS_WEBSITE_PORTS"]).Split(new[] { ',' });
            var portlist = new List<long>();
            foreach (var p in ports)
            {
                portlist.Add(Int64.Parse(p));
            }
            model.WebSitePorts = portlist;

            model.Upgradev10tov11 = (string)decodedProperties["PROXY_REMOVE_PIMANDWC_ON_UPGRADE"];
            model.UninstallDriver17 = (string)decodedProperties["PROXY_REMOVE_ODBCDRIVER17"];
            model.UninstallOleDbDriver = (string)decodedProperties["PROXY_REMOVE_OLEDBDRIVER"];

           PrxLog.WriteInfo("DetectionPresenter.LoadPersistedContextForResume(): InstallationMode={0}", model.InstallationMode);
        }

        /// <summary>
        /// Sets WCOSFEATURESPRESENT to "1" only when IIS is installed and IISCfg reports all
        /// required components; otherwise it sets an empty string. The final false argument passes
        /// the value as unformatted.
        /// </summary>
        private void DetectWCOSFeatures()
        {
            PrxLog.WriteInfo("DetectionPresenter.DetectWCOSFeatures");

            try
            {
                bool componentsFound = false;
                MsiToBurnLogging burnMsiLog = new MsiToBurnLogging();
                string portSpec = "";
                try
                {
                    // IIS counts as installed when W3SVC\Parameters has a MajorVersion value; a
                    // missing key or value leaves portSpec empty.
                    var iisMajorVersion = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\W3SVC\\Parameters", false)?.GetValue("MajorVersion");
                    if (iisMajorVersion?.GetType() == typeof(int))
                    {
                        // A DWORD value is read back as int: 10 gives portSpec "#10"; portSpec is
                        // only tested for being non-empty afterwards.
                        portSpec = String.Format("#{0}", iisMajorVersion.ToString());
                    }
                    else if (iisMajorVersion?.GetType() == typeof(string))
                    {
                        int vnum = 0;
                        // A string value counts only if it parses as an integer, so "10" gives
                        // "#10" and "ten" leaves IIS treated as absent.
                        if ((!String.IsNullOrEmpty(iisMajorVersion?.ToString())) &&
                            (int.TryParse(iisMajorVersion.ToString(), out vnum)))
                        {
                            portSpec = String.Format("#{0}", vnum);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Registry errors are logged and treated as IIS not found, so detection
                    // continues.
                    PrxLog.WriteInfo("DetectionPresenter.DetectWCOSFeatures: Error while searching for IIS: {0}", ex.Message);
                }

                if (!string.IsNullOrEmpty(portSpec))
                {
                    IISCfg cfg = IISCfg.CreateInstance(burnMsiLog);
                    List<string> missingComponents;
                    // missingComponents is read only when the check fails, to list the missing
                    // items in the log.
                    bool allComponentsPresent = cfg.VerifyRequiredComponents(out missingComponents);

                    if (allComponentsPresent)
                    {
                        componentsFound = true;
                    }
                    else
                    {
                        PrxLog.WriteInfo("DetectionPresenter.DetectWCOSFeatures: One or more IIS components are mising: {0}", string.Join(",", missingComponents));
                    }
                }
                else
                {
                    PrxLog.WriteInfo("DetectionPresenter.DetectWCOSFeatures: IIS not found");
                }

                model.Bootstrapper.Engine.SetVariableString("WCOSFEATURESPRESENT", componentsFound ? "1" : "", false);
            }
            catch (UtilityException utilEx)
            {
                PrxLog.WriteInfo("DetectionPresenter.DetectWCOSFeatures: exception {0} - {1}", utilEx.Message, utilEx.Output);
                // Only UtilityException is logged and rethrown here; Load then wraps it in
                // FailInstallException.
                throw utilEx;
            }
        }

        /// <summary>
        /// Returns true as soon as any SQL Server instance key starting with "MSSQL." has
        /// Setup\Edition exactly "Express Edition"; the match is case-sensitive and otherwise
        /// false.
        /// </summary>
        private bool DetectSQLExpress()
        {
            PrxLog.WriteInfo("DetectionPresenter.DetectSQLExpress");
            MsiToBurnLogging burnMsiLog = new MsiToBurnLogging();

            try
            {
                using (RegistryKey instanceRootKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\", false))
                {
                    if (instanceRootKey != null)
                    {
                        string[] instanceRoot = instanceRootKey.GetSubKeyNames();
                        if (instanceRoot.Length > 0)
                        {
                            foreach (string instanceKey in instanceRoot)
                            {
                                if (instanceKey.StartsWith("MSSQL."))
                                {
                                    // If an instance has no Setup subkey, setupKey is null and the
                                    // next line throws; the catch below then logs it and the
                                    // method returns false without checking the remaining
                                    // instances.
                                    using (RegistryKey setupKey = instanceRootKey.OpenSubKey(instanceKey.ToString() + "\\Setup\\", false))
                                    {
                                        string edition = (string)setupKey.GetValue("Edition");
                                        if (edition == "Express Edition")
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry error ends the scan with a logged message and a false result.
                PrxLog.WriteInfo("DetectionPresenter.DetectWCOSFeatures: Error while searching for IIS: {0}", ex.Message);
            }
            return false;
        }
    }
}
