/*
 * Turns raw certificate bytes, plus an optional certificate error, into a titled table of labelled
 * rows for a gateway status view. Derived helpers get a shared logger at construction and call
 * GenerateCertificateData. Each certificate field becomes one row with a fixed sort order. Fields
 * whose reading can throw are wrapped, so one bad field is logged or dropped without losing the
 * rest of the table. Error rows come after the certificate rows. Null bytes give a header with
 * only the error rows, or no rows at all.
 */
using Proxy.Entity.Web;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using ProxySDKv10;
using Proxy.Interface.Log;
using Proxy.Log;

namespace Proxy.SDK
{
    public abstract class HelperBase
    {
        #region local properties
        /// <summary>
        /// Taken from LogManager once per instance and used only to record warnings when a date or
        /// version field cannot be read.
        /// </summary>
        protected IPrxLog PrxLog { get; private set; }
        #endregion

        #region constructor
        /// <summary>
        /// Being internal, this constructor lets only types in the same assembly derive from this
        /// public class.
        /// </summary>
        internal HelperBase()
        {
            // get logging object
            PrxLog = LogManager.PrxLog;
        }
        #endregion

        #region local methods
        /// <summary>
        /// used to return certificate data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="certError"></param>
        /// <returns></returns>
        protected Proxy.Entity.Web.GatewayStats GenerateCertificateData(byte[] data, IProxyCertError certError = null)
        {
            var gatewayStats = new Proxy.Entity.Web.GatewayStats();
            var gatewayStatsItems = new Proxy.Entity.Web.GatewayStatsItemCollection();
            gatewayStats.DisplayHeader = true;
            gatewayStats.Header = "SSL Certificate";

            if (data != null)
            {
                // Bytes that do not parse as a certificate make this constructor throw, and
                // nothing here catches that, so the exception reaches the caller.
                X509Certificate2 x509 = new X509Certificate2(data);
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Common Name", SettingSortOrder = 1, SettingValue = x509.GetNameInfo(X509NameType.SimpleName, forIssuer: false) });
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Subject", SettingSortOrder = 2, SettingValue = !String.IsNullOrEmpty(x509.IssuerName.Name) ? x509.SubjectName.Name : string.Empty });
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Thumbprint", SettingSortOrder = 3, SettingValue = x509.Thumbprint });
                String san = "";
                // Subject Alternative Name(s)
                // San will not show up on cert viewer unless we request it explicitly
                foreach (var ext in x509.Extensions)
                {
                    // This is the standard Subject Alternative Name extension identifier.
                    // Format(false) renders it on a single line, and the break keeps only the
                    // first match. If there is no match, the row is still added with an empty
                    // value.
                    if (ext.Oid.Value == "2.5.29.17")
                    {
                        san = new System.Security.Cryptography.AsnEncodedData(ext.Oid, ext.RawData).Format(false);
                        break;
                    }
                }
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Subject Alternative Name(s)", SettingSortOrder = 4, SettingValue = san });
                // When this read throws, the row with sort order 5 is left out and the later rows
                // keep their fixed orders, so the sort sequence can have gaps.
                try // crashes in certain scenarios
                {
                    gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Valid from", SettingSortOrder = 5, SettingValue = x509.NotBefore.ToString("F") });
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("Error reading certificate Valid From Date, with error: " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
                try // crashes in certain scenarios
                {
                    gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Valid to", SettingSortOrder = 6, SettingValue = x509.NotAfter.ToString("F") });
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("Error reading certificate Valid To Date, with error: " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Issuer", SettingSortOrder = 7, SettingValue = x509.GetNameInfo(X509NameType.SimpleName, forIssuer: true) });
                // This is the fallback value, and it is null when the key has no OID or friendly
                // name.
                String publicKeyAlgorithm = x509.PublicKey?.Oid?.FriendlyName;
                try
                {
                    // Reading Key can throw for some key types, and the empty catch keeps the
                    // fallback. For example, an algorithm name starting with "RSA" and a 2048-bit
                    // key gives "RSA (2048 Bits)".
                    if (x509.PublicKey.Key != null && x509.PublicKey.Key.KeyExchangeAlgorithm != null)
                    {
                        publicKeyAlgorithm = (x509.PublicKey.Key.KeyExchangeAlgorithm.StartsWith("RSA") ? "RSA" : x509.PublicKey.Key.KeyExchangeAlgorithm) + " (" + x509.PublicKey.Key.KeySize.ToString() + " Bits)";
                    }

                }
                catch (Exception)
                {
                }
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Public key algorithm", SettingSortOrder = 8, SettingValue = publicKeyAlgorithm });
                // Without a friendly name this row is skipped entirely, so sort order 9 is
                // missing.
                if (x509.SignatureAlgorithm != null && !string.IsNullOrEmpty(x509.SignatureAlgorithm.FriendlyName))
                {
                    gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Signature algorithm", SettingSortOrder = 9, SettingValue = x509.SignatureAlgorithm.FriendlyName });
                }
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Serial number", SettingSortOrder = 10, SettingValue = String.IsNullOrEmpty(x509.SerialNumber) ? String.Empty : x509.SerialNumber });
                try // crashes in certain scenarios
                {
                    gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Version", SettingSortOrder = 11, SettingValue = "V" + x509.Version.ToString() });
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("Error reading certificate Verion, with error: " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            if (certError != null)
            {
                // Renders the code as eight uppercase hex digits, so an error of 255 shows as
                // "0x000000FF". The description beside it comes from GatewayHelper.
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Certificate Error", SettingSortOrder = 12, SettingValue = String.Format("0x{0:X8}", certError.error) });
                gatewayStatsItems.Add(new GatewayStatsItem { SettingDescription = "Error Description", SettingSortOrder = 13, SettingValue = GatewayHelper.GetProxyErrorInfo(certError.error) });
            }
            // The collection is attached even when it is empty, so callers always get a non-null
            // Items.
            gatewayStats.Items = gatewayStatsItems;
            return gatewayStats;
        }
        #endregion
    }
}
