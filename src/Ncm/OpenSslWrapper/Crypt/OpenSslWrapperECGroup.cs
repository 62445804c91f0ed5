using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Crypt
{
    /// <summary>
    /// An elliptic curve known by its OpenSSL short name.
    /// </summary>
    public class OpenSslWrapperECGroup : OpenSslWrapperBase
    {
        private DerObjectIdentifier m_Oid;
        private X9ECParameters m_Curve;
        private bool m_NamedCurve;

        /// <summary>
        /// Looks up the curve, e.g. "prime256v1", "secp384r1", "brainpoolP256r1".
        /// </summary>
        public OpenSslWrapperECGroup(string shortName)
            : base(true)
        {
            m_Oid = ECNamedCurveTable.GetOid(shortName) ?? throw new OpenSslWrapperException("Unknown curve " + shortName + ".");
            m_Curve = ECNamedCurveTable.GetByOid(m_Oid);
        }

        /// <summary>
        /// Keys made on this group name the curve by its identifier instead of writing out its parameters.
        /// </summary>
        public void SetAsn1Flag()
        {
            m_NamedCurve = true;
        }

        internal ECDomainParameters DomainParameters
        {
            get
            {
                X9ECParameters curve = m_Curve ?? throw new OpenSslWrapperException("The curve has been released.");
                return m_NamedCurve ? new ECNamedDomainParameters(m_Oid, curve) : new ECDomainParameters(curve);
            }
        }

        /// <inheritdoc/>
        protected override object Native => m_Curve;

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Curve = null;
            m_Oid = null;
        }
    }
}
