// certificate new <common-name> <rsa|ec> <out-dir>: a CA and a device certificate signed by it, written as
// ca.pem, device.pem (with its key), device.der, device.p12 and ca.crl.
// certificate read <file> [password]: the certificates found in a PEM, DER or PKCS#12 file.
// certificate project <file>...: the certificates found in the files, stored in a project with one module; the
// device certificates (those with an issuing CA among them) are linked to the module with their CA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities;
using Siemens.Welrator.HwConfiguration.SecurityNg.Model;

namespace Example
{
    /// <summary>
    /// Turns the certificate subcommands into manager calls; Run builds the project and loads the
    /// manager before it looks at the arguments, so every subcommand, even one that ends in the
    /// usage message, first pays for that setup.
    /// </summary>
    internal static class CertificateCommand
    {
        /// <summary>
        /// Full class name handed to context.DlcManager.Load; the cast at the load site throws
        /// InvalidCastException if the loaded object does not implement IOpenSslManager.
        /// </summary>
        private const string s_ManagerClass = "Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.OpenSslManager";
        /// <summary>
        /// Pass phrase for device.p12 and echoed in the summary line, so whoever imports the file
        /// knows it.
        /// </summary>
        private const string s_P12Password = "device";

        public static int Run(string[] args)
        {
            // The project, with the security and certificate folders where the manager keeps certificates and looks for issuing chains.
            var context = new WorkingContext();
            CoreContext project = CorePersistence.CreateProject(context, "Example");
            // Maps the type name on the left to the certificate data's full name and type id
            // before any certificate object is created in this project.
            project.RegisterType("NCM\\SecurityCertificate", SecurityNgCertificateData.FullName, SecurityNgCertificateData.TypeId);
            IConfigObject security = project.CreateObject("Folder", "SecurityNgFolder", "Security", project.EnvironmentRootObject, ProjectData.Folders);
            IConfigObject folder = project.CreateObject("Folder", "NcmSec.CertificateFolder", "Certificates", security.CoreObject, SecurityNgElementData.Children);
            // Both attributes are added with their start values, 0 and 1, before the manager is
            // loaded.
            folder.AttributeAccess.AddAnyAttribute<uint>("CertificateCurrentID", null, 0u, false, true);
            folder.AttributeAccess.AddAnyAttribute<int>("ProjectVersionSecurity", null, 1, false, true);
            IOpenSslManager manager = (IOpenSslManager)context.DlcManager.Load(s_ManagerClass);
            // Exactly five arguments are needed, "certificate" included; for example "certificate
            // new plc ec out" calls New(manager, "plc", CryptoKeyType.EC, "out"), and any key type
            // other than rsa or ec falls through to the usage message.
            if (args.Length == 5 && args[1] == "new" && (args[3] == "rsa" || args[3] == "ec"))
            {
                return New(manager, args[2], args[3] == "rsa" ? CryptoKeyType.RSA : CryptoKeyType.EC, args[4]);
            }

            if ((args.Length == 3 || args.Length == 4) && args[1] == "read")
            {
                // The handler ignores what it is asked and always answers with args[3]; with three
                // arguments no handler is passed at all.
                PasswordHandler password = args.Length == 4 ? (verify, arguments) => args[3] : (PasswordHandler)null;
                // Read treats a null list and an empty one the same way, so both end with exit
                // code 1.
                return Read(manager.CreateCertificates(File.ReadAllBytes(args[2]), password));
            }

            if (args.Length >= 3 && args[1] == "project")
            {
                // The station and module are created only for this subcommand; Project links
                // device certificates to this module.
                IConfigObject station = project.CreateObject("Station", "", "Station 1", project.EnvironmentRootObject, RelationId.Children);
                IConfigObject module = project.CreateObject("Module", "", "CP 1", station.CoreObject, DeviceItemData.Elements);
                // Skip(2) drops "certificate" and "project", so every remaining argument is a
                // file.
                return Project(manager, module.CoreObject, args.Skip(2));
            }

            Console.Error.WriteLine("usage: certificate new <common-name> <rsa|ec> <out-dir> | certificate read <file> [password] | certificate project <file>...");
            return 2;
        }

        private static int New(IOpenSslManager manager, string commonName, CryptoKeyType keyType, string outDir)
        {
            // For "plc" the CA's name becomes "plc CA" and the device keeps "plc".
            ICertificate caTemplate = manager.CreateCertificateInstance(commonName + " CA");
            // pathlen:0 lets the CA sign end certificates but no further CAs, and cRLSign is what
            // allows the same CA to sign ca.crl further down.
            Extend(caTemplate, (ExtensionType.BasicConstraints, true, "CA:TRUE,pathlen:0"), (ExtensionType.KeyUsage, true, "keyCertSign,cRLSign"),
                (ExtensionType.SubjectKeyIdentifier, false, "hash"));
            ICertificate ca = manager.GenerateSelfSignedCertificate(caTemplate, MessageDigest.Sha256, CipherMode.None, keyType);

            ICertificate deviceTemplate = manager.CreateCertificateInstance(commonName);
            // Key usage follows the key type: RSA carries keys by keyEncipherment, EC by
            // keyAgreement; keyid:always ties the device's authority key id to the CA's subject
            // key id given above.
            Extend(deviceTemplate, (ExtensionType.BasicConstraints, false, "CA:FALSE"), (ExtensionType.KeyUsage, true, keyType == CryptoKeyType.RSA ? "digitalSignature,keyEncipherment" : "digitalSignature,keyAgreement"),
                (ExtensionType.ExtendedKeyUsage, false, "serverAuth,clientAuth"), (ExtensionType.SubjectAltName, false, "DNS:" + commonName),
                (ExtensionType.SubjectKeyIdentifier, false, "hash"), (ExtensionType.AuthorityKeyIdentifier, false, "keyid:always"));
            // Needs the generated CA, not its template, since the CA carries the signing key.
            ICertificate device = manager.GenerateSignedCertificate(ca, deviceTemplate, MessageDigest.Sha256, CipherMode.None, keyType);

            // CreateDirectory does nothing for an existing directory, and the WriteAllBytes calls
            // overwrite files already there.
            Directory.CreateDirectory(outDir);
            // Only device.pem and device.p12 carry the private key; ca.pem and device.der hold the
            // public certificate alone.
            File.WriteAllBytes(Path.Combine(outDir, "ca.pem"), manager.ExportCertificateUsingConfig(ca, Config(manager, CertificateExportCoding.Pem, false, null)));
            File.WriteAllBytes(Path.Combine(outDir, "device.pem"), manager.ExportCertificateUsingConfig(device, Config(manager, CertificateExportCoding.Pem, true, null)));
            File.WriteAllBytes(Path.Combine(outDir, "device.der"), manager.ExportCertificateUsingConfig(device, Config(manager, CertificateExportCoding.Der, false, null)));
            File.WriteAllBytes(Path.Combine(outDir, "device.p12"), manager.ExportCertificateUsingConfig(device, Config(manager, CertificateExportCoding.P12, true, s_P12Password)));
            // The empty dictionary yields a CRL that revokes no certificate.
            IX509Crl crl = manager.GenerateSignedCrl(ca, new Dictionary<ICertificate, DateTime>(), MessageDigest.Sha256);
            // X509CrlAsDer is a collection, so its bytes are copied into an array sized by Count
            // for File.WriteAllBytes.
            var crlBytes = new byte[crl.X509CrlAsDer.Count];
            crl.X509CrlAsDer.CopyTo(crlBytes, 0);
            File.WriteAllBytes(Path.Combine(outDir, "ca.crl"), crlBytes);
            Console.WriteLine("wrote ca.pem, device.pem, device.der, device.p12 (password \"" + s_P12Password + "\"), ca.crl to " + outDir);
            return 0;
        }

        /// <summary>
        /// Appends the extensions to the template in the order given; a tuple per extension keeps
        /// type, criticality and value together at the call site.
        /// </summary>
        private static void Extend(ICertificate template, params (ExtensionType Type, bool Critical, string Value)[] extensions)
        {
            foreach (var extension in extensions)
            {
                template.X509Extensions.Add(new CertificateExtension { CertificateExtensionType = extension.Type, IsCritical = extension.Critical, Value = extension.Value });
            }
        }

        /// <summary>
        /// No export includes the chain and the private key is never encrypted by cipher; only a
        /// non-null pass phrase sets PassPhrase, so the PEM and DER exports leave it unset.
        /// </summary>
        private static ICertificateExportConfiguration Config(IOpenSslManager manager, CertificateExportCoding coding, bool withKey, string passPhrase)
        {
            ICertificateExportConfiguration config = manager.CreateExportConfigurationInstance();
            config.TargetCoding = coding;
            config.ExportPrivateKey = withKey;
            config.IncludeChain = false;
            config.PrivateKeyCipherMode = CipherMode.None;
            if (passPhrase != null)
            {
                // SecureString has no constructor from a string, so the pass phrase is appended
                // one character at a time.
                config.PassPhrase = new SecureString();
                foreach (char c in passPhrase)
                {
                    config.PassPhrase.AppendChar(c);
                }
            }

            return config;
        }

        private static int Project(IOpenSslManager manager, ICoreObject module, IEnumerable<string> files)
        {
            var found = new List<ICertificate>();
            foreach (string file in files)
            {
                // Count before the file is read, so the printed number is what this file alone
                // added.
                int before = found.Count;
                try
                {
                    // A null result adds nothing, and a CryptographicException is swallowed so the
                    // file reports 0 and the loop goes on; other exceptions, such as from
                    // File.ReadAllBytes on a missing file, still end the command.
                    found.AddRange(manager.CreateCertificates(File.ReadAllBytes(file), null) ?? new List<ICertificate>());
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                }

                Console.WriteLine(file + ": " + (found.Count - before) + " certificate(s)");
            }

            // All certificates from all files go to the manager in one call, so issuers from one
            // file can match devices from another.
            manager.AddCertificates(found, out IList<IErrorAndWarning> messages);
            foreach (IErrorAndWarning message in messages)
            {
                Console.WriteLine(message);
            }

            // Snapshot used to map chain entries back to stored instances with ids; entries match
            // when their PublicCertificate bytes are equal.
            List<ICertificate> stored = manager.GetCertificates(CertificateFeatures.All);
            foreach (ICertificate device in stored)
            {
                // Select is lazy and FirstOrDefault takes only the first chain entry, so only that
                // issuer is looked up; First throws if it has no match in stored, and an empty
                // chain leaves ca null.
                ICertificate ca = manager.GetCertificateChain(device).Select(issuer => stored.First(item => item.PublicCertificate.SequenceEqual(issuer.PublicCertificate))).FirstOrDefault();
                if (ca != null)
                {
                    // The category is set before linking, and the link names the CA by its
                    // CertificateId.
                    device.CertificateCategory = CertificateCategory.DeviceCertificate;
                    manager.LinkModuleCertificates(module, new[] { device }, out _, ca.CertificateId);
                }
            }

            Console.WriteLine();
            foreach (ICertificate certificate in manager.GetCertificates(CertificateFeatures.All))
            {
                // Unlike the loop above, the whole chain is enumerated here, so every issuer in it
                // must be found in the snapshot.
                IEnumerable<string> chain = manager.GetCertificateChain(certificate).Select(issuer => stored.First(item => item.PublicCertificate.SequenceEqual(issuer.PublicCertificate)))
                    .Select(issuer => "#" + issuer.CertificateId + " " + issuer.SubjectName);
                Console.WriteLine("#" + certificate.CertificateId + " " + certificate.SubjectName + (certificate.HasPrivateKey() ? " (with private key)" : string.Empty));
                // A device with id 2 issued by id 1 prints "#2 <- #1"; a certificate with an empty
                // chain prints its own id alone.
                Console.WriteLine("  chain:   " + string.Join(" <- ", new[] { "#" + certificate.CertificateId }.Concat(chain)));
                // DefaultIfEmpty prints "-" for a certificate assigned to no module.
                Console.WriteLine("  modules: " + string.Join(", ", manager.GetAssignedModules(certificate).Select(Helper.GetModuleStationName).DefaultIfEmpty("-")));
            }

            Console.WriteLine("next id: " + manager.NextId);
            return 0;
        }

        private static int Read(IList<ICertificate> certificates)
        {
            // Null and an empty list both mean nothing could be read from the file.
            if (certificates == null || certificates.Count == 0)
            {
                Console.WriteLine("no certificate found");
                return 1;
            }

            foreach (ICertificate certificate in certificates)
            {
                Console.WriteLine("subject:     " + certificate.SubjectName);
                // IssuerName is printed with a CN= prefix of its own, and the O part only when
                // IssuerOrganization is not empty.
                Console.WriteLine("issuer:      CN=" + certificate.IssuerName + (certificate.IssuerOrganization.Length > 0 ? ", O=" + certificate.IssuerOrganization : string.Empty));
                Console.WriteLine("serial:      " + certificate.SerialNumber);
                // The "u" format writes the value as it stands, as in "2024-01-02 03:04:05Z",
                // without converting it to UTC first.
                Console.WriteLine("valid:       " + certificate.ValidFrom.ToString("u") + " .. " + certificate.ValidUntil.ToString("u"));
                Console.WriteLine("key:         " + certificate.CryptoKeyType + " " + certificate.NumberOfBits + " bit");
                Console.WriteLine("private key: " + (certificate.HasPrivateKey() ? "yes" : "no"));
                Console.WriteLine();
            }

            return 0;
        }
    }
}
