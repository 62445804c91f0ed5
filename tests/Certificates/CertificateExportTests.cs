/*
 * Exports certificates through the OpenSSL manager in each target coding and reads them back with
 * CreateCertificates, or with the BouncyCastle parser for a CRL. Config builds an export
 * configuration without the chain, optionally with the private key, a key cipher and a pass phrase
 * converted by the host helper Secure. Read-back compares the public certificate bytes and checks
 * that the exported private key matches the original public key.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.X509;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Xunit;
using static Ncm.Utilities.Tests.Certificates.CertificateTestHost;

namespace Ncm.Utilities.Tests.Certificates
{
    /// <summary>
    /// J14: export as PEM, DER, PKCS#12 and CRL.
    /// </summary>
    public class CertificateExportTests
    {
        private static ICertificateExportConfiguration Config(IOpenSslManager manager, CertificateExportCoding coding, bool key = false, CipherMode cipher = CipherMode.None, string pass = null)
        {
            ICertificateExportConfiguration config = manager.CreateExportConfigurationInstance();
            config.TargetCoding = coding;
            config.ExportPrivateKey = key;
            config.IncludeChain = false;
            config.PrivateKeyCipherMode = cipher;
            // A null pass stays null, so the refusal test can ask for a cipher with no pass phrase
            // at all.
            config.PassPhrase = pass == null ? null : Secure(pass);
            return config;
        }

        [Theory]
        [InlineData(CryptoKeyType.RSA, CipherMode.Des3Cbc)]
        [InlineData(CryptoKeyType.EC, CipherMode.Aes256Cbc)]
        public void PemWithEncryptedKey_ReadsBackWithThePassPhrase(CryptoKeyType keyType, CipherMode cipher)
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, keyType);

            byte[] pem = manager.ExportCertificateUsingConfig(ca, Config(manager, CertificateExportCoding.Pem, true, cipher, "export pass"));

            // The encrypted-key header must appear in the PEM text, and reading back needs the
            // same pass phrase from the callback.
            Assert.Contains("Proc-Type: 4,ENCRYPTED", Encoding.ASCII.GetString(pem));
            ICertificate read = manager.CreateCertificates(pem, (verify, arguments) => "export pass").Single();
            Assert.Equal(ca.PublicCertificate, read.PublicCertificate);
            Assert.True(KeyPairMatches(PrivateKey(read), PublicKey(ca)));
        }

        [Fact]
        public void Der_ReadsBack()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.EC);

            byte[] der = manager.ExportCertificateUsingConfig(ca, Config(manager, CertificateExportCoding.Der));

            // 0x30 is the DER SEQUENCE tag that starts every X.509 certificate, showing binary DER
            // rather than PEM text.
            Assert.Equal(0x30, der[0]);
            Assert.Equal(ca.PublicCertificate, manager.CreateCertificates(der, null).Single().PublicCertificate);
        }

        [Fact]
        public void Pkcs12_ReadsBackWithItsPassPhrase()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.RSA);
            ICertificate device = NewDevice(manager, ca, CryptoKeyType.RSA);

            byte[] p12 = manager.ExportCertificateUsingConfig(device, Config(manager, CertificateExportCoding.P12, true, pass: "p12 pass"));

            ICertificate read = manager.CreateCertificates(p12, (verify, arguments) => "p12 pass").Single();
            Assert.Equal(device.PublicCertificate, read.PublicCertificate);
            Assert.True(KeyPairMatches(PrivateKey(read), PublicKey(device)));
            // With a wrong pass phrase reading yields no certificates instead of throwing.
            Assert.Empty(manager.CreateCertificates(p12, (verify, arguments) => "other"));
        }

        [Fact]
        public void Pkcs12WithoutPassPhrase_ReadsBackWithoutHandler()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.RSA);
            ICertificate device = NewDevice(manager, ca, CryptoKeyType.RSA);

            byte[] p12 = manager.ExportCertificateUsingConfig(device, Config(manager, CertificateExportCoding.P12, true));

            // A null handler suffices when the file was written without a pass phrase.
            ICertificate read = manager.CreateCertificates(p12, null).Single();
            Assert.Equal(device.PublicCertificate, read.PublicCertificate);
            Assert.True(KeyPairMatches(PrivateKey(read), PublicKey(device)));
        }

        [Theory]
        [InlineData(CryptoKeyType.RSA, true)]
        [InlineData(CryptoKeyType.EC, false)]
        public void Crl_GivesAnEmptyDerCrlSignedWithMd5_OrNullForAnEcCa(CryptoKeyType keyType, bool exported)
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, keyType);

            byte[] der = manager.ExportCertificateUsingConfig(ca, Config(manager, CertificateExportCoding.Crl));

            // An RSA CA gives a CRL; an EC CA gives null.
            Assert.Equal(exported, der != null);
            if (exported)
            {
                // The CRL must verify with the CA key, list no revoked entries and name MD5 with
                // RSA as its signature algorithm.
                X509Crl crl = new X509CrlParser().ReadCrl(der);
                crl.Verify(PublicKey(ca));
                Assert.Null(crl.GetRevokedCertificates());
                Assert.Equal("MD5WITHRSA", crl.SigAlgName.ToUpperInvariant());
            }
        }

        [Fact]
        public void KeyExport_IsRefusedWithoutAKeyOrWithoutAPassPhraseForACipher()
        {
            IOpenSslManager manager = LoadManager();
            ICertificate ca = NewCa(manager, CryptoKeyType.EC);
            // Reading only the public certificate gives an instance without a private key.
            ICertificate withoutKey = manager.CreateCertificates(ca.PublicCertificate, null).Single();

            // Exporting the key of a certificate that has none, or with a cipher but no pass
            // phrase, throws ArgumentException.
            Assert.Throws<ArgumentException>(() => manager.ExportCertificateUsingConfig(withoutKey, Config(manager, CertificateExportCoding.Pem, true)));
            Assert.Throws<ArgumentException>(() => manager.ExportCertificateUsingConfig(ca, Config(manager, CertificateExportCoding.Pem, true, CipherMode.Aes128Cbc)));
        }
    }
}
