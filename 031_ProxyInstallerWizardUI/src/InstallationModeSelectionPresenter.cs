/*
 * Backs the page where the user picks an installation mode and whether to install SQL Express.
 * Load checks OS compatibility, and compares the installed versions of the four packages with the
 * bundle version and the model's minimum version; it may force or restrict the mode. Load also
 * clears the SQL Express option when local SQL instances exist. Validate repeats the OS and
 * version checks for modes that install components and refuses SQL Express when old database files
 * remain. SaveState copies the view's choices into the model.
 */
using static Proxy.Log.LogManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    public class InstallationModeSelectionPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model;
        private IFeatureSelectionView view;
        private INotificationView notificationView;

        /// <summary>
        /// Filled only in Load's compatible-OS branch; a missing installed version becomes 0.0, so
        /// a Major of 0 means not installed.
        /// </summary>
        private System.Version VersionCurrent;
        private System.Version PIMInstalledVersion;
        private System.Version WCInstalledVersion;
        private System.Version GWSInstalledVersion;
        private System.Version WEBAPPSInstalledVersion;
        public InstallationModeSelectionPresenter(IFeatureSelectionView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Installation Mode";
            PageDescription = "Select the type of installation to perform.";

            model = Model;
            view = View;
            notificationView = NotificationView;
        }

        public override async Task Load()
        {
            await Task.Run(() =>
            {

                string reason = "";
                
                // The OS check is skipped when the bootstrapper is told to skip it for testing; an
                // incompatible OS forces the new-database-only mode and restricts the view to it.
                if ((!model.Bootstrapper.SkipFeatureWhenTesting(TestFeature.OSVersion))
                    && !BundleUtils.OSIsCompatibleWithBundleInstaller(model, ref reason))
                {
                    //If the OS check fail then set the selection to database only.
                    model.InstallationMode = InstallationModeEnum.NewDatabaseOnly;
                    view.RestrictSelectionToNewDatabaseOnly = true;
                }
                else
                {
                    VersionCurrent = System.Version.Parse(model.Bootstrapper.Engine.GetVariableString("WixBundleVersion")) ?? new System.Version(0, 0);
                    PIMInstalledVersion = model.PackagesInfo["proxypiminstaller"].InstalledVersion ?? new System.Version(0, 0);
                    WCInstalledVersion = model.PackagesInfo["proxywcinstaller"].InstalledVersion ?? new System.Version(0, 0);
                    GWSInstalledVersion = model.PackagesInfo["proxygwsinstaller"].InstalledVersion ?? new System.Version(0, 0);
                    WEBAPPSInstalledVersion = model.PackagesInfo["proxywebappsinstaller"].InstalledVersion ?? new System.Version(0, 0);

                    // Only the first installed package, in the order PIM, web console, gateway
                    // server, web apps, is compared. A version above VersionMin and up to the
                    // bundle version sets hardBlock; one above the bundle version sets softBlock;
                    // one at or below VersionMin sets neither. For example, with minimum 10.0 and
                    // bundle 11.2, an installed 11.0 hard-blocks, 12.0 soft-blocks, and 9.5 leaves
                    // the mode alone.
                    bool softBlock = false;
                    bool hardBlock = false;

                    //Compares the Components with the current version.
                    if (PIMInstalledVersion.Major > 0)
                    {
                        if ((PIMInstalledVersion > model.VersionMin) && (PIMInstalledVersion <= VersionCurrent)) { hardBlock = true; }
                        else if (PIMInstalledVersion > VersionCurrent) { softBlock = true; }
                    }
                    else if (WCInstalledVersion.Major > 0)
                    {
                        if ((WCInstalledVersion > model.VersionMin) && (WCInstalledVersion <= VersionCurrent)) { hardBlock = true; }
                        else if (WCInstalledVersion > VersionCurrent) { softBlock = true; }
                    }
                    else if (GWSInstalledVersion.Major > 0)
                    {
                        if ((GWSInstalledVersion > model.VersionMin) && (GWSInstalledVersion <= VersionCurrent)) { hardBlock = true; }
                        else if (GWSInstalledVersion > VersionCurrent) { softBlock = true; }
                    }
                    else if (WEBAPPSInstalledVersion.Major > 0)
                    {
                        if ((WEBAPPSInstalledVersion > model.VersionMin) && (WEBAPPSInstalledVersion <= VersionCurrent)) { hardBlock = true; }
                        else if (WEBAPPSInstalledVersion > VersionCurrent) { softBlock = true; }
                    }

                    // A newer installation restricts the page to a new database only; an
                    // upgradable one forces continuing the existing installation and restricts the
                    // view to modifying it.
                    if (softBlock)
                    {
                        //If the components are new then set the selection to database only.
                        model.InstallationMode = InstallationModeEnum.NewDatabaseOnly;
                        view.RestrictSelectionToNewDatabaseOnly = true;
                    }
                    else if (hardBlock)
                    {
                        model.InstallationMode = InstallationModeEnum.ContinueInstallation;
                        view.RestrictSelectionToModifyExistingInstallation = true;
                    }
                }

                view.InstallationMode = model.InstallationMode;
                view.InstallSqlExpress = model.InstallSqlExpress;

                //installing sql express with an existing instance causes setup failures, so make sure they are not both selected
                bool instanceExists = false;

                // Any local SQL instance clears the SQL Express option. Only a named instance
                // whose part after the backslash is SQLEXPRESS in any letter case, such as
                // HOST\sqlexpress, marks SQL Express as present; a name without a backslash never
                // counts.
                foreach (string sqlinstance in model.LocalSQLInstanceNames)
                {
                    view.InstallSqlExpress = false;
                    int slashPos = sqlinstance.IndexOf('\\');
                    if (slashPos >= 0 && sqlinstance.Substring(slashPos + 1).ToUpper() == "SQLEXPRESS")
                        instanceExists = true;
                }

                view.SQLExpressAlreadyPresent = instanceExists;

            });
        }
        public override async Task Validate()
        {
            await Task.Run(() =>
            {
                // These checks run only for modes that install or change components, and each can
                // be skipped for testing. DetectPreviousVersions relies on the version fields that
                // Load filled.
                if (view.InstallationMode != InstallationModeEnum.NewDatabaseOnly &&
                    view.InstallationMode != InstallationModeEnum.DetectInstallationMode &&
                    view.InstallationMode != InstallationModeEnum.Remove)
                {

                    if (!model.Bootstrapper.SkipFeatureWhenTesting(TestFeature.OSVersion))
                        DetectOSVersion();

                    if (!model.Bootstrapper.SkipFeatureWhenTesting(TestFeature.PreviousVersions))
                        DetectPreviousVersions();

                }

                //make sure they're not trying to install SQL express over the top of previous SQL express
                if (view.InstallSqlExpress)
                {
                    // One fixed data-file path for each SQL Server folder from MSSQL13 through
                    // MSSQL16; the first path that exists stops validation with a message naming
                    // it.
                    List<string> paths = new List<string>();
                    paths.Add(@"C:\Program Files\Microsoft SQL Server\MSSQL13.SQLEXPRESS\MSSQL\DATA\RemoteControlGatewayDb.mdf");
                    paths.Add(@"C:\Program Files\Microsoft SQL Server\MSSQL14.SQLEXPRESS\MSSQL\DATA\RemoteControlGatewayDb.mdf");
                    paths.Add(@"C:\Program Files\Microsoft SQL Server\MSSQL15.SQLEXPRESS\MSSQL\DATA\RemoteControlGatewayDb.mdf");
                    paths.Add(@"C:\Program Files\Microsoft SQL Server\MSSQL16.SQLEXPRESS\MSSQL\DATA\RemoteControlGatewayDb.mdf");

                    foreach (string path in paths)
                    {
                        if (File.Exists(path))
                            throw new Exception(string.Format("It appears SQL Express was previously installed and uninstalled.  " +
                                "This did not remove the previous database files, which must be deleted before SQL Express can be installed again.  " +
                                "Please delete the file {0} and related files.", path));
                    }
                }
            });
        }

        /// <summary>
        /// Copies the view's SQL Express choice and mode into the model; Validate reads the view
        /// but does not write the model.
        /// </summary>
        public override async Task SaveState()
        {
            await Task.Run(() =>
            {
                
                model.InstallSqlExpress = view.InstallSqlExpress;
                model.InstallationMode = view.InstallationMode;

            });
        }

        /// <summary>
        /// Used to detect the current OS and check if compatible with the installation
        /// </summary>
        private void DetectOSVersion()
        {
            string reason = "";
            // Throws with the reason text that the compatibility check filled in.
            if (!BundleUtils.OSIsCompatibleWithBundleInstaller(model, ref reason))
                throw new Exception(reason);
        }

        /// <summary>
        /// Checks if the installed components version is compatible with this installer.
        /// throws exception if there's compatibility issue.
        /// </summary>
        private void DetectPreviousVersions()
        {
            // Only the web console and gateway server are checked here. Too-old versions (at or
            // below VersionMin) are collected into one message, one line per component, while a
            // version newer than the bundle throws at once. For example, both components at or
            // below the minimum give a two-line message, thrown at the end.
            StringBuilder HardBlock = new StringBuilder();
            if (WCInstalledVersion.Major > 0)
            {
                if (WCInstalledVersion <= model.VersionMin)
                {
                    HardBlock.AppendFormat("The currently installed version of " + BrandInfoManaged.Resource1.ProductName + " Web Console {0} cannot be upgraded. Please, uninstall it and perform a clean installation of version {1}."
                        , BundleUtils.FormatVersionString(WCInstalledVersion)
                        , BundleUtils.FormatVersionString(VersionCurrent));
                }
                if (WCInstalledVersion > VersionCurrent)
                {
                    throw new Exception(string.Format("A newer version of " + BrandInfoManaged.Resource1.ProductName + " Web Console {0} detected. You need to uninstall it first before installing this version {1}."
                        , BundleUtils.FormatVersionString(WCInstalledVersion)
                        , BundleUtils.FormatVersionString(VersionCurrent)));
                }
            }

            if (GWSInstalledVersion.Major > 0)
            {
                if (GWSInstalledVersion <= model.VersionMin)
                {
                    if(HardBlock.Length > 0)
                    {
                        HardBlock.AppendLine();
                    }
                    HardBlock.AppendFormat("The currently installed version of " + BrandInfoManaged.Resource1.ProductName + " Gateway Server {0} cannot be upgraded. Please, uninstall it and perform a clean installation of version {1}."
                        , BundleUtils.FormatVersionString(GWSInstalledVersion)
                        , BundleUtils.FormatVersionString(VersionCurrent));
                }
                if (GWSInstalledVersion > VersionCurrent)
                {
                    throw new Exception(string.Format("A newer version of " + BrandInfoManaged.Resource1.ProductName + " Gateway Server {0} detected. You need to uninstall it first before installing this version {1}."
                        , BundleUtils.FormatVersionString(GWSInstalledVersion)
                        , BundleUtils.FormatVersionString(VersionCurrent)));
                }
            }

            if (HardBlock.Length > 0)
            {
                throw new Exception(HardBlock.ToString());
            }
        }
    }
}
