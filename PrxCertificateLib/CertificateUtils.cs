using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CERTENROLLLib;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace PrxCertificateLib
{
    /// <summary>
    /// Finds, makes and secures the server certificates in the machine's personal store
    /// (LocalMachine\My).
    /// </summary>
    public class CertificateUtils
    {
        private static X509Certificate2 Find(string thumbprint)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => string.Equals(c.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The certificates that name the FQDN: exactly (MatchingFQDN) or through a wildcard
        /// such as *.example.com.
        /// </summary>
        public List<CertificateInfo> FindMatchingCertificates(string FQDN)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                string domain = FQDN.Substring(FQDN.IndexOf('.') + 1);
                return store.Certificates.Cast<X509Certificate2>()
                    .Where(c => CertificateInfo.DnsNamesOf(c).Any(n => string.Equals(n, FQDN, StringComparison.OrdinalIgnoreCase) || string.Equals(n, "*." + domain, StringComparison.OrdinalIgnoreCase)))
                    .Select(c => new CertificateInfo(c, FQDN)).ToList();
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Null when the store holds no certificate with this thumbprint (any case).
        /// </summary>
        public CertificateInfo GetCertificateInfo(string Thumbprint, string FQDN = null)
        {
            X509Certificate2 certificate = Find(Thumbprint);
            return certificate == null ? null : new CertificateInfo(certificate, FQDN);
        }

        /// <summary>
        /// The certificate is in the store and issued by itself.
        /// </summary>
        public bool IsCertificateSelfSigned(string Thumbprint)
        {
            X509Certificate2 certificate = Find(Thumbprint);
            return certificate != null && certificate.SubjectName.RawData.SequenceEqual(certificate.IssuerName.RawData);
        }

        /// <summary>
        /// Makes a 2048-bit RSA server certificate for the name and DNS names, valid five years,
        /// puts it with its private key in LocalMachine\My (and, if asked, in the trusted roots)
        /// and returns its thumbprint.
        /// </summary>
        public string CreateSelfSignedCertificate(CX500DistinguishedName SubjectName, List<string> DnsNames, string FriendlyName, bool AddToTrustedRoots)
        {
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            // Mono's store gives the key to BoringSSL as PKCS#8 with D padded to the modulus' 256 bytes
            // and DP, DQ and QInv to 128; a padded value that starts with a zero byte and then one
            // below 0x80 is not minimal DER, BoringSSL rejects the key and the certificate read back
            // has none. Keys with such short values are drawn again.
            AsymmetricCipherKeyPair keys;
            RsaPrivateCrtKeyParameters privateKey;
            do
            {
                keys = keyGenerator.GenerateKeyPair();
                privateKey = (RsaPrivateCrtKeyParameters)keys.Private;
            }
            while (privateKey.Exponent.BitLength < 2040 || new[] { privateKey.DP, privateKey.DQ, privateKey.QInv }.Any(v => v.BitLength < 1016));

            X509Name subject = X509Name.GetInstance(Asn1Object.FromByteArray(SubjectName.RawData));
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            generator.SetIssuerDN(subject);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(5));
            generator.SetPublicKey(keys.Public);
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(DnsNames.Select(n => new GeneralName(GeneralName.DnsName, n)).ToArray()));
            Org.BouncyCastle.X509.X509Certificate generated = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

            string password = Guid.NewGuid().ToString();
            Pkcs12Store pkcs12 = new Pkcs12StoreBuilder().Build();
            // The entry's alias is the friendly name that the store shows.
            pkcs12.SetKeyEntry(FriendlyName ?? "", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(generated) });
            byte[] pfx;
            using (MemoryStream stream = new MemoryStream())
            {
                pkcs12.Save(stream, password.ToCharArray(), random);
                pfx = stream.ToArray();
            }
            X509Certificate2 certificate = new X509Certificate2(pfx, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            // Mono's machine store keeps only the certificate; it finds the key in the machine's key
            // container named after the hash of the certificate's signed part.
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(SHA256.Create().ComputeHash(generated.GetTbsCertificate())).Replace("-", ""), Flags = CspProviderFlags.UseMachineKeyStore });
            key.ImportParameters(DotNetUtilities.ToRSAParameters(privateKey));
            key.PersistKeyInCsp = true;

            AddToStore(StoreName.My, certificate);
            if (AddToTrustedRoots)
            {
                AddToStore(StoreName.Root, new X509Certificate2(certificate.RawData));
            }
            return certificate.Thumbprint;
        }

        private static void AddToStore(StoreName name, X509Certificate2 certificate)
        {
            X509Store store = new X509Store(name, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Lets the Windows account read the certificate's private key.
        /// </summary>
        public void SetPrivateKeyAccessRightReadForTheUser(string Thumbprint, string UserAccount)
        {
            X509Certificate2 certificate = Find(Thumbprint) ?? throw new Exception(string.Format("Certificate '{0}' is not in the machine's store", Thumbprint));
            CspKeyContainerInfo key = ((RSACryptoServiceProvider)certificate.PrivateKey).CspKeyContainerInfo;
            CspParameters parameters = new CspParameters(key.ProviderType, key.ProviderName, key.KeyContainerName)
            {
                Flags = CspProviderFlags.UseExistingKey | CspProviderFlags.UseMachineKeyStore,
                CryptoKeySecurity = key.CryptoKeySecurity,
            };
            parameters.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(UserAccount, CryptoKeyRights.GenericRead, AccessControlType.Allow));
            using (new RSACryptoServiceProvider(parameters))
            {
            }
        }

        /// <summary>
        /// Lets the IIS worker processes (IIS_IUSRS) read the certificate's private key.
        /// </summary>
        public void SetPrivateKeyAccessRightReadForTheIIS(string Thumbprint)
        {
            SetPrivateKeyAccessRightReadForTheUser(Thumbprint, "IIS_IUSRS");
        }
    }
}
