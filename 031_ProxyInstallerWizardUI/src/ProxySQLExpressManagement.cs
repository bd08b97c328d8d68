using System;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Net.NetworkInformation;
using static Proxy.Log.LogManager;

using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;


namespace ProxyInstallerWizardUI
{
    public class ProxySQLExpressManagement
    {
        public const int SQLDistributionMajorVersion = 15;
        /// <summary>
        /// Build ceiling for the security-only update track. Installed builds at or below it get
        /// the cumulative update, and higher builds are left alone.
        /// </summary>
        public const int SQLGDRDistributionCUIsNewerThan = 2130;
        public const int SQLDistributionBuildNumber = 4430;
        public const string SQLDistributionDescription = "Microsoft SQL Server 2019 (CU32)";

        /// <summary>
        /// True only for the default local SQLEXPRESS instance with a major version below 15, such
        /// as 14.0.1000. A null version yields false.
        /// </summary>
        public static bool IsSqlEligibleForVersionUpgrade(string SqlServerAndInstance, Version instVersion)
        {
            // we only upgrade SQLEXPRESS
            if (String.Compare(SqlServerAndInstance,".\\SQLEXPRESS",StringComparison.OrdinalIgnoreCase)!=0)
                return false;

            // must be something to compare
            if (instVersion == null)
                return false;

            // must be lower than current distribution version
            if (instVersion.Major < SQLDistributionMajorVersion)
            {
                PrxLog.WriteInfo("SQLExpress version {0} is eligible to upgrade to {1}.{2}", instVersion.ToString(), SQLDistributionMajorVersion, SQLDistributionBuildNumber);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies to major 15 only. Security-only track instances use the 2130 ceiling, and other
        /// instances qualify below build 4430, so 15.0.4430 itself is not updated.
        /// </summary>
        public static bool IsSqlEligibleForCumulativeUpdate(string SqlServerAndInstance, Version instVersion, string instDescription)
        {
            // we only upgrade SQLEXPRESS
            if (String.Compare(SqlServerAndInstance, ".\\SQLEXPRESS", StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            // must be something to compare
            if (instVersion == null)
                return false;

            // GDR has different build numbers also for SQL Latest Update so its a bad idea to compare with build number only
            // in this case we patch instances that are equal or less than the GDR build number
            // this could patch an instance that includes the latest SQL CU but is older than the GDR build number
            if (instDescription.IndexOf("RTM-GDR") >= 0)
            {
                // Only the build is compared, so on the security-only track with major 15, build
                // 2130 or below qualifies and anything above is refused even if older than 4430.
                if (instVersion.Major == SQLDistributionMajorVersion && instVersion.Build <= SQLGDRDistributionCUIsNewerThan)
                {
                    PrxLog.WriteInfo("SQLExpress version {0} on GDR track (build {3}) is eligible to cumulative update to {1}.{2}", instVersion.ToString(), SQLDistributionMajorVersion, SQLDistributionBuildNumber, instVersion.Build);
                    return true;
                }
                else
                {
                    PrxLog.WriteInfo("SQLExpress version {0} is NOT eligible to cumulative update because its on the GDR track ({1}) newer than this CU", instVersion.ToString(), instDescription);
                    return false;
                }
            }
            else if (instVersion.Major == SQLDistributionMajorVersion && instVersion.Build < SQLDistributionBuildNumber)
            {
                PrxLog.WriteInfo("SQLExpress version {0} is eligible to cumulative update to {1}.{2}", instVersion.ToString(), SQLDistributionMajorVersion, SQLDistributionBuildNumber);
                return true;
            }

            // Other major versions fall through here, including newer ones like 16.
            return false;
        }
    }
}
