using System;
using System.Collections.Generic;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// Reads, generates, signs, revokes and exports certificates, and keeps them in the project.
    /// </summary>
    public interface IOpenSslManager
    {
        /// <summary>Id the next kept certificate gets.</summary>
        uint NextId { get; }

        /// <summary>When the project's certificates last changed.</summary>
        DateTime LastModifiedTime { get; }

        /// <summary>Keeps the certificates in the project, optionally linking each to further objects.</summary>
        bool AddCertificates(IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings, IDictionary<ICoreObject, RelationId> additionalLinks = null);

        /// <summary>Keeps the certificates in the project and links them to the module (and to the CA with id <paramref name="caId"/>).</summary>
        bool AddModuleCertificates(ICoreObject module, IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings, uint caId);

        /// <summary>A certificate template with default values.</summary>
        ICertificate CreateCertificateInstance(string commonName, bool createSerialNumber = true);

        /// <summary>Reads certificates from PKCS#12, DER or PEM bytes.</summary>
        IList<ICertificate> CreateCertificates(byte[] rawData, PasswordHandler password);

        /// <summary>Exports a certificate as the configuration says; null on failure.</summary>
        byte[] ExportCertificateUsingConfig(ICertificate certificate, ICertificateExportConfiguration certificateExportConfiguration);

        /// <summary>An empty export configuration.</summary>
        ICertificateExportConfiguration CreateExportConfigurationInstance();

        /// <summary>A new self-signed certificate with a new key.</summary>
        ICertificate GenerateSelfSignedCertificate(ICertificate subject, MessageDigest messageDigest, CipherMode cipherMode, CryptoKeyType cryptoKeyType, EllipticCurveName ellipticCurveName = EllipticCurveName.Prime256v1, PasswordHandler passwordHandler = null);

        /// <summary>A new certificate signed by the issuer; null when the issuer lacks its certificate or key.</summary>
        ICertificate GenerateSignedCertificate(ICertificate issuer, ICertificate subject, MessageDigest messageDigest, CipherMode cipherMode, CryptoKeyType cryptoKeyType, EllipticCurveName ellipticCurveName = EllipticCurveName.Prime256v1, PasswordHandler passwordHandler = null);

        /// <summary>A revocation list signed by the issuer; null when the issuer lacks its certificate or key.</summary>
        IX509Crl GenerateSignedCrl(ICertificate issuer, IDictionary<ICertificate, DateTime> revokedCertificates, MessageDigest messageDigest, PasswordHandler passwordHandler = null);

        /// <summary>The project's certificates with the given features.</summary>
        List<ICertificate> GetCertificates(CertificateFeatures certificateFeatures);

        /// <summary>The module's certificates, optionally with its trusted ones.</summary>
        List<ICertificate> GetModuleCertificates(ICoreObject module, bool allCertificates = false);

        /// <summary>The modules a certificate is linked to.</summary>
        IList<ICoreObject> GetAssignedModules(ICertificate certificate);

        /// <summary>The module's certificates with the given features.</summary>
        List<ICertificate> GetModuleCertificates(ICoreObject module, CertificateFeatures certificateFeatures);

        /// <summary>The certificate kept in a project object.</summary>
        ICertificate GetCertificate(ICoreObject coreObject);

        /// <summary>The issuing chain of a certificate from the project, issuer first.</summary>
        List<ICertificate> GetCertificateChain(ICertificate certificate);

        /// <summary>Unlinks the certificates from the module.</summary>
        bool RemoveModuleCertificates(ICoreObject module, IList<ICertificate> certificates);

        /// <summary>Links kept certificates to the module.</summary>
        bool LinkModuleCertificates(ICoreObject module, IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings, uint caId = 0u);

        /// <summary>Removes certificates from the module's trusted ones.</summary>
        bool RemoveModuleTrustedCertificates(ICoreObject module, IList<ICertificate> certificates);

        /// <summary>Adds kept certificates to the module's trusted ones.</summary>
        bool LinkModuleTrustedCertificates(ICoreObject module, IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings);

        /// <summary>The module's trusted certificates.</summary>
        List<ICertificate> GetModuleTrustedCertificates(ICoreObject module);

        /// <summary>The kept certificate with the id, or null.</summary>
        ICertificate GetCertificateById(uint certificateId);

        /// <summary>Deletes a kept certificate unless more than one module uses it.</summary>
        bool DeleteCertificate(uint certificateId);

        /// <summary>Replaces a kept certificate's data, re-linking its CA.</summary>
        bool ReplaceCertificate(uint certificateId, ICertificate newCertificate, uint caId, IList<ErrorAndWarning> errors = null);

        /// <summary>Writes the certificate into the project object.</summary>
        bool UpdateCertificate(ICoreObject coreObject, ICertificate newCertificate);

        /// <summary>Writes the certificate into the project object under a new id.</summary>
        bool UpdateCertificateWithNewId(ICoreObject coreObject, ICertificate newCertificate);
    }
}
