/*
 * Builds one certificate or CRL extension from an OpenSSL-style short name and comma-separated
 * value. The constructor splits the value and strips a leading "critical" marker. Parse then picks
 * the OID and builds the ASN.1 value from the short name, drawing on the issuer, subject or
 * request for key identifiers. An unknown name, or a failure of one of the caught exception kinds,
 * leaves the value null, and Value then throws. CreateCopy yields a new wrapper holding the same
 * OID, criticality and value object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509.Extension;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// A certificate or CRL extension made from an OpenSSL configuration value, such as
    /// ("basicConstraints", "critical,CA:TRUE,pathlen:0") or ("subjectAltName", "DNS:a,IP:1.2.3.4").
    /// An unknown name or a value that cannot be read gives an extension whose <see cref="OpenSslWrapperBase.Handle"/> is zero.
    /// </summary>
    public class OpenSslWrapperX509Extension : OpenSslWrapperBase
    {
        /// <summary>
        /// Names are matched case-sensitively, and an unknown name throws KeyNotFoundException,
        /// which the constructor catches; "digitalSignature,keyEncipherment" becomes the OR of
        /// those two bits.
        /// </summary>
        private static readonly Dictionary<string, int> s_KeyUsages = new Dictionary<string, int>
        {
            { "digitalSignature", KeyUsage.DigitalSignature }, { "nonRepudiation", KeyUsage.NonRepudiation },
            { "keyEncipherment", KeyUsage.KeyEncipherment }, { "dataEncipherment", KeyUsage.DataEncipherment },
            { "keyAgreement", KeyUsage.KeyAgreement }, { "keyCertSign", KeyUsage.KeyCertSign }, { "cRLSign", KeyUsage.CrlSign },
            { "encipherOnly", KeyUsage.EncipherOnly }, { "decipherOnly", KeyUsage.DecipherOnly },
        };

        /// <summary>
        /// Purpose names missing from this table are taken as dotted OID text by the
        /// extendedKeyUsage case.
        /// </summary>
        private static readonly Dictionary<string, DerObjectIdentifier> s_Purposes = new Dictionary<string, DerObjectIdentifier>
        {
            { "serverAuth", KeyPurposeID.id_kp_serverAuth }, { "clientAuth", KeyPurposeID.id_kp_clientAuth },
            { "codeSigning", KeyPurposeID.id_kp_codeSigning }, { "emailProtection", KeyPurposeID.id_kp_emailProtection },
            { "timeStamping", KeyPurposeID.id_kp_timeStamping }, { "OCSPSigning", KeyPurposeID.id_kp_OCSPSigning },
        };

        /// <summary>
        /// Null when the short name is unknown or parsing failed.
        /// </summary>
        private Asn1Encodable m_Value;

        /// <summary>
        /// Makes the extension as OpenSSL's X509V3_EXT_conf does with the context (issuer, subject, request).
        /// </summary>
        /// <param name="issuer">The issuing certificate (for authorityKeyIdentifier); the subject itself when self-signed.</param>
        /// <param name="subject">The certificate under construction.</param>
        /// <param name="request">The request whose key the certificate will carry, or null.</param>
        /// <param name="shortName">OpenSSL short name of the extension.</param>
        /// <param name="value">OpenSSL configuration value, optionally starting with "critical,".</param>
        public OpenSslWrapperX509Extension(OpenSslWrapperX509Cert issuer, OpenSslWrapperX509Cert subject, OpenSslWrapperX509Request request, string shortName, string value)
            : base(true)
        {
            // Items are trimmed and empty ones dropped: "critical, CA:TRUE ,,pathlen:0" gives
            // ["critical", "CA:TRUE", "pathlen:0"], and a null value gives an empty list.
            List<string> items = (value ?? string.Empty).Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
            // Only the first item can mark the extension critical, compared ignoring case;
            // "critical" elsewhere in the list stays an ordinary item.
            Critical = items.Count > 0 && items[0].Equals("critical", StringComparison.OrdinalIgnoreCase);
            if (Critical)
            {
                items.RemoveAt(0);
            }

            try
            {
                m_Value = Parse(issuer, subject, request, shortName, items);
            }
            catch (Exception e) when (e is OpenSslWrapperException || e is ArgumentException || e is FormatException || e is KeyNotFoundException || e is IndexOutOfRangeException)
            {
                // Only the listed exception kinds are turned into an invalid extension; any other
                // kind propagates out of the constructor.
                m_Value = null;
            }
        }

        /// <summary>
        /// Used by CreateCopy to wrap an already parsed OID and value without parsing again.
        /// </summary>
        private OpenSslWrapperX509Extension(DerObjectIdentifier oid, bool critical, Asn1Encodable value)
            : base(true)
        {
            Oid = oid;
            Critical = critical;
            m_Value = value;
        }

        /// <summary>
        /// Set inside Parse before the value is built, so it stays null for an unknown short name.
        /// </summary>
        internal DerObjectIdentifier Oid { get; private set; }

        internal bool Critical { get; }

        internal Asn1Encodable Value => m_Value ?? throw new OpenSslWrapperException("The extension is not valid.");

        /// <inheritdoc/>
        protected override object Native => m_Value;

        /// <summary>
        /// Reading Value here means copying an invalid extension throws instead of producing
        /// another invalid one.
        /// </summary>
        internal OpenSslWrapperX509Extension CreateCopy()
        {
            return new OpenSslWrapperX509Extension(Oid, Critical, Value);
        }

        private Asn1Encodable Parse(OpenSslWrapperX509Cert issuer, OpenSslWrapperX509Cert subject, OpenSslWrapperX509Request request, string shortName, List<string> items)
        {
            switch (shortName)
            {
                case "basicConstraints":
                    Oid = X509Extensions.BasicConstraints;
                    // CA:TRUE must be a whole item, compared ignoring case; a missing item or
                    // "CA:FALSE" gives a non-CA constraint.
                    bool ca = items.Contains("CA:TRUE", StringComparer.OrdinalIgnoreCase);
                    string pathLength = items.FirstOrDefault(item => item.StartsWith("pathlen:", StringComparison.OrdinalIgnoreCase));
                    // The path length counts only for a CA. "pathlen:0" parses the text after the
                    // 8-character prefix to 0; non-numeric text throws FormatException, which the
                    // constructor catches.
                    return ca && pathLength != null ? new BasicConstraints(int.Parse(pathLength.Substring(8))) : new BasicConstraints(ca);

                case "keyUsage":
                    Oid = X509Extensions.KeyUsage;
                    // Bits are ORed starting from 0, so an empty list yields a key usage with no
                    // bits set.
                    return new KeyUsage(items.Aggregate(0, (bits, item) => bits | s_KeyUsages[item]));

                case "extendedKeyUsage":
                    Oid = X509Extensions.ExtendedKeyUsage;
                    return new ExtendedKeyUsage(items.Select(item => s_Purposes.TryGetValue(item, out DerObjectIdentifier oid) ? oid : new DerObjectIdentifier(item)).ToList());

                case "subjectKeyIdentifier":
                    Oid = X509Extensions.SubjectKeyIdentifier;
                    // Only the exact single item "hash" hashes a key, and the request's key is
                    // preferred over the subject's. Otherwise the items are joined, their colons
                    // removed and the result hex-decoded, so "AB:CD" gives bytes 0xAB, 0xCD.
                    return items.SequenceEqual(new[] { "hash" })
                        ? X509ExtensionUtilities.CreateSubjectKeyIdentifier((request?.PublicCertKey ?? subject.PublicCertKey).Public)
                        : new SubjectKeyIdentifier(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(string.Concat(items).Replace(":", string.Empty)));

                case "authorityKeyIdentifier":
                    Oid = X509Extensions.AuthorityKeyIdentifier;
                    // The configuration items are ignored; the identifier always comes from the
                    // issuer.
                    return AuthorityKeyIdentifierOf(issuer);

                case "subjectAltName":
                    Oid = X509Extensions.SubjectAlternativeName;
                    return GeneralNamesOf(items);

                case "issuerAltName":
                    Oid = X509Extensions.IssuerAlternativeName;
                    return GeneralNamesOf(items);

                default:
                    return null;
            }
        }

        private static AuthorityKeyIdentifier AuthorityKeyIdentifierOf(OpenSslWrapperX509Cert issuer)
        {
            // When the issuer's Handle is non-zero, an existing subjectKeyIdentifier on the issuer
            // is reused. Otherwise, or when the issuer carries no such identifier, the issuer's
            // public key is hashed instead.
            if (issuer.Handle != IntPtr.Zero)
            {
                Asn1OctetString skid = issuer.Certificate.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
                if (skid != null)
                {
                    return new AuthorityKeyIdentifier(SubjectKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(skid)).GetKeyIdentifier());
                }
            }

            return new AuthorityKeyIdentifier(X509ExtensionUtilities.CreateSubjectKeyIdentifier(issuer.PublicCertKey.Public).GetKeyIdentifier());
        }

        private static GeneralNames GeneralNamesOf(IEnumerable<string> items)
        {
            // One failing item throws, which makes the whole extension invalid.
            return new GeneralNames(items.Select(GeneralNameOf).ToArray());
        }

        private static GeneralName GeneralNameOf(string item)
        {
            string[] parts = item.Split(new[] { ':' }, 2);
            switch (parts[0])
            {
                case "DNS":
                    return new GeneralName(GeneralName.DnsName, parts[1]);
                case "IP":
                    return new GeneralName(GeneralName.IPAddress, parts[1]);
                case "email":
                    return new GeneralName(GeneralName.Rfc822Name, parts[1]);
                case "URI":
                    return new GeneralName(GeneralName.UniformResourceIdentifier, parts[1]);
                case "RID":
                    return new GeneralName(GeneralName.RegisteredID, parts[1]);
                default:
                    throw new FormatException("Unknown name kind " + parts[0] + ".");
            }
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            // Value throws after release.
            m_Value = null;
        }
    }
}
