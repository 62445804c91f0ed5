using System;
using System.Linq;
using System.Security.Cryptography;
using CipherMode = Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl.CipherMode;
using System.Text;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Xunit;
using static Ncm.Utilities.Tests.Certificates.CertificateTestHost;

namespace Ncm.Utilities.Tests.Certificates
{
    /// <summary>
    /// J10: reading certificates from PKCS#12, DER or PEM bytes.
    /// </summary>
    public class CertificateReadTests
    {
        [Fact]
        public void PemWithCertificateAndKey_GivesOneCertificateCarryingTheKey()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate source = NewCa(manager, CryptoKeyType.EC);
            byte[] pem = Encoding.UTF8.GetBytes("leading text\n").Concat(source.PrivateKey).Concat(source.PublicCertificate).ToArray();

            ICertificate read = manager.CreateCertificates(pem, null).Single();

            Assert.Equal(source.PublicCertificate, read.PublicCertificate);
            Assert.True(KeyPairMatches(PrivateKey(read), PublicKey(read)));
        }

        [Fact]
        public void Der_GivesOneCertificateWithoutKey()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate source = NewCa(manager, CryptoKeyType.EC);

            ICertificate read = manager.CreateCertificates(Parse(source).GetEncoded(), null).Single();

            Assert.Equal(source.PublicCertificate, read.PublicCertificate);
            Assert.Equal("Test CA", read.CommonName);
            Assert.False(read.HasPrivateKey());
        }

        [Theory]
        [InlineData(CryptoKeyType.RSA)]
        [InlineData(CryptoKeyType.EC)]
        public void Pkcs12WithCa_GivesEndEntityWithKeyThenCa(CryptoKeyType keyType)
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, keyType);
            ICertificate device = NewDevice(manager, ca, keyType);

            var read = manager.CreateCertificates(Pkcs12(device, ca, "p12 pass"), (verify, arguments) => "p12 pass");

            Assert.Equal(2, read.Count);
            Assert.Equal(device.PublicCertificate, read[0].PublicCertificate);
            Assert.True(KeyPairMatches(PrivateKey(read[0]), PublicKey(device)));
            Assert.Equal(ca.PublicCertificate, read[1].PublicCertificate);
            Assert.False(read[1].HasPrivateKey());
        }

        [Fact]
        public void Pkcs12WithWrongPassword_FallsThroughDerAndPemToAnEmptyList()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.EC);
            ICertificate device = NewDevice(manager, ca, CryptoKeyType.EC);

            var read = manager.CreateCertificates(Pkcs12(device, ca, "right"), (verify, arguments) => "wrong");

            Assert.Empty(read);
        }

        [Fact]
        public void BytesThatAreNoCertificate_GiveNullAnEmptyListOrCryptographicException()
        {
            IOpenSslManager manager = LoadManager();
            string brokenPem = "-----BEGIN CERTIFICATE-----\nAAAA\n-----END CERTIFICATE-----\n";

            Assert.Null(manager.CreateCertificates(new byte[0], null));
            Assert.Empty(manager.CreateCertificates(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x05, 0xFF, 0x00 }, null));
            Assert.Throws<CryptographicException>(() => manager.CreateCertificates(Encoding.ASCII.GetBytes(brokenPem), null));
        }

        [Fact]
        public void PemWithEncryptedKey_NeedsThePassPhrase()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate template = manager.CreateCertificateInstance("locked");
            ICertificate source = manager.GenerateSelfSignedCertificate(template, MessageDigest.Sha256, CipherMode.Aes128Cbc, CryptoKeyType.EC, EllipticCurveName.Prime256v1, (verify, arguments) => "secret");
            byte[] pem = source.PublicCertificate.Concat(source.PrivateKey).ToArray();

            Assert.Throws<CryptographicException>(() => manager.CreateCertificates(pem, null));
            ICertificate read = manager.CreateCertificates(pem, (verify, arguments) => "secret").Single();
            Assert.True(KeyPairMatches(PrivateKey(read), PublicKey(source)));
        }
    }
}
