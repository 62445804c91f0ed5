using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// A certificate revocation list under construction until <see cref="Sign"/>. It is written as a
    /// version 2 CRL whatever <see cref="Version"/> says, as version 1 cannot carry extensions.
    /// </summary>
    public class OpenSslWrapperX509Crl : OpenSslWrapperBase, IX509Crl
    {
        private readonly List<(System.Numerics.BigInteger Serial, DateTime Date, int Reason)> m_Entries = new List<(System.Numerics.BigInteger Serial, DateTime Date, int Reason)>();
        private readonly List<OpenSslWrapperX509Extension> m_Extensions = new List<OpenSslWrapperX509Extension>();
        private X509Name m_Issuer;
        private DateTime m_LastUpdate;
        private DateTime m_NextUpdate;
        private X509Crl m_Crl;

        /// <summary>
        /// Creates an empty list.
        /// </summary>
        public OpenSslWrapperX509Crl()
            : base(true)
        {
        }

        /// <summary>Sets the time of this list (thisUpdate).</summary>
        public DateTime LastUpdate { set => m_LastUpdate = value; }

        /// <summary>Sets the time of the next list (nextUpdate).</summary>
        public DateTime NextUpdate { set => m_NextUpdate = value; }

        /// <summary>Sets the issuer name (copied).</summary>
        public OpenSslWrapperX509Name Issuer { set => m_Issuer = value.Name; }

        /// <summary>The raw CRL version asked for (1 = v2).</summary>
        public int Version { get; set; }

        /// <summary>
        /// The signed list as DER.
        /// </summary>
        public IList<byte> X509CrlAsDer => (m_Crl ?? throw new OpenSslWrapperException("The CRL is not signed.")).GetEncoded();

        /// <inheritdoc/>
        protected override object Native => m_Crl;

        /// <summary>
        /// Adds an extension (copied).
        /// </summary>
        public void AddExtension(OpenSslWrapperX509Extension extension)
        {
            m_Extensions.Add(extension.CreateCopy());
        }

        /// <summary>
        /// Adds a revoked certificate (copied).
        /// </summary>
        public void AddCertificate(OpenSslWrapperX509RevokedCert revoked)
        {
            m_Entries.Add((revoked.SerialNumber, revoked.RevocationDate, revoked.RevocationReason));
        }

        /// <summary>
        /// Orders the entries by serial number.
        /// </summary>
        public void Sort()
        {
            m_Entries.Sort((a, b) => a.Serial.CompareTo(b.Serial));
        }

        /// <summary>
        /// Signs the list.
        /// </summary>
        /// <param name="key">The issuer's private key.</param>
        /// <param name="digest">Digest name, see MessageDigestUtils.</param>
        public void Sign(OpenSslWrapperCryptoKey key, string digest)
        {
            m_Crl = OpenSslWrapperException.Guard(() =>
            {
                var generator = new X509V2CrlGenerator();
                generator.SetIssuerDN(m_Issuer);
                generator.SetThisUpdate(SignatureFactory.Utc(m_LastUpdate));
                generator.SetNextUpdate(SignatureFactory.Utc(m_NextUpdate));
                foreach (var entry in m_Entries)
                {
                    // The generator's reason 0 means "no reason extension".
                    generator.AddCrlEntry(new BigInteger(entry.Serial.ToString()), SignatureFactory.Utc(entry.Date), Math.Max(entry.Reason, 0));
                }

                foreach (OpenSslWrapperX509Extension extension in m_Extensions)
                {
                    generator.AddExtension(extension.Oid, extension.Critical, extension.Value);
                }

                return generator.Generate(SignatureFactory.Create(key, digest));
            });
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Crl = null;
            m_Entries.Clear();
            m_Extensions.Clear();
        }
    }
}
