using System;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// One entry of a certificate revocation list.
    /// </summary>
    public class OpenSslWrapperX509RevokedCert : OpenSslWrapperBase
    {
        private bool m_Released;

        /// <summary>
        /// Creates an empty entry.
        /// </summary>
        public OpenSslWrapperX509RevokedCert()
            : base(true)
        {
        }

        /// <summary>Serial number of the revoked certificate.</summary>
        public System.Numerics.BigInteger SerialNumber { get; set; }

        /// <summary>When the certificate was revoked.</summary>
        public DateTime RevocationDate { get; set; }

        /// <summary>CRL reason code (RFC 5280); -1 writes no reason.</summary>
        public int RevocationReason { get; set; } = -1;

        /// <inheritdoc/>
        protected override object Native => m_Released ? null : this;

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Released = true;
        }
    }
}
