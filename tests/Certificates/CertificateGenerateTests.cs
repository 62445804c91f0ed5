/*
 * Generates certificates and revocation lists with the OpenSSL manager and checks them with the
 * BouncyCastle parser: a template's fields and serial, self-signed certificates, CA-signed
 * certificates and CRLs. Tests build keys and read results through the host helpers NewCa,
 * NewDevice, Parse, PublicKey, PrivateKey and KeyPairMatches. Signatures are checked by calling
 * Verify with the expected public key, which throws when it does not match, so a plain call acts
 * as the assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Xunit;
using static Ncm.Utilities.Tests.Certificates.CertificateTestHost;

namespace Ncm.Utilities.Tests.Certificates
{
    /// <summary>
    /// J11-J13: certificate template, self-signed and CA-signed certificates, revocation lists.
    /// </summary>
    public class CertificateGenerateTests
    {
        [Theory]
        [InlineData(CryptoKeyType.RSA, EllipticCurveName.Prime256v1)]
        [InlineData(CryptoKeyType.EC, EllipticCurveName.Secp384r1)]
        public void SelfSigned_VerifiesWithItsOwnKeyAndCarriesTheSubjectAndValidity(CryptoKeyType keyType, EllipticCurveName curve)
        {
            IOpenSslManager manager = LoadManager();
            // The common name comes from the argument; the other subject fields and the validity
            // are set here and must appear unchanged in the result.
            ICertificate template = manager.CreateCertificateInstance("Plant Server");
            template.Organization = "Werk Süd";
            template.Country = "DE";
            template.Email = "ops@example.com";
            template.ValidFrom = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            template.ValidUntil = new DateTime(2030, 6, 7, 8, 9, 10, DateTimeKind.Utc);

            ICertificate certificate = manager.GenerateSelfSignedCertificate(template, MessageDigest.Sha256, CipherMode.None, keyType, curve);
            X509Certificate x509 = Parse(certificate);

            // A self-signed certificate must verify with its own public key, and its issuer must
            // equal its subject.
            x509.Verify(x509.GetPublicKey());
            Assert.True(KeyPairMatches(PrivateKey(certificate), x509.GetPublicKey()));
            Assert.Equal(keyType, certificate.CryptoKeyType);
            Assert.Equal(new[] { "Plant Server" }, x509.SubjectDN.GetValueList(X509Name.CN));
            Assert.Equal(new[] { "Werk Süd" }, x509.SubjectDN.GetValueList(X509Name.O));
            Assert.Equal(new[] { "ops@example.com" }, x509.SubjectDN.GetValueList(X509Name.EmailAddress));
            Assert.True(x509.IssuerDN.Equivalent(x509.SubjectDN));
            // Both sides are compared in UTC, so the parser's dates are converted with
            // ToUniversalTime.
            Assert.Equal(template.ValidFrom, x509.NotBefore.ToUniversalTime());
            Assert.Equal(template.ValidUntil, x509.NotAfter.ToUniversalTime());
            // The template's serial is a hex string whose parsed value must equal the
            // certificate's serial; BouncyCastle reports 3 for an X.509 v3 certificate.
            Assert.Equal(int.Parse(template.SerialNumber, System.Globalization.NumberStyles.HexNumber), x509.SerialNumber.IntValue);
            Assert.Equal(3, x509.Version);
        }

        [Fact]
        public void Template_FillsEveryTextFieldAndASerialThatFitsThe32BitParse()
        {
            ICertificate template = LoadManager().CreateCertificateInstance("cn");

            // Found by reflection, every string property of ICertificate on a fresh template must
            // be non-null.
            foreach (var property in typeof(ICertificate).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                Assert.NotNull(property.GetValue(template));
            }

            // The serial must parse as a positive 32-bit hex number; passing false as the second
            // argument leaves it empty.
            Assert.True(int.TryParse(template.SerialNumber, System.Globalization.NumberStyles.HexNumber, null, out int serial) && serial > 0);
            Assert.Equal(string.Empty, LoadManager().CreateCertificateInstance("cn", false).SerialNumber);
        }

        [Theory]
        [InlineData(CryptoKeyType.RSA)]
        [InlineData(CryptoKeyType.EC)]
        public void SignedByCa_NamesTheCaAsIssuerAndVerifiesWithTheCaKey(CryptoKeyType keyType)
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, keyType);

            ICertificate device = NewDevice(manager, ca, keyType);
            X509Certificate x509 = Parse(device);

            // The issuer is the CA's subject, the signature verifies with the CA key and fails
            // with the device's own key, and the device's private key matches its own public key.
            Assert.True(x509.IssuerDN.Equivalent(Parse(ca).SubjectDN));
            Assert.Equal("Test CA", device.IssuerName);
            x509.Verify(PublicKey(ca));
            Assert.Throws<Org.BouncyCastle.Security.InvalidKeyException>(() => x509.Verify(x509.GetPublicKey()));
            Assert.True(KeyPairMatches(PrivateKey(device), x509.GetPublicKey()));
            // The authority key identifier must equal the CA's subject key identifier; Skip(2)
            // drops the OCTET STRING tag and length byte that wrap the identifier inside the
            // extension value.
            Assert.Equal(Parse(ca).GetExtensionValue(X509Extensions.SubjectKeyIdentifier).GetOctets().Skip(2),
                AuthorityKeyIdentifier.GetInstance(Org.BouncyCastle.X509.Extension.X509ExtensionUtilities.FromExtensionValue(x509.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier))).KeyIdentifier.GetOctets());
        }

        [Fact]
        public void SignedByCa_CertifiesTheSubjectsOwnKeyWhenItHasOne()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.EC);
            ICertificate first = NewDevice(manager, ca, CryptoKeyType.EC);

            // A subject that already has a key is certified with that key, so the renewed
            // certificate carries the same public key.
            ICertificate renewed = manager.GenerateSignedCertificate(ca, first, MessageDigest.Sha384, CipherMode.None, CryptoKeyType.EC);

            Assert.Equal(PublicKey(first), PublicKey(renewed));
        }

        [Fact]
        public void SignedByCa_GivesNullWhenTheIssuerHasNoKey()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.EC);
            // Without the CA's private key, both signing a certificate and signing a CRL give
            // null.
            ca.PrivateKey = null;

            Assert.Null(manager.GenerateSignedCertificate(ca, manager.CreateCertificateInstance("x"), MessageDigest.Sha256, CipherMode.None, CryptoKeyType.EC));
            Assert.Null(manager.GenerateSignedCrl(ca, new Dictionary<ICertificate, DateTime>(), MessageDigest.Sha256));
        }

        [Theory]
        [InlineData(CryptoKeyType.RSA)]
        [InlineData(CryptoKeyType.EC)]
        public void Crl_ListsTheRevokedSerialAndVerifiesWithTheCaKey(CryptoKeyType keyType)
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, keyType);
            ICertificate device = NewDevice(manager, ca, keyType);
            var revokedAt = new DateTime(2025, 3, 4, 5, 6, 7, DateTimeKind.Utc);

            // The dictionary maps each revoked certificate to its revocation time.
            IX509Crl crl = manager.GenerateSignedCrl(ca, new Dictionary<ICertificate, DateTime> { { device, revokedAt } }, MessageDigest.Sha256);
            X509Crl x509 = new X509CrlParser().ReadCrl(crl.X509CrlAsDer.ToArray());

            x509.Verify(PublicKey(ca));
            X509CrlEntry entry = x509.GetRevokedCertificates().Single();
            Assert.Equal(Parse(device).SerialNumber, entry.SerialNumber);
            Assert.Equal(revokedAt, entry.RevocationDate.ToUniversalTime());
            Assert.True(x509.IssuerDN.Equivalent(Parse(ca).SubjectDN));
            // thisUpdate comes from the CA's ValidFrom, and BouncyCastle reports 2 for an X.509 v2
            // CRL.
            Assert.Equal(ca.ValidFrom, x509.ThisUpdate.ToUniversalTime());
            Assert.Equal(2, x509.Version);
        }

        [Fact]
        public void Crl_ListsASerialLongerThan32Bits()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.RSA);
            ICertificate imported = manager.CreateCertificateInstance("imported", false);
            // 34 hex digits, which is 136 bits, far beyond the 32 bits of a generated serial.
            imported.SerialNumber = "9A0B1C2D3E4F5061728394A5B6C7D8E9F0";

            IX509Crl crl = manager.GenerateSignedCrl(ca, new Dictionary<ICertificate, DateTime> { { imported, DateTime.UtcNow } }, MessageDigest.Sha256);

            X509CrlEntry entry = new X509CrlParser().ReadCrl(crl.X509CrlAsDer.ToArray()).GetRevokedCertificates().Single();
            // Compared as a BigInteger parsed from the same hex string, so every digit of the long
            // serial must survive.
            Assert.Equal(new BigInteger(imported.SerialNumber, 16), entry.SerialNumber);
        }
    }
}
