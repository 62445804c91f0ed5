using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.SecurityNg.Model;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;

namespace Ncm.Utilities.Tests.Certificates
{
    /// <summary>
    /// Loads the certificate manager as the host does and makes certificates with it.
    /// </summary>
    internal static class CertificateTestHost
    {
        internal const string s_ManagerClass = "Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.OpenSslManager";

        /// <summary>
        /// Loads the manager as the host does, in a working context with an open project that has the
        /// security folder and its (empty) certificate folder, where the manager looks for issuing chains.
        /// </summary>
        internal static IOpenSslManager LoadManager()
        {
            var context = new WorkingContext();
            CoreContext project = CorePersistence.CreateProject(context, "Project");
            IConfigObject security = project.CreateObject("Folder", "SecurityNgFolder", "Security", project.EnvironmentRootObject, ProjectData.Folders);
            project.CreateObject("Folder", "NcmSec.CertificateFolder", "Certificates", security.CoreObject, SecurityNgElementData.Children);
            return (IOpenSslManager)context.DlcManager.Load(s_ManagerClass);
        }

        internal static ICertificate NewCa(IOpenSslManager manager, CryptoKeyType keyType)
        {
            ICertificate template = manager.CreateCertificateInstance("Test CA");
            template.Organization = "Test Org";
            template.Country = "DE";
            template.X509Extensions.Add(new CertificateExtension { CertificateExtensionType = ExtensionType.BasicConstraints, IsCritical = true, Value = "CA:TRUE" });
            template.X509Extensions.Add(new CertificateExtension { CertificateExtensionType = ExtensionType.KeyUsage, Value = "keyCertSign,cRLSign" });
            template.X509Extensions.Add(new CertificateExtension { CertificateExtensionType = ExtensionType.SubjectKeyIdentifier, Value = "hash" });
            return manager.GenerateSelfSignedCertificate(template, MessageDigest.Sha256, CipherMode.None, keyType);
        }

        internal static ICertificate NewDevice(IOpenSslManager manager, ICertificate ca, CryptoKeyType keyType)
        {
            ICertificate template = manager.CreateCertificateInstance("device-1");
            template.X509Extensions.Add(new CertificateExtension { CertificateExtensionType = ExtensionType.AuthorityKeyIdentifier, Value = "keyid:always" });
            return manager.GenerateSignedCertificate(ca, template, MessageDigest.Sha256, CipherMode.None, keyType);
        }

        internal static X509Certificate Parse(ICertificate certificate)
        {
            return new X509CertificateParser().ReadCertificate(certificate.PublicCertificate);
        }

        internal static AsymmetricKeyParameter PrivateKey(ICertificate certificate)
        {
            object read = new PemReader(new StringReader(Encoding.UTF8.GetString(certificate.PrivateKey))).ReadObject();
            return ((AsymmetricCipherKeyPair)read).Private;
        }

        internal static AsymmetricKeyParameter PublicKey(ICertificate certificate)
        {
            return Parse(certificate).GetPublicKey();
        }

        /// <summary>
        /// Whether a signature made with <paramref name="privateKey"/> verifies with <paramref name="publicKey"/>.
        /// </summary>
        internal static bool KeyPairMatches(AsymmetricKeyParameter privateKey, AsymmetricKeyParameter publicKey)
        {
            string algorithm = privateKey is Org.BouncyCastle.Crypto.Parameters.ECKeyParameters ? "SHA256withECDSA" : "SHA256withRSA";
            byte[] data = Encoding.ASCII.GetBytes("data");
            ISigner signer = SignerUtilities.GetSigner(algorithm);
            signer.Init(true, privateKey);
            signer.BlockUpdate(data, 0, data.Length);
            byte[] signature = signer.GenerateSignature();
            signer.Init(false, publicKey);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature);
        }

        internal static byte[] Pkcs12(ICertificate device, ICertificate ca, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("device", new AsymmetricKeyEntry(PrivateKey(device)),
                new[] { new X509CertificateEntry(Parse(device)), new X509CertificateEntry(Parse(ca)) });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), new SecureRandom());
                return stream.ToArray();
            }
        }

        internal static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }

            return secure;
        }
    }
}
