// Stand-in for the CERTENROLLLib interop types CX500DistinguishedName and X500NameFlags of Windows
// CertEnroll. Encoding a name is handed on to the framework's X500DistinguishedName.
using System.Security.Cryptography.X509Certificates;

namespace CERTENROLLLib
{
    public enum X500NameFlags
    {
        XCN_CERT_X500_NAME_STR = 3,
    }

    public class CX500DistinguishedName
    {
        private X500DistinguishedName name;

        /// <summary>
        /// Parses a name such as CN=host.example.com; a value may be quoted.
        /// </summary>
        public void Encode(string strName, X500NameFlags nameFlags = X500NameFlags.XCN_CERT_X500_NAME_STR)
        {
            name = new X500DistinguishedName(strName);
        }

        public string Name
        {
            get { return name?.Name; }
        }

        /// <summary>
        /// The DER encoding of the name.
        /// </summary>
        public byte[] RawData
        {
            get { return name?.RawData; }
        }
    }
}
