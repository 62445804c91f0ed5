using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// An X.509 certificate: either read from PEM or DER, or under construction until <see cref="Sign"/>.
    /// </summary>
    public class OpenSslWrapperX509Cert : OpenSslWrapperBase
    {
        private X509Certificate m_Certificate;
        private X509Name m_Subject;
        private X509Name m_Issuer;
        private DateTime m_NotBefore;
        private DateTime m_NotAfter;
        private int m_Version = 2;
        private int m_SerialNumber;
        private OpenSslWrapperCryptoKey m_PublicKey;
        private readonly List<OpenSslWrapperX509Extension> m_Extensions = new List<OpenSslWrapperX509Extension>();

        /// <summary>
        /// Creates an empty certificate to be filled and signed.
        /// </summary>
        public OpenSslWrapperX509Cert()
            : base(true)
        {
        }

        /// <summary>
        /// Reads a PEM certificate; text before the PEM block is skipped.
        /// </summary>
        public OpenSslWrapperX509Cert(OpenSslWrapperBio bio)
            : this(bio, null, true)
        {
        }

        /// <summary>
        /// Reads a PEM certificate.
        /// </summary>
        /// <param name="bio">The PEM text.</param>
        /// <param name="owner">Whether <see cref="OpenSslWrapperBase.Dispose"/> releases the certificate.</param>
        public OpenSslWrapperX509Cert(OpenSslWrapperBio bio, bool owner)
            : this(bio, null, owner)
        {
        }

        /// <summary>
        /// Reads a PEM certificate.
        /// </summary>
        /// <param name="bio">The PEM text.</param>
        /// <param name="handler">Password callback (certificates are not encrypted; kept for the PEM reader).</param>
        /// <param name="owner">Whether <see cref="OpenSslWrapperBase.Dispose"/> releases the certificate.</param>
        public OpenSslWrapperX509Cert(OpenSslWrapperBio bio, PasswordHandler handler, bool owner)
            : base(owner)
        {
            m_Certificate = PemCodec.Read(bio.Peek(), handler) as X509Certificate ?? throw new OpenSslWrapperException("The PEM data holds no certificate.");
        }

        internal OpenSslWrapperX509Cert(X509Certificate certificate, bool owner)
            : base(owner)
        {
            m_Certificate = certificate;
        }

        /// <summary>
        /// Reads a DER certificate; anything else, PEM included, fails.
        /// </summary>
        public static OpenSslWrapperX509Cert CreateCertFromDer(OpenSslWrapperBio bio)
        {
            return OpenSslWrapperException.Guard(() =>
                new OpenSslWrapperX509Cert(new X509Certificate(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(bio.Peek()))), true));
        }

        /// <summary>
        /// The certified public key. Set it on a certificate under construction.
        /// </summary>
        public OpenSslWrapperCryptoKey PublicCertKey
        {
            get
            {
                return m_Certificate != null ? new OpenSslWrapperCryptoKey(m_Certificate.GetPublicKey(), null, true) : m_PublicKey;
            }
            set
            {
                m_PublicKey = value;
            }
        }

        /// <summary>
        /// The private key belonging to the certificate, when known; null otherwise.
        /// </summary>
        public OpenSslWrapperCryptoKey PrivateCertKey { get; set; }

        /// <summary>
        /// The certificate as PEM with "\n" line ends.
        /// </summary>
        public string X509CertificateAsPem => PemCodec.Write(Certificate);

        /// <summary>
        /// The certificate as DER.
        /// </summary>
        public IList<byte> X509CertificateAsDer => Certificate.GetEncoded();

        /// <summary>
        /// The subject name; setting it copies the name.
        /// </summary>
        public OpenSslWrapperX509Name Subject
        {
            get
            {
                return new OpenSslWrapperX509Name(m_Certificate != null ? m_Certificate.SubjectDN : m_Subject);
            }
            set
            {
                m_Subject = value.Name;
            }
        }

        /// <summary>Sets the issuer name (copied).</summary>
        public OpenSslWrapperX509Name Issuer { set => m_Issuer = value.Name; }

        /// <summary>Sets the start of validity.</summary>
        public DateTime NotBefore { set => m_NotBefore = value; }

        /// <summary>Sets the end of validity.</summary>
        public DateTime NotAfter { set => m_NotAfter = value; }

        /// <summary>Sets the raw X.509 version: 0 = v1 (no extensions), 2 = v3.</summary>
        public int Version { set => m_Version = value; }

        /// <summary>Sets the serial number; 0 picks a random positive one.</summary>
        public int SerialNumber { set => m_SerialNumber = value; }

        internal X509Certificate Certificate => m_Certificate ?? throw new OpenSslWrapperException("The certificate is not signed or has been released.");

        /// <inheritdoc/>
        protected override object Native => m_Certificate;

        /// <summary>
        /// Whether both are the same certificate.
        /// </summary>
        public bool Compare(OpenSslWrapperX509Cert other)
        {
            return other != null && Arrays.AreEqual(Certificate.GetEncoded(), other.Certificate.GetEncoded());
        }

        /// <summary>
        /// Whether <paramref name="issuer"/> names this certificate's issuer and, where both carry key
        /// identifiers, holds the key this certificate names.
        /// </summary>
        public bool IssuedBy(OpenSslWrapperX509Cert issuer)
        {
            if (issuer == null || !Certificate.IssuerDN.Equivalent(issuer.Certificate.SubjectDN))
            {
                return false;
            }

            Asn1OctetString akid = Certificate.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier);
            Asn1OctetString skid = issuer.Certificate.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
            if (akid == null || skid == null)
            {
                return true;
            }

            byte[] keyId = AuthorityKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(akid)).KeyIdentifier?.GetOctets();
            return keyId == null || Arrays.AreEqual(keyId, SubjectKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(skid)).GetKeyIdentifier());
        }

        /// <summary>
        /// Whether the signature verifies with <paramref name="publicKey"/>; false on any failure.
        /// </summary>
        public bool Verify(OpenSslWrapperCryptoKey publicKey)
        {
            try
            {
                Certificate.Verify(publicKey.Public);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether <paramref name="key"/> is the private key of this certificate's public key.
        /// </summary>
        public bool MatchPrivateKeyToPublicKey(OpenSslWrapperCryptoKey key)
        {
            return key?.Private != null && PublicCertKey.Compare(key);
        }

        /// <summary>
        /// An independent copy of the certificate (without its private key).
        /// </summary>
        public OpenSslWrapperX509Cert CreateCopy(bool owner)
        {
            return new OpenSslWrapperX509Cert(Certificate, owner);
        }

        /// <summary>
        /// Adds an extension to a certificate under construction.
        /// </summary>
        public void AddExtension(OpenSslWrapperX509Extension extension)
        {
            m_Extensions.Add(extension.CreateCopy());
        }

        /// <summary>
        /// Signs the certificate under construction; afterwards it reads like a parsed certificate.
        /// </summary>
        /// <param name="key">The issuer's private key.</param>
        /// <param name="digest">Digest name, see MessageDigestUtils.</param>
        public void Sign(OpenSslWrapperCryptoKey key, string digest)
        {
            m_Certificate = OpenSslWrapperException.Guard(() =>
            {
                BigInteger serial = BigInteger.ValueOf(m_SerialNumber != 0 ? m_SerialNumber : 1 + PemCodec.Random.Next(int.MaxValue));
                var factory = SignatureFactory.Create(key, digest);
                if (m_PublicKey == null)
                {
                    throw new OpenSslWrapperException("No public key set.");
                }

                if (m_Version == 0)
                {
                    var v1 = new X509V1CertificateGenerator();
                    v1.SetSerialNumber(serial);
                    v1.SetIssuerDN(m_Issuer);
                    v1.SetSubjectDN(m_Subject);
                    v1.SetNotBefore(SignatureFactory.Utc(m_NotBefore));
                    v1.SetNotAfter(SignatureFactory.Utc(m_NotAfter));
                    v1.SetPublicKey(m_PublicKey.Public);
                    return v1.Generate(factory);
                }

                var v3 = new X509V3CertificateGenerator();
                v3.SetSerialNumber(serial);
                v3.SetIssuerDN(m_Issuer);
                v3.SetSubjectDN(m_Subject);
                v3.SetNotBefore(SignatureFactory.Utc(m_NotBefore));
                v3.SetNotAfter(SignatureFactory.Utc(m_NotAfter));
                v3.SetPublicKey(m_PublicKey.Public);
                foreach (OpenSslWrapperX509Extension extension in m_Extensions)
                {
                    v3.AddExtension(extension.Oid, extension.Critical, extension.Value);
                }

                return v3.Generate(factory);
            });
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Certificate = null;
            m_PublicKey = null;
            PrivateCertKey = null;
        }
    }
}
