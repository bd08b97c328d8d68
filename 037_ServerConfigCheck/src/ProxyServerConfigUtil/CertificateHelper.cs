/*
 * Wraps one CertificateUtils instance, created at construction, and forwards each thumbprint and
 * FQDN lookup to it, returning its CertificateInfo unchanged.
 */
using static Proxy.Log.LogManager;
using System.Security.Cryptography.X509Certificates;
using PrxCertificateLib;

namespace ProxyServerConfigUtil
{
    public class CertificateHelper
    {
        private CertificateUtils _certUtils;

        public CertificateHelper()
        {
            _certUtils = new CertificateUtils();
        }

        public CertificateInfo GetCertificateInfo(string thumbprint, string FQDN)
        {
            return _certUtils.GetCertificateInfo(thumbprint, FQDN);
        }
    }
}
