using System;

namespace ProxyInstallerWizardUI
{
    public static class BundleUtils
    {
        /// <summary>
        /// The oldest Windows the server products install on: 64-bit Windows 10 or Windows Server
        /// 2016, both version 10.0.
        /// </summary>
        public static readonly Version MinimumWindowsVersion = new Version(10, 0);

        /// <summary>
        /// Major.Minor.Build, as the products show their versions.
        /// </summary>
        public static string FormatVersionString(Version version)
        {
            return version.Build >= 0 ? string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build) : version.ToString(2);
        }

        /// <summary>
        /// Checks the engine's VersionNT64, which the engine sets only on 64-bit Windows. On
        /// false, reason says why.
        /// </summary>
        public static bool OSIsCompatibleWithBundleInstaller(IGWSystemInstallationModel model, ref string reason)
        {
            Version windows = null;
            if (model.Bootstrapper.Engine.ContainsVariable("VersionNT64"))
            {
                Version.TryParse(model.Bootstrapper.Engine.GetVariableString("VersionNT64").TrimStart('v'), out windows);
            }
            if (windows == null || windows < MinimumWindowsVersion)
            {
                reason = "This installation requires a 64-bit edition of Windows Server 2016, Windows 10 or later.";
                return false;
            }
            return true;
        }
    }
}
