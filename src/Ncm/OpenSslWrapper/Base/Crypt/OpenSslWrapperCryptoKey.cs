using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt
{
    /// <summary>
    /// An RSA or EC key: always its public part, and the private part when known.
    /// </summary>
    public class OpenSslWrapperCryptoKey : OpenSslWrapperBase
    {
        private AsymmetricKeyParameter m_Public;
        private AsymmetricKeyParameter m_Private;

        /// <summary>
        /// Wraps a generated RSA key.
        /// </summary>
        public OpenSslWrapperCryptoKey(OpenSslWrapperRSA rsa)
            : this(rsa.Public, rsa.Private, true)
        {
        }

        /// <summary>
        /// Wraps a generated EC key.
        /// </summary>
        public OpenSslWrapperCryptoKey(OpenSslWrapperEC ec)
            : this(ec.Public, ec.Private, true)
        {
        }

        internal OpenSslWrapperCryptoKey(AsymmetricKeyParameter publicKey, AsymmetricKeyParameter privateKey, bool owner)
            : base(owner)
        {
            m_Public = publicKey ?? throw new OpenSslWrapperException("No key.");
            m_Private = privateKey;
        }

        /// <summary>
        /// The kind of key.
        /// </summary>
        public CryptoKeyType CryptoKeyType
        {
            get
            {
                switch (Public)
                {
                    case RsaKeyParameters _:
                        return CryptoKeyType.RSA;
                    case ECKeyParameters _:
                        return CryptoKeyType.EC;
                    default:
                        return CryptoKeyType.None;
                }
            }
        }

        /// <summary>
        /// The private key as unencrypted traditional PEM ("RSA PRIVATE KEY" or "EC PRIVATE KEY").
        /// </summary>
        public string PrivateKeyAsPEM => PemCodec.Write(PrivateOrThrow);

        internal AsymmetricKeyParameter Public => m_Public ?? throw new OpenSslWrapperException("The key has been released.");

        internal AsymmetricKeyParameter Private => m_Private;

        internal AsymmetricKeyParameter PrivateOrThrow => m_Private ?? throw new OpenSslWrapperException("The private key is not known.");

        /// <inheritdoc/>
        protected override object Native => m_Public;

        /// <summary>
        /// Reads an unencrypted private key from PEM.
        /// </summary>
        public static OpenSslWrapperCryptoKey CryptoKeyFromPrivateKey(OpenSslWrapperBio bio)
        {
            return CryptoKeyFromPrivateKey(bio, null);
        }

        /// <summary>
        /// Reads a private key from PEM (traditional RSA/EC or PKCS#8, plain or encrypted). An encrypted key
        /// without <paramref name="handler"/> fails.
        /// </summary>
        public static OpenSslWrapperCryptoKey CryptoKeyFromPrivateKey(OpenSslWrapperBio bio, PasswordHandler handler)
        {
            object pem = PemCodec.Read(bio.Peek(), handler);
            AsymmetricKeyParameter privateKey = pem is AsymmetricCipherKeyPair pair ? pair.Private : pem as AsymmetricKeyParameter;
            if (privateKey == null || !privateKey.IsPrivate)
            {
                throw new OpenSslWrapperException("The PEM data holds no private key.");
            }

            return new OpenSslWrapperCryptoKey(PublicOf(privateKey), privateKey, true);
        }

        /// <summary>
        /// The RSA view of the key; fails for other kinds.
        /// </summary>
        public OpenSslWrapperRSA GetRsa()
        {
            if (CryptoKeyType != CryptoKeyType.RSA)
            {
                throw new OpenSslWrapperException("The key is no RSA key.");
            }

            return new OpenSslWrapperRSA(Public, m_Private);
        }

        /// <summary>
        /// Writes the private key as legacy encrypted PEM.
        /// </summary>
        /// <param name="bio">Target buffer.</param>
        /// <param name="cipher">PEM cipher name, see CipherModeUtils.</param>
        /// <param name="handler">Supplies the pass phrase.</param>
        public void WritePrivateKey(OpenSslWrapperBio bio, string cipher, PasswordHandler handler)
        {
            bio.Write(System.Text.Encoding.ASCII.GetBytes(PemCodec.WriteEncrypted(PrivateOrThrow, cipher, handler)));
        }

        /// <summary>
        /// Whether both keys have the same public part.
        /// </summary>
        public bool Compare(OpenSslWrapperCryptoKey other)
        {
            return other != null && Public.Equals(other.Public);
        }

        internal static AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter privateKey)
        {
            switch (privateKey)
            {
                case RsaPrivateCrtKeyParameters rsa:
                    return new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
                case ECPrivateKeyParameters ec:
                    return new ECPublicKeyParameters(ec.AlgorithmName, ec.Parameters.G.Multiply(ec.D).Normalize(), ec.Parameters);
                default:
                    throw new OpenSslWrapperException("Only RSA and EC keys are supported.");
            }
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Public = null;
            m_Private = null;
        }
    }
}
