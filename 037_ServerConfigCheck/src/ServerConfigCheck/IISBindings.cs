using PrxCertificateLib;

namespace ServerConfigCheck
{
    /// <summary>
    /// A class to represent a protocol+port+certificate binding for an IIS website
    /// </summary>
    class IISBindings
    {
        public string protocol;
        public string port;
        public CertificateInfo cert;
        public IISBindings(string _protocol, string _port, CertificateInfo _cert)
        { protocol = _protocol; port = _port; cert = _cert; }
        /// <summary>
        /// The copy shares the same CertificateInfo instance. Only the three fields are duplicated.
        /// </summary>
        public IISBindings ShallowCopy()
        {
            return this.MemberwiseClone() as IISBindings;
        }
    }
}
