using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace PrxCertificateLib
{
    /// <summary>
    /// What the installers show and check of one certificate in the machine's store, measured
    /// against the host name (FQDN) the server products are reached by.
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, the encoding the store keeps certificates in.
        /// </summary>
        public const int DefaultEncodingType = 0x00010001;

        public CertificateInfo()
        {
        }

        public CertificateInfo(X509Certificate2 certificate, string FQDN)
        {
            Thumbprint = certificate.Thumbprint;
            CommonName = certificate.GetNameInfo(X509NameType.SimpleName, false);
            FriendlyName = certificate.FriendlyName;
            Issuer = certificate.GetNameInfo(X509NameType.SimpleName, true);
            NotBefore = certificate.NotBefore;
            ExpirationDate = certificate.NotAfter;
            RawData = certificate.RawData;
            HasPrivateKey = certificate.HasPrivateKey;
            DnsNames = DnsNamesOf(certificate);
            MatchingFQDN = FQDN != null && DnsNames.Any(n => string.Equals(n, FQDN, StringComparison.OrdinalIgnoreCase));

            using (X509Chain chain = new X509Chain(true))
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                Valid = chain.Build(certificate);
                ValidationStatus = chain.ChainStatus.Length == 0 ? "Valid" : string.Join(", ", chain.ChainStatus.Select(s => s.Status.ToString()));
            }
            List<string> errors = new List<string>();
            if (!HasPrivateKey)
            {
                errors.Add("The machine holds no private key for it.");
            }
            if (NotBefore > DateTime.Now)
            {
                errors.Add(string.Format("It is not valid before {0}.", NotBefore));
            }
            if (ExpirationDate < DateTime.Now)
            {
                errors.Add(string.Format("It expired on {0}.", ExpirationDate));
            }
            ValidationStatusOnlyErrors = string.Join("\n", errors);
            CanBeUsed = errors.Count == 0;
        }

        public string Thumbprint { get; set; }
        public string CommonName { get; set; }
        public string FriendlyName { get; set; }
        public string Issuer { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime ExpirationDate { get; set; }
        public byte[] RawData { get; set; }
        public int EncodingType { get; set; } = DefaultEncodingType;
        public bool HasPrivateKey { get; set; }
        public List<string> DnsNames { get; set; } = new List<string>();

        /// <summary>
        /// One of the certificate's names is the FQDN itself.
        /// </summary>
        public bool MatchingFQDN { get; set; }

        /// <summary>
        /// The chain up to a trusted root builds.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// The server can use it now: it holds the private key and is within its dates. A
        /// self-signed certificate can be used.
        /// </summary>
        public bool CanBeUsed { get; set; }

        /// <summary>
        /// The chain's status, "Valid" when it builds.
        /// </summary>
        public string ValidationStatus { get; set; }

        /// <summary>
        /// Why the server cannot use it, one reason a line; empty when it can.
        /// </summary>
        public string ValidationStatusOnlyErrors { get; set; } = "";

        public string Description
        {
            get { return CertificateDescription(CommonName, FriendlyName, ExpirationDate); }
        }

        public static string CertificateDescription(string CommonName, string FriendlyName, DateTime ExpirationDate)
        {
            return string.Format("{0}{1}, expires {2:d}", CommonName, string.IsNullOrEmpty(FriendlyName) ? "" : " (" + FriendlyName + ")", ExpirationDate);
        }

        /// <summary>
        /// The common name and the DNS names of the subject alternative name extension.
        /// </summary>
        internal static List<string> DnsNamesOf(X509Certificate2 certificate)
        {
            List<string> names = new List<string> { certificate.GetNameInfo(X509NameType.SimpleName, false) };
            System.Security.Cryptography.X509Certificates.X509Extension alternativeNames = certificate.Extensions["2.5.29.17"];
            if (alternativeNames != null)
            {
                names.AddRange(GeneralNames.GetInstance(Asn1Object.FromByteArray(alternativeNames.RawData)).GetNames()
                    .Where(n => n.TagNo == GeneralName.DnsName).Select(n => ((IAsn1String)n.Name).GetString()));
            }
            return names;
        }
    }
}
