using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Crypt
{
    /// <summary>
    /// An RSA key pair.
    /// </summary>
    public class OpenSslWrapperRSA : OpenSslWrapperBase
    {
        private AsymmetricKeyParameter m_Public;
        private AsymmetricKeyParameter m_Private;

        /// <summary>
        /// Creates an empty RSA object; see <see cref="GenerateKey"/>.
        /// </summary>
        public OpenSslWrapperRSA()
            : base(true)
        {
        }

        internal OpenSslWrapperRSA(AsymmetricKeyParameter publicKey, AsymmetricKeyParameter privateKey)
            : base(true)
        {
            m_Public = publicKey;
            m_Private = privateKey;
        }

        /// <summary>
        /// The private key as unencrypted "RSA PRIVATE KEY" PEM.
        /// </summary>
        public string PrivateKeyAsPEM => PemCodec.Write(Private ?? throw new OpenSslWrapperException("No private RSA key."));

        internal AsymmetricKeyParameter Public => m_Public ?? throw new OpenSslWrapperException("No RSA key.");

        internal AsymmetricKeyParameter Private => m_Private;

        /// <inheritdoc/>
        protected override object Native => m_Public;

        /// <summary>
        /// Generates a key pair.
        /// </summary>
        /// <param name="bits">Modulus length.</param>
        /// <param name="exponent">Public exponent.</param>
        public void GenerateKey(int bits, OpenSslWrapperBigNumber exponent)
        {
            AsymmetricCipherKeyPair pair = OpenSslWrapperException.Guard(() =>
            {
                var generator = new RsaKeyPairGenerator();
                generator.Init(new RsaKeyGenerationParameters(exponent.Value, PemCodec.Random, bits, 100));
                return generator.GenerateKeyPair();
            });
            m_Public = pair.Public;
            m_Private = pair.Private;
        }

        /// <summary>
        /// Writes the private key as legacy encrypted PEM.
        /// </summary>
        /// <param name="bio">Target buffer.</param>
        /// <param name="cipher">PEM cipher name, see CipherModeUtils.</param>
        /// <param name="handler">Supplies the pass phrase.</param>
        public void WritePrivateKey(OpenSslWrapperBio bio, string cipher, PasswordHandler handler)
        {
            string pem = PemCodec.WriteEncrypted(Private ?? throw new OpenSslWrapperException("No private RSA key."), cipher, handler);
            bio.Write(System.Text.Encoding.ASCII.GetBytes(pem));
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Public = null;
            m_Private = null;
        }
    }
}
