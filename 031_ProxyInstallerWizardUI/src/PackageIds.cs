namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Ids must match package ids in the bundle manifest exactly, including case.
  /// </summary>
  public static class PackageIds
  {
    /// <summary>
    /// Package Id for the WC.
    /// </summary>
    public const string WC = "proxywcinstaller";

    /// <summary>
    /// Package Id for the GWS.
    /// </summary>
    public const string GWS = "proxygwsinstaller";

    /// <summary>
    /// Package Id for the PIM.
    /// </summary>
    public const string PIM = "proxypiminstaller";

    /// <summary>
    /// Package Id for the WEBAPPS.
    /// </summary>
    public const string WEBAPPS = "proxywebappsinstaller";

    /// <summary>
    /// Package Id for SQLExpress.
    /// </summary>
    public const string SQLExpressCleanInstall = "sqlexpresscleaninstall";

    /// <summary>
    /// Package Id for SQLExpress.
    /// </summary>
    public const string SQLExpressUpgradeInstall = "sqlexpressupgradeinstall";

    /// <summary>
    /// Package Id for SQLExpress.
    /// </summary>
    public const string SQLExpressCumulativeUpdate = "sqlexpresscumulativeupdate";

    /// <summary>
    /// Package ID for the ProxyDB Package
    /// </summary>
    public const string Package_DBInstaller = "proxydbinstaller";

    /// <summary>
    /// Package ID for the WCOSFeatures
    /// </summary>
    public const string WCOSFeatures = "proxywcosfeatures";

    /// <summary>
    /// Package ID for the WCOSFeatures GUI
    /// </summary>
    public const string WCOSFeaturesGUI = "proxywcosfeaturesgui";

    /// <summary>
    /// Package ID for the Proxy Perflight check
    /// </summary>
    public const string ProxyInstallPreflight = "proxyinstallpreflight";

    /// <summary>
    /// Package ID Package ID for the Proxy settings
    /// </summary>
    public const string BundleSettings = "proxybundlesettings";


    /// <summary>
    /// Package ID for the SQLExpress Driver package
    /// </summary>
    public const string Package_SQLODBC = "sqlodbc";

    /// <summary>
    /// Package ID for the SQLExpress Ole Db Driver package
    /// </summary>
    public const string Package_SQLMSOleDb = "sqlmsoledb";

    /// <summary>
    /// Package ID for the NETFX package for bootstrapper
    /// </summary>
    public const string NetfxForBootstrapper = "NetfxForBootstrapper";

    /// <summary>
    /// Package ID for the VC++ 2013 Redistributable packages
    /// </summary>
    public const string VCRedist_v12 = "visualcredistribution_v12_x86";

    /// <summary>
    /// Package ID for the VC+ 2017 or 2019 Redist packages
    /// Both X64 and X86 are installed
    /// </summary>
    public const string VCRedist_x86 = "visualcredistribution_x86";
    /// <summary>
    /// The x86 and x64 runtimes are both installed, so each has its own id.
    /// </summary>
    public const string VCRedist_x64 = "visualcredistribution_x64";

    /// <summary>
    /// Package ID for the .Net Core and .net Desktop Runtime extracted from the dotnet-hosting-5.0.7-win.exe
    /// </summary>
    public const string NetCoreDesktopRuntime_x64 = "dotnetdesktopruntime_x64";
    /// <summary>
    /// Runtimes for the hosted web components, both x64 only.
    /// </summary>
    public const string AspNetCoreRuntime_x64 = "aspnetcoreruntime_x64";
  }
}
