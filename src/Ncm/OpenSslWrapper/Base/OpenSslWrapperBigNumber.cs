using Org.BouncyCastle.Math;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base
{
    /// <summary>
    /// An unsigned big integer, e.g. an RSA public exponent.
    /// </summary>
    public class OpenSslWrapperBigNumber : OpenSslWrapperBase
    {
        private BigInteger m_Value;

        /// <summary>
        /// Creates the number from a 32-bit value.
        /// </summary>
        public OpenSslWrapperBigNumber(uint value)
            : base(true)
        {
            m_Value = BigInteger.ValueOf(value);
        }

        internal BigInteger Value => m_Value ?? throw new OpenSslWrapperException("The number has been released.");

        /// <inheritdoc/>
        protected override object Native => m_Value;

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Value = null;
        }
    }
}
