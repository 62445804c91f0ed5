/*
 * Holds one X.509 certificate as editable subject and issuer texts, validity, PEM bytes, an
 * optional private key and a list of extensions. A new instance is filled either by Defaults,
 * which makes a template, or by MapData, which copies every field from a wrapped certificate
 * parsed with BouncyCastle. MapData turns each known extension into OpenSSL configuration syntax
 * through ExtensionValue and NameText. The key type is parsed lazily from PublicCertificate and
 * cached until that array is replaced. DisplayCertificate writes all fields as text into a modal
 * read-only window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509.Extension;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// An X.509 certificate as the component keeps it. No text field is ever null.
    /// </summary>
    public class Certificate : ICertificate
    {
        /// <summary>
        /// Used both as the initial NumberOfBits and when Defaults resets it.
        /// </summary>
        private const int s_DefaultNumberOfBits = 2048;
        /// <summary>
        /// Shared by every instance. Random is not thread-safe, so each use locks on it.
        /// </summary>
        private static readonly Random s_Random = new Random();
        /// <summary>
        /// The PublicCertificate array that m_KeyType was computed from. It is compared by
        /// reference, not by content.
        /// </summary>
        private byte[] m_KeyTypeSource;
        private CryptoKeyType m_KeyType;

        /// <summary>
        /// Creates an empty certificate.
        /// </summary>
        /// <param name="createSerialNumber">Whether to give it a random positive serial number of up to 31 bits.</param>
        public Certificate(bool createSerialNumber)
        {
            if (createSerialNumber)
            {
                lock (s_Random)
                {
                    // Next(int.MaxValue) yields 0 to int.MaxValue - 1, so adding 1 gives 1 to
                    // int.MaxValue without overflow. For example, 255 becomes "FF", and the
                    // largest value is "7FFFFFFF". Without this branch SerialNumber stays empty.
                    SerialNumber = (1 + s_Random.Next(int.MaxValue)).ToString("X");
                }
            }
        }

        /// <inheritdoc/>
        public string CommonName { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Country { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string State { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Location { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Organization { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string OrganizationalUnit { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Email { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string DomainComponent { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string IssuerName { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string IssuerCountry { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string IssuerState { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string IssuerLocation { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string IssuerOrganization { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string IssuerOrganizationalUnit { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string AltName { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Version { get; set; } = "2";

        /// <inheritdoc/>
        public string SerialNumber { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Algorithm { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Provider { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string MessageDigest { get; set; } = string.Empty;

        /// <inheritdoc/>
        public DateTime ValidFrom { get; set; }

        /// <inheritdoc/>
        public DateTime ValidUntil { get; set; }

        /// <inheritdoc/>
        public byte[] PublicCertificate { get; set; }

        /// <inheritdoc/>
        public byte[] PrivateKey { get; set; }

        /// <inheritdoc/>
        public IList<ICertificateExtension> X509Extensions { get; set; } = new List<ICertificateExtension>();

        /// <inheritdoc/>
        public string SubjectName
        {
            get
            {
                // Fixed order of the name parts, most specific first.
                var parts = new[]
                {
                    ("CN", CommonName), ("OU", OrganizationalUnit), ("O", Organization), ("L", Location),
                    ("ST", State), ("C", Country), ("E", Email), ("DC", DomainComponent),
                };
                // Empty or null parts are skipped, so CommonName "dev1" and Country "DE" alone
                // give "CN=dev1, C=DE".
                return string.Join(", ", parts.Where(part => !string.IsNullOrEmpty(part.Item2)).Select(part => part.Item1 + "=" + part.Item2));
            }
        }

        /// <summary>
        /// Key length in bits: for generation the RSA modulus length; read from a certificate, the key's size.
        /// </summary>
        public int NumberOfBits { get; set; } = s_DefaultNumberOfBits;

        /// <summary>
        /// Kind of the key in <see cref="PublicCertificate"/>; None without a readable certificate.
        /// </summary>
        public CryptoKeyType CryptoKeyType
        {
            get
            {
                // Assigning a new array triggers a fresh parse, but changing bytes inside the same
                // array does not. While both are null, the cached field's default value is
                // returned without calling KeyTypeOf.
                if (!ReferenceEquals(m_KeyTypeSource, PublicCertificate))
                {
                    m_KeyTypeSource = PublicCertificate;
                    // Parsing goes through the native wrapper, which is why the result is cached.
                    m_KeyType = KeyTypeOf(PublicCertificate);
                }

                return m_KeyType;
            }
        }

        /// <inheritdoc/>
        public uint CertificateId { get; set; }

        /// <inheritdoc/>
        public CertificateFeatures CertificateFeatures { get; set; }

        /// <inheritdoc/>
        public CertificateCategory CertificateCategory { get; set; }

        /// <inheritdoc/>
        public CertificateUsage CertificateUsage { get; set; }

        /// <inheritdoc/>
        public CertificateChanged CertificateChanged { get; set; }

        /// <inheritdoc/>
        public CertificateResponsibility CertificateResponsibility { get; set; }

        /// <inheritdoc/>
        public bool HasPrivateKey()
        {
            // An empty array counts as no key.
            return PrivateKey != null && PrivateKey.Length > 0;
        }

        /// <summary>
        /// Template values: the common name, empty texts, v3, valid for one year from now (UTC, whole seconds),
        /// a 2048-bit key and no extensions.
        /// </summary>
        public void Defaults(string commonName)
        {
            // Read once, so ValidFrom and ValidUntil derive from the same instant.
            DateTime now = DateTime.UtcNow;
            CommonName = commonName ?? string.Empty;
            Country = State = Location = Organization = OrganizationalUnit = Email = DomainComponent = string.Empty;
            IssuerName = IssuerCountry = IssuerState = IssuerLocation = IssuerOrganization = IssuerOrganizationalUnit = string.Empty;
            AltName = Algorithm = Provider = MessageDigest = string.Empty;
            Version = "2";
            // Drops the sub-second part, so 10:15:30.750 becomes 10:15:30.
            ValidFrom = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);
            // AddYears maps 29 February to 28 February of the next year.
            ValidUntil = ValidFrom.AddYears(1);
            NumberOfBits = s_DefaultNumberOfBits;
            // A new list is created so a list shared with an earlier caller is not cleared.
            // SerialNumber, key bytes and ids are left as they are.
            X509Extensions = new List<ICertificateExtension>();
        }

        /// <summary>
        /// Takes every field from the certificate; the private key too, as unencrypted PEM, when the certificate carries one.
        /// </summary>
        public void MapData(OpenSslWrapperX509Cert cert)
        {
            Org.BouncyCastle.X509.X509Certificate x509 = cert.Certificate;
            X509Name subject = x509.SubjectDN;
            X509Name issuer = x509.IssuerDN;
            // Entry joins repeated attributes with "+" and gives an empty string when the
            // attribute is absent, keeping every text field non-null.
            CommonName = Entry(subject, X509Name.CN);
            Country = Entry(subject, X509Name.C);
            State = Entry(subject, X509Name.ST);
            Location = Entry(subject, X509Name.L);
            Organization = Entry(subject, X509Name.O);
            OrganizationalUnit = Entry(subject, X509Name.OU);
            Email = Entry(subject, X509Name.EmailAddress);
            DomainComponent = Entry(subject, X509Name.DC);
            IssuerName = Entry(issuer, X509Name.CN);
            IssuerCountry = Entry(issuer, X509Name.C);
            IssuerState = Entry(issuer, X509Name.ST);
            IssuerLocation = Entry(issuer, X509Name.L);
            IssuerOrganization = Entry(issuer, X509Name.O);
            IssuerOrganizationalUnit = Entry(issuer, X509Name.OU);
            // BouncyCastle reports the version one-based, so v3 arrives as 3 and is stored as the
            // raw value "2".
            Version = (x509.Version - 1).ToString();
            // BigInteger.ToString(16) gives lowercase hex without leading zeros. It is upper-cased
            // to match the format the constructor writes.
            SerialNumber = x509.SerialNumber.ToString(16).ToUpperInvariant();
            Algorithm = x509.SigAlgName;
            // For "SHA256WITHRSA", "with" is found at index 6, giving "SHA256". If "with" is
            // absent, IndexOf returns -1, Max clamps it to 0, and the digest is empty.
            MessageDigest = x509.SigAlgName.Substring(0, Math.Max(0, x509.SigAlgName.IndexOf("with", StringComparison.OrdinalIgnoreCase)));
            Provider = string.Empty;
            ValidFrom = x509.NotBefore;
            ValidUntil = x509.NotAfter;
            var publicKey = x509.GetPublicKey();
            // RSA keys report the modulus length. Every other key is cast to ECKeyParameters and
            // reports the curve's field size, for example 256 for P-256, so a key of any other
            // kind makes the cast throw.
            NumberOfBits = publicKey is RsaKeyParameters rsa ? rsa.Modulus.BitLength : ((ECKeyParameters)publicKey).Parameters.Curve.FieldSize;
            PublicCertificate = CertificateUtils.StringToByteArray(cert.X509CertificateAsPem);
            // Stays null when the wrapped certificate carries no private key.
            PrivateKey = cert.PrivateCertKey == null ? null : CertificateUtils.StringToByteArray(cert.PrivateCertKey.PrivateKeyAsPEM);
            X509Extensions = new List<ICertificateExtension>();
            // Certificates without an extensions block yield null here, which is replaced by an
            // empty sequence.
            foreach (DerObjectIdentifier oid in x509.CertificateStructure.TbsCertificate.Extensions?.ExtensionOids ?? Enumerable.Empty<DerObjectIdentifier>())
            {
                Org.BouncyCastle.Asn1.X509.X509Extension extension = x509.CertificateStructure.TbsCertificate.Extensions.GetExtension(oid);
                // Unknown extension OIDs return null and are left out of X509Extensions.
                string value = ExtensionValue(oid, extension.GetParsedValue(), out ExtensionType type);
                if (value != null)
                {
                    // Value and ConfigValue start out identical.
                    X509Extensions.Add(new CertificateExtension { CertificateExtensionType = type, IsCritical = extension.IsCritical, Value = value, ConfigValue = value });
                    if (type == ExtensionType.SubjectAltName)
                    {
                        AltName = value;
                    }
                }
            }
        }

        /// <inheritdoc/>
        public void DisplayCertificate(string helpContext, List<ICertificate> chain)
        {
            var text = new StringBuilder();
            text.AppendLine("Subject: " + SubjectName);
            // The issuer parts are listed without attribute prefixes, in the same order as the
            // subject, and empty parts are skipped.
            text.AppendLine("Issuer: " + string.Join(", ", new[] { IssuerName, IssuerOrganizationalUnit, IssuerOrganization, IssuerLocation, IssuerState, IssuerCountry }.Where(part => part.Length > 0)));
            text.AppendLine("Serial number: " + SerialNumber);
            // The "u" format prints the value as it is, without converting it to UTC.
            text.AppendLine("Valid from: " + ValidFrom.ToString("u"));
            text.AppendLine("Valid until: " + ValidUntil.ToString("u"));
            text.AppendLine("Signature algorithm: " + Algorithm);
            // Reading CryptoKeyType here may parse the PEM bytes if they changed since the last
            // read.
            text.AppendLine("Key: " + CryptoKeyType + ", " + NumberOfBits + " bits" + (HasPrivateKey() ? ", with private key" : string.Empty));
            foreach (ICertificateExtension extension in X509Extensions)
            {
                text.AppendLine(extension.CertificateExtensionType + (extension.IsCritical ? " (critical)" : string.Empty) + ": " + extension.Value);
            }

            // A null chain is treated as an empty one.
            foreach (ICertificate issuer in chain ?? new List<ICertificate>())
            {
                text.AppendLine("Chain: " + issuer.SubjectName);
            }

            // The help context becomes the form's Name. The using block disposes the form once the
            // modal dialog closes.
            using (var form = new Form { Name = helpContext, Text = "Certificate " + CommonName, Width = 600, Height = 400, StartPosition = FormStartPosition.CenterScreen })
            {
                form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text.ToString().Replace("\n", "\r\n") });
                form.ShowDialog();
            }
        }

        private static string Entry(X509Name name, DerObjectIdentifier oid)
        {
            // GetValueList returns every value for the OID in order, so two OU entries "a" and "b"
            // give "a+b".
            return string.Join("+", name.GetValueList(oid));
        }

        private static CryptoKeyType KeyTypeOf(byte[] pem)
        {
            // Avoids handing null to the wrapper.
            if (pem == null)
            {
                return CryptoKeyType.None;
            }

            try
            {
                // The bio and the certificate are disposed in reverse order after the key type is
                // read.
                using (var bio = new OpenSslWrapperBio(pem))
                using (var cert = new OpenSslWrapperX509Cert(bio))
                {
                    return cert.PublicCertKey.CryptoKeyType;
                }
            }
            catch (OpenSslWrapperException)
            {
                // Unparsable PEM yields None. Exceptions other than OpenSslWrapperException still
                // propagate.
                return CryptoKeyType.None;
            }
        }

        private static string ExtensionValue(DerObjectIdentifier oid, Asn1Object value, out ExtensionType type)
        {
            // The only extensions that are kept; every other OID is dropped by MapData.
            var types = new Dictionary<DerObjectIdentifier, ExtensionType>
            {
                { Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, ExtensionType.BasicConstraints },
                { Org.BouncyCastle.Asn1.X509.X509Extensions.KeyUsage, ExtensionType.KeyUsage },
                { Org.BouncyCastle.Asn1.X509.X509Extensions.ExtendedKeyUsage, ExtensionType.ExtendedKeyUsage },
                { Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectKeyIdentifier, ExtensionType.SubjectKeyIdentifier },
                { Org.BouncyCastle.Asn1.X509.X509Extensions.AuthorityKeyIdentifier, ExtensionType.AuthorityKeyIdentifier },
                { Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectAlternativeName, ExtensionType.SubjectAltName },
                { Org.BouncyCastle.Asn1.X509.X509Extensions.IssuerAlternativeName, ExtensionType.IssuerAltName },
            };
            // For an unknown OID, type is left at its default value and the null result tells the
            // caller to skip it.
            if (!types.TryGetValue(oid, out type))
            {
                return null;
            }

            switch (type)
            {
                case ExtensionType.BasicConstraints:
                    BasicConstraints constraints = BasicConstraints.GetInstance(value);
                    // For example, a CA with path length 0 gives "CA:TRUE,pathlen:0", and a CA
                    // without a limit gives "CA:TRUE".
                    return !constraints.IsCA() ? "CA:FALSE" : constraints.PathLenConstraint == null ? "CA:TRUE" : "CA:TRUE,pathlen:" + constraints.PathLenConstraint;
                case ExtensionType.KeyUsage:
                    string[] usages = { "digitalSignature", "nonRepudiation", "keyEncipherment", "dataEncipherment", "keyAgreement", "keyCertSign", "cRLSign", "encipherOnly" };
                    // In BouncyCastle's IntValue, digitalSignature is 0x80 and each later usage is
                    // the next lower bit down to encipherOnly at 0x01. decipherOnly sits apart at
                    // 0x8000.
                    int bits = KeyUsage.GetInstance(value).IntValue;
                    // Index i tests bit 0x80 >> i. For example, bits 0x06 match index 5 (0x04) and
                    // index 6 (0x02), giving "keyCertSign,cRLSign". decipherOnly is appended last
                    // when its separate bit is set.
                    return string.Join(",", usages.Where((usage, index) => (bits & (0x80 >> index)) != 0).Concat((bits & KeyUsage.DecipherOnly) != 0 ? new[] { "decipherOnly" } : new string[0]));
                case ExtensionType.ExtendedKeyUsage:
                    var purposes = new Dictionary<string, string>
                    {
                        { KeyPurposeID.id_kp_serverAuth.Id, "serverAuth" }, { KeyPurposeID.id_kp_clientAuth.Id, "clientAuth" },
                        { KeyPurposeID.id_kp_codeSigning.Id, "codeSigning" }, { KeyPurposeID.id_kp_emailProtection.Id, "emailProtection" },
                        { KeyPurposeID.id_kp_timeStamping.Id, "timeStamping" }, { KeyPurposeID.id_kp_OCSPSigning.Id, "OCSPSigning" },
                    };
                    // Purposes outside the table appear as their dotted OID.
                    return string.Join(",", ExtendedKeyUsage.GetInstance(value).GetAllUsages().Select(usage => purposes.TryGetValue(usage.Id, out string name) ? name : usage.Id));
                case ExtensionType.SubjectKeyIdentifier:
                    // The key identifier bytes are not kept. Only the configuration directive that
                    // regenerates them is returned, and the authority key identifier below works
                    // the same way.
                    return "hash";
                case ExtensionType.AuthorityKeyIdentifier:
                    return "keyid:always";
                default:
                    return string.Join(",", GeneralNames.GetInstance(value).GetNames().Select(NameText));
            }
        }

        private static string NameText(GeneralName name)
        {
            switch (name.TagNo)
            {
                case GeneralName.DnsName:
                    return "DNS:" + name.Name;
                case GeneralName.IPAddress:
                    // IP names are stored as raw octets: four octets print in dotted IPv4 form and
                    // sixteen in IPv6 form.
                    return "IP:" + new IPAddress(Asn1OctetString.GetInstance(name.Name).GetOctets());
                case GeneralName.Rfc822Name:
                    return "email:" + name.Name;
                case GeneralName.UniformResourceIdentifier:
                    return "URI:" + name.Name;
                default:
                    // Every tag not handled above, including directory and other names, is
                    // labelled "RID:" with the name's text form.
                    return "RID:" + name.Name;
            }
        }
    }
}
