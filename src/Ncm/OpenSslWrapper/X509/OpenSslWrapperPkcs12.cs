using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// A PKCS#12 container: read into an end-entity certificate with its key plus further certificates,
    /// or built from them and written.
    /// </summary>
    public class OpenSslWrapperPkcs12 : OpenSslWrapperBase
    {
        private readonly OpenSslWrapperCryptoKey m_Key;
        private Pkcs12Store m_Store;
        private char[] m_Password;

        /// <summary>
        /// Reads a PKCS#12 container. A null <paramref name="handler"/> reads a container written without a password or with the empty one.
        /// </summary>
        public OpenSslWrapperPkcs12(OpenSslWrapperBio bio, PasswordHandler handler)
            : base(true)
        {
            m_Store = OpenSslWrapperException.Guard(() =>
            {
                Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                char[] password = handler?.Invoke(false, null)?.ToCharArray() ?? (Pfx.GetInstance(bio.Peek()).MacData == null ? null : new char[0]);
                store.Load(new MemoryStream(bio.Peek()), password);
                return store;
            });

            var others = new List<X509Certificate>();
            string keyAlias = m_Store.Aliases.FirstOrDefault(m_Store.IsKeyEntry);
            if (keyAlias != null)
            {
                X509CertificateEntry[] chain = m_Store.GetCertificateChain(keyAlias) ?? new[] { m_Store.GetCertificate(keyAlias) };
                var privateKey = m_Store.GetKey(keyAlias).Key;
                Certificate = new OpenSslWrapperX509Cert(chain[0].Certificate, true)
                {
                    PrivateCertKey = new OpenSslWrapperCryptoKey(OpenSslWrapperCryptoKey.PublicOf(privateKey), privateKey, true)
                };
                others.AddRange(chain.Skip(1).Select(entry => entry.Certificate));
            }

            foreach (string alias in m_Store.Aliases.Where(m_Store.IsCertificateEntry))
            {
                X509Certificate certificate = m_Store.GetCertificate(alias).Certificate;
                if (!others.Contains(certificate) && !certificate.Equals(Certificate?.Certificate))
                {
                    others.Add(certificate);
                }
            }

            if (others.Count > 0)
            {
                CaCertificates = others.Select(certificate => new OpenSslWrapperX509Cert(certificate, true)).ToList();
            }
        }

        /// <summary>
        /// Starts a container for a certificate and its private key; see <see cref="BuildPkcs12Chain"/>.
        /// </summary>
        public OpenSslWrapperPkcs12(OpenSslWrapperX509Cert certificate, OpenSslWrapperCryptoKey privateKey)
            : base(true)
        {
            Certificate = certificate;
            m_Key = privateKey;
        }

        /// <summary>
        /// The end-entity certificate, with <see cref="OpenSslWrapperX509Cert.PrivateCertKey"/> set; null when the container holds no key.
        /// </summary>
        public OpenSslWrapperX509Cert Certificate { get; }

        /// <summary>
        /// The other certificates (the chain), or null.
        /// </summary>
        public IList<OpenSslWrapperX509Cert> CaCertificates { get; set; }

        /// <inheritdoc/>
        protected override object Native => m_Store ?? (object)Certificate;

        /// <summary>
        /// Builds the container from the certificate, its key and <see cref="CaCertificates"/>.
        /// </summary>
        /// <param name="friendlyName">Name of the key entry.</param>
        /// <param name="pass">Pass phrase; null writes the container without one.</param>
        /// <returns>True when built.</returns>
        public bool BuildPkcs12Chain(string friendlyName, SecureString pass)
        {
            try
            {
                m_Store = OpenSslWrapperException.Guard(() =>
                {
                    Pkcs12Store store = new Pkcs12StoreBuilder()
                        .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                        .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                        .Build();
                    IEnumerable<OpenSslWrapperX509Cert> chain = new[] { Certificate }.Concat(CaCertificates ?? Enumerable.Empty<OpenSslWrapperX509Cert>());
                    store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(m_Key.PrivateOrThrow), chain.Select(cert => new X509CertificateEntry(cert.Certificate)).ToArray());
                    return store;
                });
            }
            catch (OpenSslWrapperException)
            {
                return false;
            }

            m_Password = pass == null ? null : SecUtilities.SecureStringToString(pass).ToCharArray();
            return true;
        }

        /// <summary>
        /// Writes the built container as DER.
        /// </summary>
        public void Write(OpenSslWrapperBio bio)
        {
            Pkcs12Store store = m_Store ?? throw new OpenSslWrapperException("The container is not built.");
            bio.Write(OpenSslWrapperException.Guard(() =>
            {
                using (var stream = new MemoryStream())
                {
                    store.Save(stream, m_Password, PemCodec.Random);
                    return stream.ToArray();
                }
            }));
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Store = null;
            m_Password = null;
        }
    }
}
