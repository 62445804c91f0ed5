using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils
{
    /// <summary>
    /// Signers for certificates, requests and CRLs.
    /// </summary>
    internal static class SignatureFactory
    {
        /// <summary>
        /// A signer for the digest name ("SHA256", ...) and the key's kind, e.g. "SHA256WITHECDSA".
        /// </summary>
        internal static ISignatureFactory Create(OpenSslWrapperCryptoKey key, string digest)
        {
            string algorithm = key.PrivateOrThrow is ECKeyParameters ? "ECDSA" : "RSA";
            return new Asn1SignatureFactory(digest + "WITH" + algorithm, key.PrivateOrThrow, PemCodec.Random);
        }

        /// <summary>
        /// A time without kind counts as UTC.
        /// </summary>
        internal static DateTime Utc(DateTime time)
        {
            return time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();
        }
    }
}
