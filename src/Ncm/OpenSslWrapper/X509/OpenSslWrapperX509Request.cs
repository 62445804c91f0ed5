using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// A PKCS#10 certificate request: subject and key, signed with the key.
    /// </summary>
    public class OpenSslWrapperX509Request : OpenSslWrapperBase
    {
        private X509Name m_Subject;
        private Pkcs10CertificationRequest m_Request;

        /// <summary>
        /// Creates an empty request.
        /// </summary>
        public OpenSslWrapperX509Request()
            : base(true)
        {
        }

        /// <summary>
        /// The key to be certified.
        /// </summary>
        public OpenSslWrapperCryptoKey PublicCertKey { get; set; }

        /// <summary>
        /// The subject name; setting it copies the name.
        /// </summary>
        public OpenSslWrapperX509Name Subject
        {
            get
            {
                return new OpenSslWrapperX509Name(m_Subject);
            }
            set
            {
                m_Subject = value.Name;
            }
        }

        /// <summary>The version asked for; PKCS#10 knows only version 1 (value 0), which is always written.</summary>
        public int Version { get; set; }

        /// <inheritdoc/>
        protected override object Native => m_Request;

        /// <summary>
        /// Signs the request with the key's private part.
        /// </summary>
        /// <param name="key">The private key of <see cref="PublicCertKey"/>.</param>
        /// <param name="digest">Digest name, see MessageDigestUtils.</param>
        public void Sign(OpenSslWrapperCryptoKey key, string digest)
        {
            m_Request = OpenSslWrapperException.Guard(() => new Pkcs10CertificationRequest(SignatureFactory.Create(key, digest), m_Subject, PublicCertKey.Public, null));
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Request = null;
            m_Subject = null;
            PublicCertKey = null;
        }
    }
}
