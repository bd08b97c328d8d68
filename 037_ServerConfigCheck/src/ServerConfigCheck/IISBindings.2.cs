/*
 * Holds one IIS binding as protocol, port and certificate; ShallowCopy uses MemberwiseClone, so a
 * copy shares the same CertificateInfo object.
 */
using PrxCertificateLib;

namespace ServerConfigCheck
{
    class IISBindings
    {
        public string protocol;
        public string port;
        public CertificateInfo cert;

        public IISBindings(string _protocol, string _port, CertificateInfo _cert)
        {
            protocol = _protocol;
            port = _port;
            cert = _cert;
        }

        public IISBindings ShallowCopy()
        {
            return (IISBindings)this.MemberwiseClone();
        }
    }
}
