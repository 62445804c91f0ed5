using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Crypt
{
    /// <summary>
    /// An elliptic-curve key pair.
    /// </summary>
    public class OpenSslWrapperEC : OpenSslWrapperBase
    {
        private ECDomainParameters m_Domain;
        private AsymmetricCipherKeyPair m_Pair;

        /// <summary>
        /// Creates an empty EC object; set <see cref="ECGroup"/>, then <see cref="GenerateKey"/>.
        /// </summary>
        public OpenSslWrapperEC()
            : base(true)
        {
        }

        /// <summary>
        /// The curve; the parameters are copied, so the group may be disposed afterwards.
        /// </summary>
        public OpenSslWrapperECGroup ECGroup
        {
            set
            {
                m_Domain = value.DomainParameters;
            }
        }

        internal AsymmetricKeyParameter Public => Pair.Public;

        internal AsymmetricKeyParameter Private => Pair.Private;

        private AsymmetricCipherKeyPair Pair => m_Pair ?? throw new OpenSslWrapperException("No EC key generated.");

        /// <inheritdoc/>
        protected override object Native => m_Pair;

        /// <summary>
        /// Generates a key pair on the curve.
        /// </summary>
        public void GenerateKey()
        {
            ECDomainParameters domain = m_Domain ?? throw new OpenSslWrapperException("No curve set.");
            var generator = new ECKeyPairGenerator("EC");
            generator.Init(new ECKeyGenerationParameters(domain, PemCodec.Random));
            m_Pair = generator.GenerateKeyPair();
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Pair = null;
            m_Domain = null;
        }
    }
}
