using System;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// Cipher protecting a private key in PEM.
    /// </summary>
    public enum CipherMode
    {
        /// <summary>Not encrypted.</summary>
        None,

        /// <summary>Triple DES, CBC.</summary>
        Des3Cbc,

        /// <summary>AES-128, CBC.</summary>
        Aes128Cbc,

        /// <summary>AES-192, CBC.</summary>
        Aes192Cbc,

        /// <summary>AES-256, CBC.</summary>
        Aes256Cbc
    }

    /// <summary>
    /// Digest of a signature.
    /// </summary>
    public enum MessageDigest
    {
        /// <summary>MD5 (RSA only).</summary>
        Md5,

        /// <summary>SHA-1.</summary>
        Sha1,

        /// <summary>SHA-224.</summary>
        Sha224,

        /// <summary>SHA-256.</summary>
        Sha256,

        /// <summary>SHA-384.</summary>
        Sha384,

        /// <summary>SHA-512.</summary>
        Sha512
    }

    /// <summary>
    /// Names an elliptic curve by its OpenSSL short name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EllipticCurveNameAttribute : Attribute
    {
        /// <summary>OpenSSL short name of the curve.</summary>
        public string ShortName { get; set; }
    }

    /// <summary>
    /// Elliptic curves for EC keys.
    /// </summary>
    public enum EllipticCurveName
    {
        /// <summary>NIST P-256.</summary>
        [EllipticCurveName(ShortName = "prime256v1")]
        Prime256v1,

        /// <summary>NIST P-384.</summary>
        [EllipticCurveName(ShortName = "secp384r1")]
        Secp384r1,

        /// <summary>NIST P-521.</summary>
        [EllipticCurveName(ShortName = "secp521r1")]
        Secp521r1,

        /// <summary>Brainpool 256 bit.</summary>
        [EllipticCurveName(ShortName = "brainpoolP256r1")]
        BrainpoolP256r1,

        /// <summary>Brainpool 384 bit.</summary>
        [EllipticCurveName(ShortName = "brainpoolP384r1")]
        BrainpoolP384r1,

        /// <summary>Brainpool 512 bit.</summary>
        [EllipticCurveName(ShortName = "brainpoolP512r1")]
        BrainpoolP512r1
    }

    /// <summary>
    /// Names an extension by its OpenSSL short name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ExtensionTypeAttribute : Attribute
    {
        /// <summary>OpenSSL short name of the extension.</summary>
        public string ShortName { get; set; }
    }

    /// <summary>
    /// Certificate extensions. The values are stored in projects and must not change.
    /// </summary>
    public enum ExtensionType
    {
        /// <summary>Basic constraints, e.g. "CA:TRUE,pathlen:0".</summary>
        [ExtensionType(ShortName = "basicConstraints")]
        BasicConstraints = 0,

        /// <summary>Key usage, e.g. "keyCertSign,cRLSign".</summary>
        [ExtensionType(ShortName = "keyUsage")]
        KeyUsage = 1,

        /// <summary>Extended key usage, e.g. "serverAuth,clientAuth".</summary>
        [ExtensionType(ShortName = "extendedKeyUsage")]
        ExtendedKeyUsage = 2,

        /// <summary>Subject key identifier, "hash".</summary>
        [ExtensionType(ShortName = "subjectKeyIdentifier")]
        SubjectKeyIdentifier = 3,

        /// <summary>Authority key identifier, "keyid:always".</summary>
        [ExtensionType(ShortName = "authorityKeyIdentifier")]
        AuthorityKeyIdentifier = 4,

        /// <summary>Subject alternative names, e.g. "DNS:a,IP:1.2.3.4".</summary>
        [ExtensionType(ShortName = "subjectAltName")]
        SubjectAltName = 5,

        /// <summary>Issuer alternative names.</summary>
        [ExtensionType(ShortName = "issuerAltName")]
        IssuerAltName = 6
    }
}
