using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper
{
    /// <summary>
    /// Raised for every parse or crypto failure of the wrapper, whatever the underlying library reported.
    /// </summary>
    [Serializable]
    public class OpenSslWrapperException : CryptographicException
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public OpenSslWrapperException()
        {
        }

        /// <summary>
        /// Creates an exception with a message and the failure it stands for.
        /// </summary>
        /// <param name="message">What failed.</param>
        /// <param name="inner">The failure reported by the crypto library, or null.</param>
        public OpenSslWrapperException(string message, Exception inner = null)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Runs a crypto operation and turns the crypto library's failures into <see cref="OpenSslWrapperException"/>.
        /// </summary>
        internal static T Guard<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is FormatException || e is InvalidCastException ||
                                      e is InvalidOperationException || e is CryptoException || e is GeneralSecurityException)
            {
                throw new OpenSslWrapperException(e.Message, e);
            }
        }
    }
}
