/*
 * Keeps X.509 certificates and private keys as stored project objects and converts them to and
 * from OpenSSL wrapper objects for parsing, generating, signing and exporting. Imported bytes are
 * tried as PKCS#12, then DER, then PEM; AddCertificates saves new certificates through
 * CertCreator, merges a private key into an already stored duplicate, and links each new
 * certificate to an issuer found in the project. Generation methods build self-signed
 * certificates, issuer-signed certificates and CRLs, and the export path writes P12, PEM, DER or a
 * CRL. Module methods add and remove links between certificate objects, modules and a per-module
 * trusted-certificate container, and keep a semicolon-separated ID attribute on the module in
 * step. A cached stack of parsed project certificates, plus the private keys found with them,
 * backs issuer lookup and duplicate detection. It is rebuilt when the stored count changes, and
 * many public methods check user rights and take m_ThisLock first.
 */
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using Siemens.Automation.Basics;
    using Siemens.Automation.ObjectFrame;
    using Siemens.Automation.ObjectFrame.Meta;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Crypt;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.UserManagement;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.PemParser;
    using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources;
    using Siemens.Welrator.HwConfiguration.Basics.Basics;
    using Siemens.Welrator.HwConfiguration.Basics.Utilities;
    using Siemens.Welrator.HwConfiguration.Model;
    using Siemens.Welrator.HwConfiguration.SecurityNg.Model;
    using CipherMode = Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl.CipherMode;

    /// <summary>
    /// Works only after Attach has supplied a working context, because CertCreator is built lazily
    /// from WorkingContext and nearly every public method reaches it through a rights check or an
    /// object lookup.
    /// </summary>
    internal class OpenSslManager : DlcBase, IOpenSslManager
    {
        /// <summary>
        /// Guards the two cached stacks and the OpenSSL work in the locking methods. Detach sets it
        /// to null, and C# throws ArgumentNullException when locking on null, so no locking method
        /// can run on this instance after Detach.
        /// </summary>
        private object m_ThisLock = new object();
        /// <summary>
        /// Public exponent handed to RSA key generation in RSAKey. It is the common F4 value 65537.
        /// </summary>
        private const uint s_RsaF4 = 65537;
        /// <summary>
        /// Written into the signing request's Version field. X.509 version numbers are zero-based,
        /// so the value 2 marks a version 3 request.
        /// </summary>
        private const int s_X509CertificateVersion = 2;
        private CertificateCreator m_CertCreator;
        /// <summary>
        /// Parsed public certificates of every stored project certificate, read only through
        /// CertificatesInProject. AddCertificates also appends copies directly so that the cached
        /// count keeps matching the stored count.
        /// </summary>
        private OpenSslWrapperStack<OpenSslWrapperX509Cert> m_CertificatesInProject;
        /// <summary>
        /// Private keys parsed from those stored certificates that carry one. Entries are not
        /// index-aligned with m_CertificatesInProject, because certificates without a key add
        /// nothing here. FindAndAddPrivateKey pairs them by comparing keys.
        /// </summary>
        private OpenSslWrapperStack<OpenSslWrapperCryptoKey> m_CryptoKeysInProject;

        /// <summary>
        /// Created on first use and kept until Detach, so every caller shares one
        /// CertificateCreator bound to the attached working context.
        /// </summary>
        private CertificateCreator CertCreator
        {
            get
            {
                if (m_CertCreator == null)
                {
                    m_CertCreator = new CertificateCreator(WorkingContext);
                }

                return m_CertCreator;
            }
        }

        /// <summary>
        /// Under the lock, reads all stored certificates and compares their count with the cache.
        /// For example, a cache of 3 against 4 stored objects clears both stacks and rebuilds them.
        /// Only the count is compared, so a changed certificate with an unchanged count keeps the
        /// old parsed data. For that reason ReplaceCertificate and AddModuleCertificates call
        /// InitCertificatesInProject themselves.
        /// </summary>
        private OpenSslWrapperStack<OpenSslWrapperX509Cert> CertificatesInProject
        {
            get
            {
                lock (m_ThisLock)
                {
                    IList<ICertificate> certificatesInT50 = GetCertificates(CertificateFeatures.All);
                    if ((m_CertificatesInProject != null) && (m_CertificatesInProject.Count != certificatesInT50.Count))
                    {
                        if (m_CertificatesInProject != null)
                        {
                            m_CertificatesInProject.Clear();
                            m_CertificatesInProject = null;

                            // The key stack is dropped together with the certificate stack so that
                            // both always describe the same project state.
                            m_CryptoKeysInProject?.Clear();
                            m_CryptoKeysInProject = null;
                        }
                    }

                    if (m_CertificatesInProject == null)
                    {
                        InitCertificatesInProject();
                    }
                }

                return m_CertificatesInProject;
            }
        }

        /// <summary>
        /// Rebuilds both caches from scratch. Each stored public certificate is parsed from its
        /// bytes, and its private key, when present, is parsed into the key stack. Any earlier
        /// stacks are cleared before fresh ones are created. The method takes no lock itself; the
        /// property caller holds it, while ReplaceCertificate and AddModuleCertificates call it
        /// without one.
        /// </summary>
        private void InitCertificatesInProject()
        {
            IList<ICertificate> certificatesInT50 = GetCertificates(CertificateFeatures.All);

            if (m_CertificatesInProject != null)
            {
                m_CertificatesInProject.Clear();
                m_CertificatesInProject = null;

                m_CryptoKeysInProject?.Clear();
                m_CryptoKeysInProject = null;
            }

            m_CertificatesInProject = new OpenSslWrapperStack<OpenSslWrapperX509Cert>();
            m_CryptoKeysInProject = new OpenSslWrapperStack<OpenSslWrapperCryptoKey>();

            foreach (ICertificate iCertificate in certificatesInT50)
            {
                using (OpenSslWrapperBio bioPublicCertificate = new OpenSslWrapperBio(iCertificate.PublicCertificate))
                {
                    using (OpenSslWrapperX509Cert certificate = new OpenSslWrapperX509Cert(bioPublicCertificate, false))
                    {
                        // Only certificates with stored private-key bytes add a key, so the key
                        // stack can be shorter than the certificate stack.
                        if (iCertificate.PrivateKey != null)
                        {
                            using (OpenSslWrapperBio bioPrivateKey = new OpenSslWrapperBio(iCertificate.PrivateKey))
                            {
                                m_CryptoKeysInProject.Add(OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(bioPrivateKey));
                            }
                        }

                        m_CertificatesInProject.Add(certificate);
                    }
                }
            }

            certificatesInT50.Clear();
        }

        #region IDlc

        /// <summary>
        /// The clone is a new, empty manager attached to the given context. Neither the caches nor
        /// CertCreator are copied; the clone builds its own on first use.
        /// </summary>
        public override IDlc Clone(IWorkingContext workingContext)
        {
            if (workingContext == null)
            {
                throw new ArgumentNullException(nameof(workingContext));
            }

            OpenSslManager otherOpenSslManager = new OpenSslManager();
            otherOpenSslManager.Attach(workingContext);

            return otherOpenSslManager;
        }

        public override bool Attach(IWorkingContext workingContext)
        {
            if (workingContext == null)
            {
                throw new ArgumentNullException(nameof(workingContext));
            }

            return base.Attach(workingContext);
        }

        /// <summary>
        /// Disposes the creator and both cached stacks but leaves the fields set. Detach, which
        /// runs after this, clears the references.
        /// </summary>
        public override void PreDetach()
        {
            if (m_CertCreator != null)
            {
                m_CertCreator.Dispose();
            }

            if (m_CertificatesInProject != null)
            {
                m_CertificatesInProject.Dispose();
            }

            if (m_CryptoKeysInProject != null)
            {
                m_CryptoKeysInProject.Dispose();
            }
        }

        /// <summary>
        /// Runs base.Detach first and then drops every cached reference, including the lock object,
        /// so the instance cannot be reused afterwards.
        /// </summary>
        public override void Detach()
        {
            base.Detach();

            if (m_CertCreator != null)
            {
                m_CertCreator.Dispose();
                m_CertCreator = null;
            }

            m_CertificatesInProject = null;
            m_CryptoKeysInProject = null;
            m_ThisLock = null;
        }

        #endregion

        #region Manage Certificates

        /// <summary>
        /// Without the manage right, returns false with an empty message list. Each incoming
        /// certificate is compared with every cached one, and a match counts as a duplicate, which
        /// is skipped with information messages. If only the incoming copy carries a private key,
        /// that key is first written into the stored object. New certificates are saved, cached and
        /// collected for chain linking. The result is true unless some message has a severity other
        /// than Information.
        /// </summary>
        public bool AddCertificates(IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings, IDictionary<ICoreObject, RelationId> additionalLinks = null)
        {
            lock (m_ThisLock)
            {
                if (certificates == null)
                {
                    throw new ArgumentNullException(nameof(certificates));
                }

                IList<IErrorAndWarning> ewErrors = new List<IErrorAndWarning>();

                if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
                {
                    errorAndWarnings = ewErrors;
                    return false;
                }

                bool importCertificate;
                // The property is read again on each pass so that the loop always walks the
                // current cache reference, even if the property has rebuilt it.
                OpenSslWrapperStack<OpenSslWrapperX509Cert> existingCertificates = CertificatesInProject;

                IList<OpenSslWrapperX509Cert> importedCerts = new List<OpenSslWrapperX509Cert>();

                foreach (ICertificate iCertificate in certificates)
                {
                    existingCertificates = CertificatesInProject;
                    importCertificate = false;

                    using (OpenSslWrapperBio bioPublicCertificate = new OpenSslWrapperBio(iCertificate.PublicCertificate))
                    {
                        using (OpenSslWrapperX509Cert importCert = new OpenSslWrapperX509Cert(bioPublicCertificate, true))
                        {
                            foreach (OpenSslWrapperX509Cert existingCert in existingCertificates)
                            {
                                // Attaches a matching cached private key to the existing
                                // certificate before the check below reads
                                // existingCert.PrivateCertKey. Without this, stored keys would not
                                // be seen and keys would be merged again.
                                FindAndAddPrivateKey(existingCert);

                                // Both the certificate comparison and the public-key comparison
                                // must succeed before the incoming certificate counts as already
                                // stored.
                                if (importCert.Compare(existingCert) && importCert.PublicCertKey.Compare(existingCert.PublicCertKey))
                                {
                                    importCertificate = true;

                                    // Nothing needs merging when the stored certificate already
                                    // has a live key handle, or when the import brings no private
                                    // key. In both cases the search stops and only the "already
                                    // exists" message follows.
                                    if (((existingCert.PrivateCertKey != null) && (existingCert.PrivateCertKey.Handle != IntPtr.Zero)) ||
                                                        (iCertificate.PrivateKey == null))
                                    {
                                        break;
                                    }

                                    // Finds the stored object by its PEM text and copies its
                                    // CertificateID into the incoming certificate, so that
                                    // UpdateCertificate rewrites the same object, now with the
                                    // private key.
                                    ICoreObject coreObject = CertCreator.GetCertificate(existingCert.X509CertificateAsPem);
                                    if (coreObject != null)
                                    {
                                        uint certificateId = CertCreator.GetAttrFromCfgObj<uint>(coreObject.GetConfigObject(), "CertificateID", 0);
                                        iCertificate.CertificateId = certificateId;
                                        UpdateCertificate(coreObject, iCertificate);
                                    }

                                    ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.AddedPrivateKeyToCertificate), typeof(ErrorMessageResource), new object[] { iCertificate.SubjectName }), Severity.Information);

                                    ewErrors.Add(ewErrorAndWarning);

                                    break;
                                }
                            }

                            // A set flag means a matching stored certificate was found above. This
                            // holds even after a private key was merged, so nothing new is
                            // created.
                            if (importCertificate)
                            {
                                ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateAlreadyExist), typeof(ErrorMessageResource), new object[] { iCertificate.SubjectName }), Severity.Information);
                                ewErrors.Add(ewErrorAndWarning);
                                continue;
                            }

                            // The first save failure ends the whole call with false. Certificates
                            // saved earlier in this call stay stored and are not chain-linked,
                            // because LinkChainCertificates never runs.
                            if (CreateSaveCertificateObject(iCertificate, ewErrors, additionalLinks) == null)
                            {
                                errorAndWarnings = ewErrors;
                                return false;
                            }
                            else
                            {
                                ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(iCertificate.CertificateCategory == CertificateCategory.CaCertificate ? nameof(ErrorMessageResource.CaCertificateAdded) : nameof(ErrorMessageResource.CertificateAdded), typeof(ErrorMessageResource), new object[] { iCertificate.CommonName }), Severity.Information);
                                ewErrors.Add(ewErrorAndWarning);

                                // Two copies are made because importCert is disposed when its
                                // using block ends. One copy keeps the cache count equal to the
                                // stored count; the other is kept for chain linking and is
                                // disposed at the end.
                                CertificatesInProject.Add(importCert.CreateCopy(false));
                                importedCerts.Add(importCert.CreateCopy(true));
                            }
                        }
                    }
                }

                // Linking waits until every certificate is saved and cached. That way an issuer
                // imported in the same batch is found whatever its position in the input list.
                LinkChainCertificates(importedCerts);

                foreach (OpenSslWrapperX509Cert importedCert in importedCerts)
                {
                    importedCert.Dispose();
                }
                importedCerts.Clear();

                errorAndWarnings = ewErrors;
                // Information entries, such as "added" or "already exists", do not count as
                // failure. Any warning or error makes the result false.
                return !errorAndWarnings.Any(errorAndWarning => errorAndWarning.Severity != Severity.Information);
            }
        }

        /// <summary>
        /// For each newly added certificate, looks up its issuer among the cached certificates and
        /// then the issuer's stored object. The subject's stored object is linked to that issuer's
        /// CertificateID. Certificates with no issuer in the project, or whose issuer has no stored
        /// object, are left unlinked.
        /// </summary>
        private void LinkChainCertificates(IList<OpenSslWrapperX509Cert> addedCerts)
        {
            foreach (OpenSslWrapperX509Cert addedCert in addedCerts) 
            { 
                OpenSslWrapperX509Cert issuerCert = FindCertificateIssuer(addedCert);

                if (issuerCert != null)
                {
                    ICoreObject coreObject = CertCreator.GetCertificate(issuerCert.X509CertificateAsPem);
                    if (coreObject != null)
                    {
                        uint rootCertificateId = CertCreator.GetAttrFromCfgObj<uint>(coreObject.GetConfigObject(), "CertificateID", 0);

                        //Certificate linked to chain!
                        LinkToCertificateAuthority(CertCreator.GetCertificate(addedCert.X509CertificateAsPem), rootCertificateId);
                    }
                }                
            }
        }

        /// <summary>
        /// Uses the first cached key whose private part matches the certificate's public key. If
        /// none matches, PrivateCertKey keeps its current value. The method reads the field
        /// directly, so the key cache must already exist; callers reach it only after
        /// CertificatesInProject has built it.
        /// </summary>
        private void FindAndAddPrivateKey(OpenSslWrapperX509Cert existingCertificate)
        {
            foreach (OpenSslWrapperCryptoKey key in m_CryptoKeysInProject)
            {
                if (existingCertificate.MatchPrivateKeyToPublicKey(key))
                {
                    existingCertificate.PrivateCertKey = key;
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike AddCertificates, this path does not check for duplicates, does not lock, and
        /// stops at the first failed save with break rather than returning at once. Each saved
        /// certificate is linked to the module and to the CA with ID caId. The cache is then
        /// rebuilt in full, and the result is true only when no message at all was collected.
        /// </summary>
        public bool AddModuleCertificates(ICoreObject module, IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings, uint caId)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            IList<IErrorAndWarning> ewErrors = new List<IErrorAndWarning>();
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                errorAndWarnings = ewErrors;
                return false;
            }

            foreach (ICertificate certificate in certificates)
            {
                IConfigObject certificateObject = CreateSaveCertificateObject(certificate, ewErrors);
                if (certificateObject == null)
                {
                    break;
                }

                // Passing true requests the CA link as well. If that link or the module link
                // fails, the certificate stays saved and only a warning is recorded.
                if (!LinkCertificateToModule(module, certificateObject.ConfigObject.CoreObject, true, caId))
                {
                    ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateAdditionalLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                    ewErrors.Add(ewErrorAndWarning);
                }
            }

            InitCertificatesInProject();

            errorAndWarnings = ewErrors;
            return errorAndWarnings.Count == 0;
        }

        /// <summary>
        /// Returns a fresh Certificate filled with Defaults for the given common name.
        /// createSerialNumber is passed straight to the constructor.
        /// </summary>
        public ICertificate CreateCertificateInstance(string commonName, bool createSerialNumber = true)
        {
            Certificate certificate = new Certificate(createSerialNumber);
            certificate.Defaults(commonName);
            return certificate;
        }

        /// <summary>
        /// A null array throws, while an empty array returns null rather than an empty list.
        /// Formats are tried in a fixed order: PKCS#12 first, then DER, then PEM. Wrapper
        /// exceptions from the first two attempts are swallowed. A PEM failure, including bytes
        /// that cannot be decoded as text, becomes a CryptographicException. PEM input with no
        /// recognised blocks yields an empty list.
        /// </summary>
        public IList<ICertificate> CreateCertificates(byte[] rawData, PasswordHandler password)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException(nameof(rawData));
            }
            if (rawData.Length == 0)
            {
                return null;
            }

            List<ICertificate> certificates = new List<ICertificate>();

            lock (m_ThisLock)
            {
                // First try to parse as PKCS#12 files, because it may contain private data
                try
                {
                    OpenAsPkcs12(rawData, password, certificates);
                }
                catch (OpenSslWrapperException)
                {
                    // Clears entries added before the failure, for example a PKCS#12 main
                    // certificate converted before one of its CA certificates failed, so that the
                    // next format starts from an empty list.
                    certificates.Clear();
                }
                if (certificates.Count() > 0)
                {
                    return certificates;
                }

                // Second try to parse as DER file
                try
                {
                    OpenAsDer(rawData, certificates);
                }
                catch (OpenSslWrapperException)
                {
                    certificates.Clear();
                }
                if (certificates.Count() > 0)
                {
                    return certificates;
                }

                // Third try to parse as Base64 (PEM)
                try
                {
                    OpenAsPem(rawData, certificates, password);
                }
                catch (DecoderFallbackException) // The array is no ASCII encoded ByteArray
                {
                    throw new CryptographicException("Could not open given byte array");
                }
                catch (OpenSslWrapperException)
                {
                    throw new CryptographicException("Could not open given byte array");
                }
            }

            return certificates;
        }

        /// <summary>
        /// Splits the input into PEM blocks and converts the certificate and key blocks. Each key
        /// is then given to the first certificate whose public key matches; keys that match nothing
        /// are dropped. Certificates are converted and disposed first, and the keys are disposed
        /// only afterwards, so a key is still alive while any certificate that references it is
        /// being converted.
        /// </summary>
        private void OpenAsPem(byte[] rawData, List<ICertificate> certificates, PasswordHandler handler)
        {
            PemParser.PemParser parser = new PemParser.PemParser();
            IList<SinglePem> pemList = parser.ParsePem(rawData);

            List<OpenSslWrapperCryptoKey> keys = new List<OpenSslWrapperCryptoKey>();
            List<OpenSslWrapperX509Cert> certs = new List<OpenSslWrapperX509Cert>();

            ConvertPems(handler, pemList, certs, keys);

            // Assign private Key if possible
            keys.ForEach(key =>
            {
                foreach (OpenSslWrapperX509Cert cert in certs)
                {
                    if (cert.MatchPrivateKeyToPublicKey(key))
                    {
                        cert.PrivateCertKey = key;
                        break;
                    }
                }
            });

            // Convert the OpenSslWrappers to our ICertificates
            certs.ForEach(cert =>
            {
                ICertificate converted = ConvertIntoCertificate(cert);

                certificates.Add(converted);

                cert.Dispose();
            });

            // Cleanup
            keys.ForEach(x => x.Dispose());
            pemList.Clear();
        }

        /// <summary>
        /// Block types are compared exactly and case-sensitively. Only "CERTIFICATE" and the three
        /// listed key types are used; any other block, such as "PUBLIC KEY" or an unencrypted
        /// "PRIVATE KEY", is ignored. The same password handler is passed to every certificate and
        /// key.
        /// </summary>
        private static void ConvertPems(PasswordHandler handler, IList<SinglePem> pems, List<OpenSslWrapperX509Cert> certs, List<OpenSslWrapperCryptoKey> keys)
        {
            foreach (SinglePem pem in pems)
            {
                if ("CERTIFICATE".Equals(pem.Type))
                {
                    OpenSslWrapperX509Cert cert = new OpenSslWrapperX509Cert(new OpenSslWrapperBio(pem.RawData()), handler, true);

                    certs.Add(cert);
                }
                else if ("RSA PRIVATE KEY".Equals(pem.Type) || "EC PRIVATE KEY".Equals(pem.Type) || "ENCRYPTED PRIVATE KEY".Equals(pem.Type))
                {
                    OpenSslWrapperCryptoKey key = OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(new OpenSslWrapperBio(pem.RawData()), handler);

                    keys.Add(key);
                }
            }
        }

        /// <summary>
        /// DER input holds a single certificate, so at most one entry is added and no private key
        /// is attached.
        /// </summary>
        private void OpenAsDer(byte[] rawData, List<ICertificate> certificates)
        {
            ICertificate certificate;

            using (OpenSslWrapperBio publicBio = new OpenSslWrapperBio(rawData))
            {
                using (OpenSslWrapperX509Cert certificateDer = OpenSslWrapperX509Cert.CreateCertFromDer(publicBio))
                {
                    certificate = ConvertIntoCertificate(certificateDer);
                    certificates.Add(certificate);
                }
            }
        }

        /// <summary>
        /// Converts the bag's main certificate and then each CA certificate. When the wrapper holds
        /// a key and the converted certificate has none, the key is written as PEM bytes: EC keys
        /// directly, any other type through the RSA wrapper. For CA certificates only RSA and EC
        /// keys are copied; other key types leave PrivateKey unset.
        /// </summary>
        private void OpenAsPkcs12(byte[] rawData, PasswordHandler password, List<ICertificate> certificates)
        {
            ICertificate certificate = null;
            using (OpenSslWrapperBio bioRawData = new OpenSslWrapperBio(rawData))
            {
                using (OpenSslWrapperPkcs12 pkcs12 = new OpenSslWrapperPkcs12(bioRawData, password))
                {
                    if (pkcs12.Certificate != null)
                    {
                        certificate = ConvertIntoCertificate(pkcs12.Certificate);

                        if ((pkcs12.Certificate.PrivateCertKey != null) && (certificate.PrivateKey == null))
                        {
                            if (pkcs12.Certificate.PrivateCertKey.CryptoKeyType == CryptoKeyType.EC)
                            {
                                certificate.PrivateKey = CertificateUtils.StringToByteArray(pkcs12.Certificate.PrivateCertKey.PrivateKeyAsPEM);
                            }
                            else
                            {
                                using (OpenSslWrapperRSA rsa = pkcs12.Certificate.PrivateCertKey.GetRsa())
                                {
                                    string privateKeyAsPEM = rsa.PrivateKeyAsPEM;
                                    certificate.PrivateKey = CertificateUtils.StringToByteArray(privateKeyAsPEM);
                                }
                            }
                        }
                        certificates.Add(certificate);
                    }

                    IList<OpenSslWrapperX509Cert> caCertificates = pkcs12.CaCertificates;
                    if (caCertificates != null)
                    {
                        foreach (OpenSslWrapperX509Cert caCertificate in caCertificates)
                        {
                            certificate = ConvertIntoCertificate(caCertificate);

                            if (caCertificate.PrivateCertKey != null)
                            {
                                if (caCertificate.PrivateCertKey.CryptoKeyType == CryptoKeyType.RSA)
                                {
                                    using (OpenSslWrapperRSA rsa = caCertificate.PrivateCertKey.GetRsa())
                                    {
                                        string privateKeyAsPEM = rsa.PrivateKeyAsPEM;
                                        certificate.PrivateKey = CertificateUtils.StringToByteArray(privateKeyAsPEM);
                                    }
                                }
                                if (caCertificate.PrivateCertKey.CryptoKeyType == CryptoKeyType.EC)
                                {
                                    string privateKeyAsPEM = caCertificate.PrivateCertKey.PrivateKeyAsPEM;
                                    certificate.PrivateKey = CertificateUtils.StringToByteArray(privateKeyAsPEM);
                                }
                            }
                            certificates.Add(certificate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects two cases before any work: a requested private key that is missing, and
        /// encryption selected without a passphrase. ExportPrivateKey must have a value, because
        /// .Value is read unconditionally. A null TargetCoding returns null, a
        /// CryptographicException also yields null, and other exceptions propagate. The CRL branch
        /// signs an empty revocation list with this certificate using MD5, so that branch needs the
        /// certificate's private key.
        /// </summary>
        public byte[] ExportCertificateUsingConfig(ICertificate certificate, ICertificateExportConfiguration certificateExportConfiguration)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            if (certificateExportConfiguration == null)
            {
                throw new ArgumentNullException(nameof(certificateExportConfiguration));
            }

            if (certificateExportConfiguration.ExportPrivateKey.Value && certificate.PrivateKey == null)
            {
                throw new ArgumentException("The Private key is missing!");
            }
            if (certificateExportConfiguration.ExportPrivateKey.Value && (certificateExportConfiguration.PrivateKeyCipherMode != CipherMode.None) && (certificateExportConfiguration.PassPhrase == null))
            {
                throw new ArgumentException("Provide passphrase for private key, if an encryption was selected.");
            }

            byte[] exportData = null;

            lock (m_ThisLock)
            {
                try
                {
                    if (certificateExportConfiguration.TargetCoding != null)
                    {
                        switch (certificateExportConfiguration.TargetCoding)
                        {
                            case CertificateExportCoding.P12:
                                exportData = ExportP12(certificate, certificateExportConfiguration, exportData);
                                break;

                            case CertificateExportCoding.Pem:
                                exportData = ExportPem(certificate, certificateExportConfiguration);
                                break;

                            case CertificateExportCoding.Der:
                                exportData = ExportDer(certificate);
                                break;

                            case CertificateExportCoding.Crl:
                                IX509Crl crl = GenerateSignedCrl(certificate, new Dictionary<ICertificate, DateTime>(), MessageDigest.Md5);

                                exportData = new byte[crl.X509CrlAsDer.Count];
                                crl.X509CrlAsDer.CopyTo(exportData, 0);

                                break;
                        }
                    }
                }
                catch (CryptographicException)
                {
                    exportData = null;
                }
            }
            return exportData;
        }

        /// <summary>
        /// Reads the certificate's private key whatever ExportPrivateKey says, so a P12 export
        /// always needs one. The issuer chain from GetCertificateChain is added as CA certificates;
        /// without the read right that chain is null and none are added. If BuildPkcs12Chain fails,
        /// the incoming bytes value is returned unchanged, which is null from the export caller.
        /// </summary>
        private byte[] ExportP12(ICertificate certificate, ICertificateExportConfiguration certificateExportConfiguration, byte[] bytes)
        {
            List<ICertificate> caChain = GetCertificateChain(certificate);
            using (OpenSslWrapperStack<OpenSslWrapperX509Cert> caCertificates = new OpenSslWrapperStack<OpenSslWrapperX509Cert>())
            {
                if (caChain != null)
                {
                    foreach (ICertificate cert in caChain)
                    {
                        using (OpenSslWrapperBio publicBio = new OpenSslWrapperBio(cert.PublicCertificate))
                        {
                            caCertificates.Add(new OpenSslWrapperX509Cert(publicBio, false));
                        }
                    }
                }

                using (OpenSslWrapperBio bioPublicCertificate = new OpenSslWrapperBio(certificate.PublicCertificate))
                {
                    using (OpenSslWrapperX509Cert publicCertificate = new OpenSslWrapperX509Cert(bioPublicCertificate))
                    {
                        using (OpenSslWrapperBio bioPrivateKey = new OpenSslWrapperBio(certificate.PrivateKey))
                        {
                            using (OpenSslWrapperCryptoKey privateKey = OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(bioPrivateKey))
                            {
                                using (OpenSslWrapperPkcs12 pkcs12 = new OpenSslWrapperPkcs12(publicCertificate, privateKey))
                                {
                                    pkcs12.CaCertificates = caCertificates;
                                    if (pkcs12.BuildPkcs12Chain(certificate.CommonName, certificateExportConfiguration.PassPhrase))
                                    {
                                        using (OpenSslWrapperBio writeBio = new OpenSslWrapperBio())
                                        {
                                            pkcs12.Write(writeBio);
                                            bytes = writeBio.ReadBytes(writeBio.WrittenBytes);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return bytes;
        }

        /// <summary>
        /// Re-encodes the stored public certificate as DER. The private key and the chain are never
        /// included.
        /// </summary>
        private static byte[] ExportDer(ICertificate certificate)
        {
            byte[] bytes;

            using (OpenSslWrapperBio bioPublicCertificate = new OpenSslWrapperBio(certificate.PublicCertificate))
            {
                using (OpenSslWrapperX509Cert publicCertificate = new OpenSslWrapperX509Cert(bioPublicCertificate))
                {
                    bytes = new byte[publicCertificate.X509CertificateAsDer.Count];
                    publicCertificate.X509CertificateAsDer.CopyTo(bytes, 0);
                }
            }

            return bytes;
        }

        /// <summary>
        /// The stored public certificate bytes are written first, unchanged. Then comes the private
        /// key, when requested, and then the chain, when IncludeChain is set. The key is encrypted
        /// only when a cipher mode is chosen and the passphrase is non-empty. For example, a set
        /// cipher mode with an empty passphrase writes the plain PEM key.
        /// </summary>
        private byte[] ExportPem(ICertificate certificate, ICertificateExportConfiguration certificateExportConfiguration)
        {
            MemoryStream mem = new MemoryStream();

            mem.Write(certificate.PublicCertificate, 0, certificate.PublicCertificate.Length);

            if (certificateExportConfiguration.ExportPrivateKey.Value)
            {
                using (OpenSslWrapperBio bioPrivateKey = new OpenSslWrapperBio(certificate.PrivateKey))
                {
                    using (OpenSslWrapperCryptoKey privateKey = OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(bioPrivateKey))
                    {
                        if (privateKey.CryptoKeyType == CryptoKeyType.RSA)
                        {
                            using (OpenSslWrapperRSA rsa = privateKey.GetRsa())
                            {
                                using (OpenSslWrapperBio bio = new OpenSslWrapperBio())
                                {
                                    // The cipher-mode test comes first and short-circuits, so a
                                    // null PassPhrase with CipherMode.None never reaches .Length.
                                    // A null passphrase with any other mode has already been
                                    // rejected by the caller.
                                    if (!certificateExportConfiguration.PrivateKeyCipherMode.Equals(CipherMode.None) && (certificateExportConfiguration.PassPhrase.Length > 0))
                                    {
                                        rsa.WritePrivateKey(bio, CipherModeUtils.Get(certificateExportConfiguration.PrivateKeyCipherMode.Value), (verify, arguments) => SecUtilities.SecureStringToString(certificateExportConfiguration.PassPhrase));
                                        byte[] bPrivateKey = CertificateUtils.StringToByteArray(bio.ReadString());
                                        mem.Write(bPrivateKey, 0, bPrivateKey.Length);
                                    }
                                    else
                                    {
                                        byte[] bPrivateKey = CertificateUtils.StringToByteArray(rsa.PrivateKeyAsPEM);
                                        mem.Write(bPrivateKey, 0, bPrivateKey.Length);
                                    }

                    }
                        }
                        }

                        // EC keys take the same branch logic through the generic key wrapper. A
                        // key of any other type adds nothing to the output.
                        if (privateKey.CryptoKeyType == CryptoKeyType.EC)
                        {
                            using (OpenSslWrapperBio bio = new OpenSslWrapperBio())
                            {
                                if (!certificateExportConfiguration.PrivateKeyCipherMode.Equals(CipherMode.None) && (certificateExportConfiguration.PassPhrase.Length > 0))
                                {
                                    privateKey.WritePrivateKey(bio, CipherModeUtils.Get(certificateExportConfiguration.PrivateKeyCipherMode.Value), (verify, arguments) => SecUtilities.SecureStringToString(certificateExportConfiguration.PassPhrase));
                                    byte[] bPrivateKey = CertificateUtils.StringToByteArray(bio.ReadString());
                                    mem.Write(bPrivateKey, 0, bPrivateKey.Length);
                }
                else
                {
                                    byte[] bPrivateKey = CertificateUtils.StringToByteArray(privateKey.PrivateKeyAsPEM);
                                    mem.Write(bPrivateKey, 0, bPrivateKey.Length);
                                }
                            }
                        }
                    }
                }
            }

            // Chain certificates follow the key, nearest issuer first, in the order
            // FindCertificateChain produces. Each is written as its stored public certificate
            // bytes.
            if (certificateExportConfiguration.IncludeChain.Value)
            {
                foreach (ICertificate caCertificate in GetCertificateChain(certificate))
                {
                    mem.Write(caCertificate.PublicCertificate, 0, caCertificate.PublicCertificate.Length);
                }
            }

            return mem.ToArray();
        }

        public ICertificateExportConfiguration CreateExportConfigurationInstance()
        {
            return new CertificateExportConfiguration();
        }

        /// <summary>
        /// Subject and issuer names are both built from the subject data, and the certificate signs
        /// itself with a freshly generated key. The public key is set before extensions are
        /// prepared and before signing, because the extension builder receives this same
        /// certificate as both issuer and subject. The new private key is stored as PEM and
        /// encrypted through passwordHandler when cipherMode is not None.
        /// </summary>
        public ICertificate GenerateSelfSignedCertificate(ICertificate subject, MessageDigest messageDigest, CipherMode cipherMode, CryptoKeyType cryptoKeyType, EllipticCurveName ellipticCurveName = EllipticCurveName.Prime256v1, PasswordHandler passwordHandler = null)
        {
            if (subject == null)
            {
                throw new ArgumentNullException(nameof(subject));
            }

            ICertificate certificate = null;

            lock (m_ThisLock)
            {
                using (OpenSslWrapperX509Cert x509Certificate = new OpenSslWrapperX509Cert())
                {
                    using (OpenSslWrapperX509Name x509NameSubject = new OpenSslWrapperX509Name())
                    {
                        x509Certificate.Subject = PrepareX509Subject(subject, x509NameSubject);

                        using (OpenSslWrapperX509Name x509NameIssuer = new OpenSslWrapperX509Name())
                        {
                            x509Certificate.Issuer = PrepareX509Issuer(subject, x509NameIssuer);

                            using (OpenSslWrapperCryptoKey generatedCryptoKey = GenerateCryptoKey(cryptoKeyType, subject.NumberOfBits, ellipticCurveName))
                            {
                                PrepareX509General(subject, x509Certificate);

                                x509Certificate.PublicCertKey = generatedCryptoKey;

                                PrepareX509Extensions(subject.X509Extensions, x509Certificate, x509Certificate);
                                x509Certificate.Sign(generatedCryptoKey, MessageDigestUtils.Get(messageDigest));

                                certificate = ConvertIntoCertificate(x509Certificate);

                                if (certificate != null)
                                {
                                    certificate.PrivateKey = CertificateUtils.StringToByteArray(GetPrivateKey(cipherMode, passwordHandler, generatedCryptoKey));
                                }
                            }
                        }
                    }
                }
            }

            return certificate;
        }

        /// <summary>
        /// Returns null when the issuer lacks a public certificate or a private key. The subject's
        /// key is generated when the subject has none; otherwise it is parsed from the subject's
        /// key with passwordHandler. A request carrying that key and the subject name is signed
        /// first. Its subject and key are then copied into the certificate, which takes the
        /// issuer's subject as its issuer name and is signed with the issuer's key. The same
        /// handler also unlocks the issuer key, so both keys must accept it.
        /// </summary>
        public ICertificate GenerateSignedCertificate(ICertificate issuer, ICertificate subject, MessageDigest messageDigest, CipherMode cipherMode, CryptoKeyType cryptoKeyType, EllipticCurveName ellipticCurveName = EllipticCurveName.Prime256v1, PasswordHandler passwordHandler = null)
        {
            if (issuer == null)
            {
                throw new ArgumentNullException(nameof(issuer));
            }

            if (subject == null)
            {
                throw new ArgumentNullException(nameof(subject));
            }

            if (issuer.PublicCertificate == null)
            {
                return null;
            }

            if (issuer.PrivateKey == null)
            {
                return null;
            }

            ICertificate certificate = null;

            lock (m_ThisLock)
            {
                using (OpenSslWrapperX509Request x509Request = new OpenSslWrapperX509Request())
                {
                    OpenSslWrapperCryptoKey publicKey = null;

                    if (subject.PrivateKey == null)
                    {
                        publicKey = GenerateCryptoKey(cryptoKeyType, subject.NumberOfBits, ellipticCurveName);
                    }
                    else
                    {
                        using (OpenSslWrapperBio bioSubject = new OpenSslWrapperBio(subject.PrivateKey))
                        {
                            publicKey = OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(bioSubject, passwordHandler);
                        }
                    }

                    x509Request.PublicCertKey = publicKey;

                    using (OpenSslWrapperX509Name x509NameSubject = new OpenSslWrapperX509Name())
                    {
                        x509Request.Subject = PrepareX509Subject(subject, x509NameSubject);
                        // The request uses the fixed version value 2, while the certificate itself
                        // gets the subject's Version later in PrepareX509General.
                        x509Request.Version = s_X509CertificateVersion;

                        x509Request.Sign(publicKey, MessageDigestUtils.Get(messageDigest));

                        using (OpenSslWrapperX509Cert x509Certificate = new OpenSslWrapperX509Cert())
                        {
                            x509Certificate.Subject = x509Request.Subject;

                            using (OpenSslWrapperBio bioIssuer = new OpenSslWrapperBio(issuer.PublicCertificate))
                            {
                                using (OpenSslWrapperX509Cert issuerCertificate = new OpenSslWrapperX509Cert(bioIssuer))
                                {
                                    x509Certificate.Issuer = issuerCertificate.Subject;

                                    PrepareX509General(subject, x509Certificate);

                                    // Extensions are built with the real issuer certificate and
                                    // the request, so extension values that refer to the issuer or
                                    // the subject can resolve against them.
                                    PrepareX509Extensions(subject.X509Extensions, issuerCertificate, x509Certificate, x509Request);

                                    x509Certificate.PublicCertKey = x509Request.PublicCertKey;

                                    using (OpenSslWrapperBio bioIssuerPrivateKey = new OpenSslWrapperBio(issuer.PrivateKey))
                                    {
                                        using (OpenSslWrapperCryptoKey issuerPrivateKey = OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(bioIssuerPrivateKey, passwordHandler))
                                        {
                                            x509Certificate.Sign(issuerPrivateKey, MessageDigestUtils.Get(messageDigest));
                                        }
                                    }

                                    certificate = ConvertIntoCertificate(x509Certificate);
                                }
                            }
                        }
                    }

                    if (certificate != null)
                    {
                        // The stored private key is the subject's key, generated or supplied,
                        // re-encoded by GetPrivateKey. It is never the issuer's key.
                        certificate.PrivateKey = CertificateUtils.StringToByteArray(GetPrivateKey(cipherMode, passwordHandler, publicKey));
                    }

                    // Disposed by hand rather than in a using block, because the key comes from
                    // one of two branches above and is still needed until this line.
                    publicKey.Dispose();
                }
            }

            return certificate;
        }

        /// <summary>
        /// Returns null when the issuer lacks a public certificate or a private key. The CRL's last
        /// and next update times are copied from the issuer's validity period. Its version is the
        /// issuer's version string minus one, for example "3" becomes 2, and a non-numeric string
        /// gives 0. Each revoked entry receives a parsed serial and its revocation date. The list
        /// is sorted, signed with the issuer's key, and returned undisposed to the caller.
        /// </summary>
        public IX509Crl GenerateSignedCrl(ICertificate issuer, IDictionary<ICertificate, DateTime> revokedCertificates, MessageDigest messageDigest, PasswordHandler passwordHandler = null)
        {
            if (issuer == null)
            {
                throw new ArgumentNullException(nameof(issuer));
            }

            if (issuer.PublicCertificate == null)
            {
                return null;
            }

            if (issuer.PrivateKey == null)
            {
                return null;
            }

            OpenSslWrapperX509Crl crl = new OpenSslWrapperX509Crl();

            lock (m_ThisLock)
            {
                crl.LastUpdate = issuer.ValidFrom;
                crl.NextUpdate = issuer.ValidUntil;

                using (OpenSslWrapperBio bioIssuer = new OpenSslWrapperBio(issuer.PublicCertificate))
                {
                    using (OpenSslWrapperX509Cert issuerCertificate = new OpenSslWrapperX509Cert(bioIssuer))
                    {
                        // The CRL issuer name is taken from the parsed issuer certificate's
                        // subject.
                        crl.Issuer = issuerCertificate.Subject;

                        if (int.TryParse(issuer.Version, out int version))
                        {
                            crl.Version = version - 1;
                        }
                        else
                        {
                            crl.Version = 0;
                        }

                        using (OpenSslWrapperBio bioIssuer1 = new OpenSslWrapperBio(issuer.PublicCertificate))
                        {
                            using (OpenSslWrapperX509Cert issuerCertificate1 = new OpenSslWrapperX509Cert(bioIssuer1))
                            {
                                // A second parse of the same issuer certificate is passed as both
                                // issuer and subject for the CRL extensions. The extensions come
                                // from the issuer's own extension list.
                                PrepareX509CrlExtensions(issuer.X509Extensions, issuerCertificate1, crl);
                            }
                        }

                        if (revokedCertificates != null)
                        {
                            foreach (KeyValuePair<ICertificate, DateTime> revokedCert in revokedCertificates)
                            {
                                using (OpenSslWrapperX509RevokedCert revoked = new OpenSslWrapperX509RevokedCert())
                                {

                                    // A leading "0" is added because .NET's hex BigInteger parsing
                                    // treats a high first digit as a sign bit. For example, "FF"
                                    // alone would parse as -1, while "0FF" gives 255.
                                    if (System.Numerics.BigInteger.TryParse("0" + revokedCert.Key.SerialNumber, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out System.Numerics.BigInteger serialNumber))
                                    {
                                        revoked.SerialNumber = serialNumber;
}
                                    else
                                    {
                                        revoked.SerialNumber = 0; // Auto mode in the wrapper
                                    }

                                    revoked.RevocationDate = revokedCert.Value;
                                    revoked.RevocationReason = -1;

                                    crl.AddCertificate(revoked);
                                }
                            }
                        }

                        // Entries are sorted before the signature is computed, because a change to
                        // the entry list after signing would no longer match the signature.
                        crl.Sort();

                        using (OpenSslWrapperBio bioIssuerPrivateKey = new OpenSslWrapperBio(issuer.PrivateKey))
                        {
                            using (OpenSslWrapperCryptoKey issuerPrivateKey = OpenSslWrapperCryptoKey.CryptoKeyFromPrivateKey(bioIssuerPrivateKey, passwordHandler))
                            {
                                crl.Sign(issuerPrivateKey, MessageDigestUtils.Get(messageDigest));
                            }
                        }
                    }
                }
            }

            return crl;
        }

        /// <summary>
        /// Returns null without the read right. Otherwise it returns every stored certificate
        /// object matching the feature filter, except objects whose "ProjectVersionSecurity" read
        /// reports SetToDefaultDueToLowVersion. foo only receives that read's value. Objects that
        /// GetCertificate cannot turn into a certificate are skipped.
        /// </summary>
        public List<ICertificate> GetCertificates(CertificateFeatures certificateFeatures)
        {
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return null;
            }

            List<ICertificate> certificates = new List<ICertificate>();

            foreach (ICoreObject coreObject in CertCreator.GetCertificates(certificateFeatures))
            {
                object foo = null;
                if ((coreObject != null) && (CoreAttributeAccess.GetAttribute(coreObject, "ProjectVersionSecurity", "Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData", ref foo) != CoreAttributeAccess.AccessCode.SetToDefaultDueToLowVersion))
                {
                    ICertificate certificate = GetCertificate(coreObject);
                    if (certificate != null)
                    {
                        certificates.Add(certificate);
                    }
                }
            }

            return certificates;
        }

        /// <summary>
        /// Without the read right, returns null. Certificates come from the module's
        /// SecurityNgElements links, and with allCertificates set the trusted-container
        /// certificates are appended. Objects that do not yield a certificate are dropped.
        /// </summary>
        public List<ICertificate> GetModuleCertificates(ICoreObject module, bool allCertificates = false)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return null;
            }

            return GetCertificateObjects(module, allCertificates).Select(GetCertificate).Where(cert => cert != null).ToList();
        }

        /// <summary>
        /// Returns an empty list rather than null when the read right is missing or when no stored
        /// object matches the certificate's PEM text. Linked objects are searched in both link
        /// directions.
        /// </summary>
        public IList<ICoreObject> GetAssignedModules(ICertificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            List<ICoreObject> ret = new List<ICoreObject>();

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return ret;
            }

            ICoreObject coreCert = CertCreator.GetCertificate(CertificateUtils.ByteArrayToString(certificate.PublicCertificate));
            if (coreCert == null)
            {
                return ret;
            }

            ICoreObjectCollection linkedModules = coreCert.TryGetLinkedObjects(SecurityNgElementData.SecurityNgDeviceItems, GetLinkedObjectsFlags.SearchIndependentOfDirection);
            if ((linkedModules != null) && (linkedModules.Count > 0))
            {
                ret.AddRange(linkedModules.ToArray());
            }

            return ret;
        }

        /// <summary>
        /// HasFlag keeps a certificate only when all of its feature bits are in the requested mask.
        /// For example, a mask of A|B keeps certificates with A, with A|B, or with no features at
        /// all, and drops a certificate with A|C.
        /// </summary>
        public List<ICertificate> GetModuleCertificates(ICoreObject module, CertificateFeatures certificateFeatures)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return null;
            }

            return GetModuleCertificates(module, false).Where(moduleCertificate => certificateFeatures.HasFlag(moduleCertificate.CertificateFeatures)).ToList();
        }

        /// <summary>
        /// Users with only the read right get a certificate parsed from the decrypted public PEM
        /// attribute, so it never includes a private key. Users with the manage right get the full
        /// deserialized certificate blob. In both cases the metadata attributes then overwrite the
        /// matching properties.
        /// </summary>
        public ICertificate GetCertificate(ICoreObject coreObject)
        {
            if (coreObject == null)
            {
                throw new ArgumentNullException(nameof(coreObject));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return null;
            }

            ICertificate certificate = null;

            lock (m_ThisLock)
            {
                if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
                {
                    string publicCertificate = CertCreator.GetDecryptedAttrFromCfgObj<string>(coreObject.GetConfigObject(), "CertificatePublic", string.Empty);
                    if (!string.IsNullOrEmpty(publicCertificate))
                    {
                        // The empty-string guard matters here: CreateCertificates returns null for
                        // an empty array, and FirstOrDefault on null would throw. No password is
                        // passed, so only unencrypted public data can be read.
                        certificate = CreateCertificates(Encoding.UTF8.GetBytes(publicCertificate), null).FirstOrDefault();
                    }
                }
                else
                {
                    CoreBlob data;
                    if ((CoreAttributeAccess.GetAttribute(coreObject, "Certificate", "Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData", out data, new CoreBlob(), false) == CoreAttributeAccess.AccessCode.AvailableAndValid) && (null != data) && (data.Length > 0))
                    {
                        certificate = CertCreator.Deserialize(data);
                    }
                }

                if (certificate != null)
                {
                    IConfigObject configObject = coreObject.GetConfigObject();

                    // Each attribute is stored with its own integer type, and the casts must match
                    // it: features as ulong, category as long, usage as ulong and changed as long.
                    certificate.CertificateFeatures = (CertificateFeatures)(long)CertCreator.GetDecryptedAttrFromCfgObj<ulong>(configObject, "CertificateFeatures", 0ul);
                    certificate.CertificateCategory = (CertificateCategory)(int)CertCreator.GetDecryptedAttrFromCfgObj<long>(configObject, "CertificateCategory", 0L);
                    certificate.CertificateUsage = (CertificateUsage)(int)CertCreator.GetDecryptedAttrFromCfgObj<ulong>(configObject, "CertificateUsage", 0ul);
                    certificate.CertificateId = CertCreator.GetAttrFromCfgObj<uint>(configObject, "CertificateID", 0);
                    certificate.CertificateChanged = (CertificateChanged)CertCreator.GetDecryptedAttrFromCfgObj<long>(configObject, "CertificateChanged", 0L);
                    // Responsibility is stored as text. uint.Parse throws FormatException when the
                    // stored text is not a number; a missing attribute uses "0".
                    certificate.CertificateResponsibility = (CertificateResponsibility)uint.Parse(CertCreator.GetDecryptedAttrFromCfgObj<string>(configObject, "CertificateResponsibility", "0"));
                }
            }

            return certificate;
        }

        /// <summary>
        /// Returns null for a null certificate or when the read right is missing. Otherwise it
        /// returns the issuers found among the cached project certificates, nearest first, without
        /// the certificate itself.
        /// </summary>
        public List<ICertificate> GetCertificateChain(ICertificate certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return null;
            }

            List<ICertificate> result = new List<ICertificate>();

            lock (m_ThisLock)
            {
                using (OpenSslWrapperBio bio = new OpenSslWrapperBio(certificate.PublicCertificate))
                {
                    using (OpenSslWrapperX509Cert x509Cert = new OpenSslWrapperX509Cert(bio))
                    {
                        foreach (ICertificate cert in FindCertificateChain(x509Cert))
                        {
                            result.Add(cert);
                        }
                    }
                }                
            }

            return result;
        }

        /// <summary>
        /// Recurses from each found issuer to that issuer's own issuer, and stops once no issuer is
        /// found. A self-signed root ends the chain, because FindCertificateIssuer skips the
        /// certificate itself.
        /// </summary>
        private List<ICertificate> FindCertificateChain(OpenSslWrapperX509Cert x509Cert)
        {
            List<ICertificate> caCertificates = new List<ICertificate>();
            OpenSslWrapperX509Cert caWrapper = null;

            caWrapper = FindCertificateIssuer(x509Cert);

            if (caWrapper != null)
            {
                ICertificate caCertificate = ConvertIntoCertificate(caWrapper);

                caCertificates.Add(caCertificate);

                caCertificates.AddRange(FindCertificateChain(caWrapper));
            }

            return caCertificates.ToList();
        }

        /// <summary>
        /// Picks the first cached certificate that is not the certificate itself, whose subject
        /// matches the certificate's issuer, and whose public key verifies the certificate's
        /// signature. It returns the cached wrapper itself, so callers must not dispose the result.
        /// </summary>
        private OpenSslWrapperX509Cert FindCertificateIssuer(OpenSslWrapperX509Cert certificate)
        {
            foreach (OpenSslWrapperX509Cert caCertificate in CertificatesInProject)
            {
                if (!certificate.Compare(caCertificate) && certificate.IssuedBy(caCertificate) && certificate.Verify(caCertificate.PublicCertKey))
                {
                    return caCertificate;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes only the module's link to each certificate object; the certificate objects stay
        /// stored. Unknown IDs and unlinked certificates are ignored. A module that is deleted or
        /// being deleted is left untouched, and the result is still true.
        /// </summary>
        public bool RemoveModuleCertificates(ICoreObject module, IList<ICertificate> certificates)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return false;
            }

            if (!module.IsDeleted && !module.IsDeleting)
            {
                IConfigLinkCollection linkedModules = module.GetConfigObject().LinkAccess.GetLinkCollection((int)SecurityNgElementData.InRelations.SecurityNgElements);
                foreach (ICertificate certificate in certificates)
                {
                    ICoreObject coreObject = CertCreator.GetCertificate(certificate.CertificateId);
                    IConfigBase certificateConfigObject = coreObject?.GetConfigObject();
                    // Release link without deleting the certificate
                    if ((coreObject != null) && linkedModules.Contains(certificateConfigObject))
                    {
                        linkedModules.Remove(certificateConfigObject);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true whenever the manage right is present, even when links failed. Callers must
        /// inspect errorAndWarnings for the per-certificate warnings. Certificates already linked
        /// to the module are skipped, so repeated calls add no duplicate links.
        /// </summary>
        public bool LinkModuleCertificates(ICoreObject module, IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings, uint caId = 0u)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            IList<IErrorAndWarning> ewErrors = new List<IErrorAndWarning>();
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                errorAndWarnings = ewErrors;
                return false;
            }

            if (!module.IsDeleted && !module.IsDeleting)
            {
                IConfigLinkCollection linkedCertificates = module.GetConfigObject().LinkAccess.GetLinkCollection((int)SecurityNgElementData.InRelations.SecurityNgElements);
                foreach (ICertificate certificate in certificates)
                {
                    ICoreObject certificateObject = CertCreator.GetCertificate(certificate.CertificateId);
                    if (certificateObject == null)
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                        ewErrors.Add(ewErrorAndWarning);
                    }
                    else
                    {
                        IConfigBase certificateConfigObject = certificateObject.GetConfigObject();
                        // Only link certificates that are not yet assigned to the module
                        if (!linkedCertificates.Contains(certificateConfigObject))
                        {
                            // A CA link is made only for certificates whose category includes
                            // DeviceCertificate and only when caId is non-zero. For example, caId
                            // 0 links the certificate to the module alone.
                            bool linkRootCertificate = certificate.CertificateCategory.HasFlag(CertificateCategory.DeviceCertificate) && (caId != 0);
                            if (!LinkCertificateToModule(module, certificateObject, linkRootCertificate, caId))
                            {
                                ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning((MultiLanguageString)new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)).ToString(), Severity.Warning);
                                ewErrors.Add(ewErrorAndWarning);
                            }
                        }
                    }
                }
            }
            errorAndWarnings = ewErrors;
            return true;
        }

        /// <summary>
        /// The CA link is attempted first, and its failure returns false before the module link is
        /// tried.
        /// </summary>
        private bool LinkCertificateToModule(ICoreObject module, ICoreObject certificate, bool linkRootCertificate, uint caId=0u)
        {
            if (linkRootCertificate)
            {
                if (!LinkToCertificateAuthority(certificate, caId))
                {
                    return false;
                }
            }

            if (!CertCreator.AddSecurityElementLink(certificate, module, (int)SecurityNgElementData.SecurityNgDeviceItems))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false for a null certificate or an unknown CA ID, and in that case leaves any
        /// existing root link in place. Otherwise it removes all current root links, so the
        /// certificate keeps at most one. It then links in both directions: RootCertificate from
        /// the certificate to the CA and ClientCertificates from the CA to the certificate.
        /// </summary>
        private bool LinkToCertificateAuthority(ICoreObject certificate, uint caId)
        {
            if (certificate == null)
            {
                return false;
            }
            ICoreObject caObject = CertCreator.GetCertificate(caId);
            if (caObject == null)
            {
                return false;
            }
            // Only allow one root
            RemoveLinkToCertificateAuthority(certificate);

            if (!CertCreator.AddSecurityElementLink(certificate, caObject, (int)SecurityNgCertificateData.RootCertificate))
            {
                return false;
            }
            if (!CertCreator.AddSecurityElementLink(caObject, certificate, (int)SecurityNgCertificateData.ClientCertificates))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The CA objects are copied into a separate list first, because removing links while
        /// enumerating the live link collection would change the collection during the loop. Both
        /// link directions are removed for each CA.
        /// </summary>
        private static void RemoveLinkToCertificateAuthority(ICoreObject certificate)
        {
            IConfigLinkCollection configLinkCollection = certificate.GetConfigObject().LinkAccess.GetLinkCollection((int)SecurityNgCertificateData.RootCertificate);
            List<ICoreObject> caRelations = new List<ICoreObject>();

            foreach (IConfigObject caRelation in configLinkCollection)
            {
                caRelations.Add(caRelation.ConfigObject.CoreObject);
            }

            foreach (ICoreObject ca in caRelations)
            {
                certificate.RemoveLink(SecurityNgCertificateData.RootCertificate, ca);
                ca.RemoveLink(SecurityNgCertificateData.ClientCertificates, certificate);
            }
        }

        private List<ICoreObject> GetCertificateObjects(ICoreObject module, bool allCertificates=false)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            // Only linked objects of the certificate type are kept. Other security elements linked
            // to the module are ignored.
            List<ICoreObject> certificateObjects = module.GetLinkedObjects(DeviceItemData.SecurityNgElements).Cast<ICoreObject>().Where(item => (item.IsTypeOf(SecurityNgCertificateData.FullName))).ToList();

            if (allCertificates)
            {
                List<ICoreObject> trustCertificateObjects = GetTrustedModuleCertificates(module);

                if (trustCertificateObjects.Count > 0)
                {
                    certificateObjects.AddRange(trustCertificateObjects);
                }
            }

            return certificateObjects;
        }

        /// <summary>
        /// Returns an empty list when the module has no trusted container. Otherwise it collects
        /// the container's SourceElements links and keeps only objects of the certificate type.
        /// </summary>
        private List<ICoreObject> GetTrustedModuleCertificates(ICoreObject module)
        {
            List<ICoreObject> result = new List<ICoreObject>();

            IConfigObject trustedContainerConfigObject = GetTrustedCertificateContainer(module);
            if (trustedContainerConfigObject != null)
            {
                IConfigObjectCollection configObjectCollection = (IConfigObjectCollection)trustedContainerConfigObject.ConfigObject.HwcnBasicsFacade.CreateConfigObjectCollection(null, true);

                IConfigLinkCollection configSourceCertificates = trustedContainerConfigObject.ConfigObject.LinkAccess.GetLinkCollection((int)SecurityNgCertificateData.SourceElements);

                if ((configSourceCertificates != null) && (configSourceCertificates.Count > 0))
                {
                    foreach (IConfigObject configObject in configSourceCertificates)
                    {
                        configObjectCollection.Add(configObject.ConfigObject);
                    }
                }

                result.AddRange(configObjectCollection.Cast<IConfigObject>().Where(configobject => configobject.ConfigObject.IsTypeOf((int)SecurityNgCertificateData.TypeId, true)).Select(configobject => configobject.ConfigObject.CoreObject));
            }

            return result;
        }

        /// <summary>
        /// Takes the first child linked to the module whose core subtype is the trusted-container
        /// subtype string, or returns null when there is none.
        /// </summary>
        private IConfigObject GetTrustedCertificateContainer(ICoreObject module)
        {
            ICoreObjectCollection coreObjectCollection = module.GetLinkedObjects(SecurityNgElementData.Children);
            if (coreObjectCollection == null)
            {
                return null;
            }

            IConfigObject trustedContainerConfigObject = null;
            foreach (ICoreObject coreObject in coreObjectCollection)
            {
                if (coreObject.GetAttributeSet(typeof(ICoreAttributes), false) is ICoreAttributes coreAttributesSet && (coreAttributesSet.Subtype == "NcmSec.Certificate.TrustedContainer"))
                {
                    trustedContainerConfigObject = coreObject.GetConfigObject();
                    break;
                }
            }

            return trustedContainerConfigObject;
        }

        /// <summary>
        /// Returns false when the module has no trusted container. For each trusted certificate
        /// whose ID is in the given list, it removes that certificate's TargetElements and
        /// SecurityNgDeviceItems links to the container and removes its ID from the module's ID
        /// attribute. The certificate objects themselves are never deleted.
        /// </summary>
        public bool RemoveModuleTrustedCertificates(ICoreObject module, IList<ICertificate> certificates)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return false;
            }

            if (!module.IsDeleted && !module.IsDeleting)
            {
                IConfigObject trustedCertificateContainerObject = GetTrustedCertificateContainer(module);
                if (trustedCertificateContainerObject == null)
                {
                    return false;
                }

                List<ICoreObject> trustedModuleCertificates = GetTrustedModuleCertificates(module);

                List<uint> trustedClientCertificateIds = new List<uint>();

                foreach (ICoreObject trustedModuleCertificateObject in trustedModuleCertificates)
                {
                    ICertificate trustedModuleCertificate = GetCertificate(trustedModuleCertificateObject);

                    if (trustedModuleCertificate != null)
                    {
                        foreach (ICertificate certificate in certificates)
                        {
                            if (trustedModuleCertificate.CertificateId == certificate.CertificateId)
                            {
                                ICoreObject certificateObject = CertCreator.GetCertificate(certificate.CertificateId);
                                if (certificateObject != null)
                                {
                                    // Release link without deleting the certificate
                                    certificateObject.RemoveLink(SecurityNgCertificateData.TargetElements, trustedCertificateContainerObject.ConfigObject.CoreObject);
                                    certificateObject.RemoveLink(SecurityNgCertificateData.SecurityNgDeviceItems, trustedCertificateContainerObject.ConfigObject.CoreObject);

                                    trustedClientCertificateIds.Add(certificate.CertificateId);

                                    break;
                                }
                            }
                        }
                    }
                }

                RemoveTrustedClientCertificateIDs(module, trustedClientCertificateIds);
            }
            return true;
        }

        /// <summary>
        /// Creates the trusted container when it is missing. For each certificate it adds a link
        /// from the certificate to the container and a link from the container to the module, then
        /// appends the certificate's ID. Failed certificates only add warnings. The method returns
        /// true as long as the container exists and the manage right is present.
        /// </summary>
        public bool LinkModuleTrustedCertificates(ICoreObject module, IList<ICertificate> certificates, out IList<IErrorAndWarning> errorAndWarnings)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }

            IList<IErrorAndWarning> ewErrors = new List<IErrorAndWarning>();
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                errorAndWarnings = ewErrors;
                return false;
            }

            if (!module.IsDeleted && !module.IsDeleting)
            {
                IConfigObject trustedCertificateContainerObject = GetTrustedCertificateContainer(module); 
                if (trustedCertificateContainerObject == null)
                {
                    trustedCertificateContainerObject = CertCreator.CreateTrustedCertificateObject(module);

                    if (trustedCertificateContainerObject == null)
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                        ewErrors.Add(ewErrorAndWarning);

                        errorAndWarnings = ewErrors;
                        return false;
                    }
                }

                IList<uint> trustedClientCertificateIds = null;
                try
                {
                    // If the stored ID list cannot be read, the method starts from an empty list.
                    // The write at the end then replaces the unreadable value.
                    trustedClientCertificateIds = GetTrustedClientCertificateIDs(module);
                }
                catch (ConfigException)
                {
                    trustedClientCertificateIds = new List<uint>();
                }

                foreach (ICertificate certificate in certificates)
                {
                    ICoreObject certificateObject = CertCreator.GetCertificate(certificate.CertificateId);
                    if (certificateObject == null)
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                        ewErrors.Add(ewErrorAndWarning);

                        continue;
                    }

                    if (!CertCreator.AddSecurityElementLink(certificateObject, trustedCertificateContainerObject.ConfigObject.CoreObject, (int)SecurityNgCertificateData.TargetElements))
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                        ewErrors.Add(ewErrorAndWarning);

                        continue;
                    }

                    if (!CertCreator.AddSecurityElementLink(trustedCertificateContainerObject.ConfigObject.CoreObject, module, (int)SecurityNgCertificateData.SecurityNgDeviceItems))
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning((MultiLanguageString)new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)).ToString(), Severity.Warning);
                        ewErrors.Add(ewErrorAndWarning);

                        continue;
                    }

                    // IDs are appended without a duplicate check, so linking an already trusted
                    // certificate again lists its ID twice.
                    trustedClientCertificateIds.Add(certificate.CertificateId);
                }

                // The whole list is written back as one semicolon-separated string attribute on
                // the module.
                SetTrustedClientCertificateIDs(module, trustedClientCertificateIds.ToArray());
            }
            errorAndWarnings = ewErrors;
            return true;
        }

        /// <summary>
        /// This read needs the manage right, not the read right. Without it, and for deleted
        /// modules or modules without a container, it returns an empty list.
        /// </summary>
        public List<ICertificate> GetModuleTrustedCertificates(ICoreObject module)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            List<ICertificate> result = new List<ICertificate>();

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return result;
            }

            if (!module.IsDeleted && !module.IsDeleting)
            {
                if (GetTrustedCertificateContainer(module) != null)
                {
                    List<ICoreObject> trustedModuleCertificates = GetTrustedModuleCertificates(module);
                    foreach (ICoreObject trustedModuleCertificate in trustedModuleCertificates)
                    {
                        ICertificate certificate = GetCertificate(trustedModuleCertificate);
                        if (certificate != null)
                        {
                            result.Add(certificate);
                        }
                    }
                }
            }
            return result;
        }

        public ICertificate GetCertificateById(uint certificateId)
        {
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ReadEngineeringData))
            {
                return null;
            }

            ICoreObject coreObject = CertCreator.GetCertificate(certificateId);

            if (coreObject == null)
            {
                return null;
            }

            // Goes through GetCertificate, so the result's contents depend on the same rights
            // split as there.
            return GetCertificate(coreObject);
        }

        /// <summary>
        /// Returns false without the manage right or for an unknown ID. A certificate linked
        /// through SecurityNgDeviceItems to more than one object is kept, and the method still
        /// returns true. With zero or one link it is deleted; for example, one linked module means
        /// deletion.
        /// </summary>
        public bool DeleteCertificate(uint certificateId)
        {
            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return false;
            }

            ICoreObject coreObject = CertCreator.GetCertificate(certificateId);

            if (coreObject == null)
            {
                return false;
            }

            ICoreObjectCollection linkedModules = coreObject.TryGetLinkedObjects(SecurityNgElementData.SecurityNgDeviceItems, GetLinkedObjectsFlags.SearchIndependentOfDirection);
            if ((linkedModules != null) && (linkedModules.Count > 1))
            {
                return true;
            }

            if (!coreObject.IsDeleted)
            {
                coreObject.Delete();
            }

            return true;
        }

        /// <summary>
        /// Overwrites the stored object's attributes in place, keeping its ID. A positive caId
        /// relinks the certificate to that CA, while 0 removes its root link. The cache is then
        /// rebuilt, because its count-based check would not notice a replaced certificate. If the
        /// object is already deleted, nothing changes and the result depends only on the list
        /// passed in.
        /// </summary>
        public bool ReplaceCertificate(uint certificateId, ICertificate newCertificate, uint caId, IList<ErrorAndWarning> errors = null)
        {
            if (newCertificate == null)
            {
                throw new ArgumentNullException(nameof(newCertificate));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return false;
            }

            // certificateId is unsigned, so this test rejects only 0.
            if (certificateId <= 0)
            {
                return false;
            }

            string _certificateCategory = Helper.GetDescriptionStringOfEnum(newCertificate.CertificateCategory);

            ICoreObject certificateObject = CertCreator.GetCertificate(certificateId);

            if (certificateObject == null)
            {
                return false;
            }

            if (errors == null)
            {
                errors = new List<ErrorAndWarning>();
            }

            if (!certificateObject.IsDeleted)
            {
                // The returned list replaces the local reference. Any warnings added below go into
                // that returned list, not into the list the caller passed.
                errors = CertCreator.SetCertificateAttributes(certificateObject.GetConfigObject(), newCertificate, _certificateCategory, false);

                if (caId > 0)  // set new root cert
                {
                    if (!LinkToCertificateAuthority(certificateObject, caId))
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                        errors.Add(ewErrorAndWarning);
                    }
                }
                else // remove root cert link
                {
                    RemoveLinkToCertificateAuthority(certificateObject);
                }

                InitCertificatesInProject();
            }

            return (errors != null) && !(errors.Count > 0);
        }

        /// <summary>
        /// Saves newCertificate into an existing, non-deleted object. It differs from
        /// UpdateCertificateWithNewId only in the false flag passed to SaveCertificate. The result
        /// is true only for a non-null, empty error list.
        /// </summary>
        public bool UpdateCertificate(ICoreObject coreObject, ICertificate newCertificate)
        {
            if (newCertificate == null)
            {
                throw new ArgumentNullException(nameof(newCertificate));
            }
            if (coreObject == null)
            {
                throw new ArgumentNullException(nameof(coreObject));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return false;
            }

            if (coreObject.IsDeleted)
            {
                return false;
            }

            IList<ErrorAndWarning> errors = CertCreator.SaveCertificate(newCertificate, coreObject, false);

            return (errors != null) && !(errors.Count > 0);
        }

        public bool UpdateCertificateWithNewId(ICoreObject coreObject, ICertificate newCertificate)
        {
            if (newCertificate == null)
            {
                throw new ArgumentNullException(nameof(newCertificate));
            }
            if (coreObject == null)
            {
                throw new ArgumentNullException(nameof(coreObject));
            }

            if (!CertCreator.UserManagement.IsFunctionAllowed(FunctionRight.ManageEngineeringData))
            {
                return false;
            }

            if (coreObject.IsDeleted)
            {
                return false;
            }

            IList<ErrorAndWarning> errors = CertCreator.SaveCertificate(newCertificate, coreObject, true);

            return (errors != null) && !(errors.Count > 0);
        }

        /// <summary>
        /// Reading this value does not advance the counter, so two reads before a save return the
        /// same number.
        /// </summary>
        public uint NextId {
            get 
            {
                return CertCreator.CurrentCertificateId + 1;
            }
        }

        /// <summary>
        /// Returns the certificate folder's modification time. When the folder or its attribute set
        /// is missing, it returns the current UTC time, which changes on every read.
        /// </summary>
        public DateTime LastModifiedTime
        {
            get
            {
                ICoreObject coreObject = CertCreator.CertificateFolder;
                if (coreObject == null)
                {
                    return DateTime.UtcNow;
                }

                // returns time of last modification
                var coreAttributes = coreObject.GetAttributeSet(typeof(ICoreAttributes), false) as ICoreAttributes;
                if (coreAttributes != null)
                {
                    return coreAttributes.ModifiedTime;
                }

                return DateTime.UtcNow;
            }
        }

        #endregion

        #region Manage Certificates - X509 Methods

        private OpenSslWrapperX509Name PrepareX509Subject(ICertificate certificate, OpenSslWrapperX509Name x509Name)
        {
            if (x509Name == null)
            {
                throw new ArgumentNullException(nameof(x509Name));
            }
            return PrepareX509Name(certificate, x509Name);
        }

        private OpenSslWrapperX509Name PrepareX509Issuer(ICertificate certificate, OpenSslWrapperX509Name x509Name)
        {
            if (x509Name == null)
            {
                throw new ArgumentNullException(nameof(x509Name));
            }
            return PrepareX509Name(certificate, x509Name);
        }

        /// <summary>
        /// Chooses one string encoding for all name entries. If any of the eight fields contains a
        /// character outside the allowed set, all entries use UTF8String. For example, an email
        /// containing "@" or a name with "ü" switches the whole name to UTF8String. Regex.IsMatch
        /// throws on null, so every field must be non-null even though empty fields are not
        /// written.
        /// </summary>
        private OpenSslWrapperX509Name PrepareX509Name(ICertificate certificate, OpenSslWrapperX509Name x509Name)
        {
            if (x509Name == null)
            {
                throw new ArgumentNullException(nameof(x509Name));
            }

            // Covers letters, digits, space and ' ( ) + , - . / : = ?, where ",-\." is a range
            // covering the comma, hyphen and period.
            const string printableString = @"^[a-zA-Z0-9 '\(\)\+,-\./:=\?]*$";

            // Check Regular Expression if we need to use UTF8String
            Asn1CharacterType _asn1Type = Asn1CharacterType.PrintableString;

            if (!Regex.IsMatch(certificate.CommonName, printableString) ||
                !Regex.IsMatch(certificate.Country, printableString) ||
                !Regex.IsMatch(certificate.Organization, printableString) ||
                !Regex.IsMatch(certificate.Location, printableString) ||
                !Regex.IsMatch(certificate.OrganizationalUnit, printableString) ||
                !Regex.IsMatch(certificate.State, printableString) ||
                !Regex.IsMatch(certificate.DomainComponent, printableString) ||
                !Regex.IsMatch(certificate.Email, printableString))
            {
                _asn1Type = Asn1CharacterType.Utf8String;
            }

            x509Name.Asn1StringDefaultMask = _asn1Type;

            if (!string.IsNullOrEmpty(certificate.CommonName))
            {
                x509Name.CommonName = certificate.CommonName;
            }

            if (!string.IsNullOrEmpty(certificate.Country))
            {
                x509Name.Country = certificate.Country;
            }

            if (!string.IsNullOrEmpty(certificate.Organization))
            {
                x509Name.Organization = certificate.Organization;
            }

            if (!string.IsNullOrEmpty(certificate.Location))
            {
                x509Name.Location = certificate.Location;
            }

            if (!string.IsNullOrEmpty(certificate.OrganizationalUnit))
            {
                x509Name.OrganizationUnit = certificate.OrganizationalUnit;
            }

            if (!string.IsNullOrEmpty(certificate.State))
            {
                x509Name.StateOrProvince = certificate.State;
            }

            if (!string.IsNullOrEmpty(certificate.DomainComponent))
            {
                x509Name.DomainComponent = certificate.DomainComponent;
            }

            if (!string.IsNullOrEmpty(certificate.Email))
            {
                x509Name.Email = certificate.Email;
            }

            return x509Name;
        }

        /// <summary>
        /// Adds each extension to subjectCertificate. A critical extension gets a "critical,"
        /// prefix unless its value already contains "critical" anywhere, in any case. For example,
        /// "CA:TRUE" marked critical becomes "critical,CA:TRUE". Extensions that the wrapper cannot
        /// create, seen as a zero handle, are skipped silently.
        /// </summary>
        private OpenSslWrapperX509Cert PrepareX509Extensions(IList<ICertificateExtension> x509Extensions, OpenSslWrapperX509Cert issuerCertificate, OpenSslWrapperX509Cert subjectCertificate, OpenSslWrapperX509Request request = null)
        {
            if (x509Extensions != null)
            {
                foreach (ICertificateExtension extension in x509Extensions)
                {
                    if (extension != null)
                    {
                        string value = extension.Value;

                        Regex regex = new Regex("critical", RegexOptions.IgnoreCase);
                        if (!regex.Match(value).Success && extension.IsCritical)
                        {
                            value = "critical," + value;
                        }

                        using (OpenSslWrapperX509Extension x509Extension = new OpenSslWrapperX509Extension(issuerCertificate, subjectCertificate, request, ShortNameOfExtenison(extension.CertificateExtensionType), value))
                        {
                            if (x509Extension.Handle != IntPtr.Zero)
                            {
                                subjectCertificate.AddExtension(x509Extension);
                            }
                        }
                    }
                }
            }

            return subjectCertificate;
        }

        /// <summary>
        /// Uses the issuer certificate as both issuer and subject when building the extensions.
        /// IsCritical is not applied here, so criticality must already be part of the value text.
        /// Extensions that cannot be created are skipped silently.
        /// </summary>
        private OpenSslWrapperX509Crl PrepareX509CrlExtensions(IList<ICertificateExtension> x509Extensions, OpenSslWrapperX509Cert issuerCertificate, OpenSslWrapperX509Crl x509Crl, OpenSslWrapperX509Request request = null)
        {
            if ((x509Extensions != null) && (x509Crl != null))
            {
                foreach (ICertificateExtension extension in x509Extensions)
                {
                    if (extension != null)
                    {
                        using (OpenSslWrapperX509Extension x509Extension = new OpenSslWrapperX509Extension(issuerCertificate, issuerCertificate, request, ShortNameOfExtenison(extension.CertificateExtensionType), extension.Value))
                        {
                            if (x509Extension.Handle != IntPtr.Zero)
                            {
                                x509Crl.AddExtension(x509Extension);
                            }
                        }
                    }
                }
            }

            return x509Crl;
        }

        /// <summary>
        /// Copies the validity period and version, and a non-numeric version gives 0. Unlike the
        /// CRL path, no 1 is subtracted from the version. The serial number is parsed as hex into
        /// an Int32: "1A" gives 26, "FFFFFFFF" gives -1, and nine or more digits or any non-hex
        /// text give 0.
        /// </summary>
        private OpenSslWrapperX509Cert PrepareX509General(ICertificate certificate, OpenSslWrapperX509Cert x509Certificate)
        {
            x509Certificate.NotBefore = certificate.ValidFrom;
            x509Certificate.NotAfter = certificate.ValidUntil;

            if (int.TryParse(certificate.Version, out int version))
            {
                x509Certificate.Version = version;
            }
            else
            {
                x509Certificate.Version = 0;
            }

            if (Int32.TryParse(certificate.SerialNumber, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out int serialNumber))
            {
                x509Certificate.SerialNumber = serialNumber;
            }
            else
            {
                x509Certificate.SerialNumber = 0; // Auto mode in the wrapper
            }

            return x509Certificate;
        }

        /// <summary>
        /// CryptoKeyType.None throws NotSupportedException, and any value not listed returns null.
        /// </summary>
        private OpenSslWrapperCryptoKey GenerateCryptoKey(CryptoKeyType cryptoKeyType, int keyLength, EllipticCurveName ellipticCurveName)
        {
            OpenSslWrapperCryptoKey cryptoKey = null;
            switch (cryptoKeyType)
            {
                case CryptoKeyType.None:
                    throw new NotSupportedException("CryptoKeyType NULL is not supported!");

                case CryptoKeyType.RSA:
                    cryptoKey = RSAKey(keyLength);
                    break;

                case CryptoKeyType.EC:
                    cryptoKey = ECKey(ellipticCurveName);
                    break;
            }

            return cryptoKey;
        }

        /// <summary>
        /// Generates an RSA key of keyLength bits with the public exponent s_RsaF4 and wraps it in
        /// a crypto key. The temporary RSA and big-number wrappers are disposed before the method
        /// returns.
        /// </summary>
        private OpenSslWrapperCryptoKey RSAKey(int keyLength)
        {
            OpenSslWrapperCryptoKey cryptoKey;

            using (OpenSslWrapperBigNumber bigNumber = new OpenSslWrapperBigNumber(s_RsaF4))
            {
                using (OpenSslWrapperRSA rsa = new OpenSslWrapperRSA())
                {
                    rsa.GenerateKey(keyLength, bigNumber);
                    cryptoKey = new OpenSslWrapperCryptoKey(rsa);
                }
            }

            return cryptoKey;
        }

        /// <summary>
        /// The curve's short name is read from an attribute on the enum value. An enum value
        /// without that attribute throws OpenSslWrapperException before any key is generated.
        /// </summary>
        private OpenSslWrapperCryptoKey ECKey(EllipticCurveName ellipticCurveName)
        {
            OpenSslWrapperCryptoKey cryptoKey = null;

            EllipticCurveNameAttribute ellipticCurve = ellipticCurveName.GetAttributeOfType<EllipticCurveNameAttribute>();
            if (ellipticCurve == null)
            {
                throw new OpenSslWrapperException();
            }

            using (OpenSslWrapperECGroup ecGroup = new OpenSslWrapperECGroup(ellipticCurve.ShortName))
            {
                ecGroup.SetAsn1Flag();

                OpenSslWrapperEC ecKey = new OpenSslWrapperEC
                {
                    ECGroup = ecGroup
                };

                ecKey.GenerateKey();

                cryptoKey = new OpenSslWrapperCryptoKey(ecKey);
            }

            return cryptoKey;
        }

        /// <summary>
        /// Creates a Certificate with the constructor flag false, so that MapData fills every field
        /// from the parsed certificate.
        /// </summary>
        private ICertificate ConvertIntoCertificate(OpenSslWrapperX509Cert x509Cert)
        {
            if (x509Cert == null)
            {
                throw new ArgumentNullException(nameof(x509Cert));
            }

            Certificate shadow = new Certificate(false);
            shadow.MapData(x509Cert);

            return shadow;
        }

        /// <summary>
        /// Creates and saves a new certificate object. When saving reports errors, the object is
        /// deleted again, the certificate's ID is reset to 0 and null is returned. A failing
        /// additional link adds one warning and stops linking, but the saved object is still
        /// returned. If no message list is supplied, the messages go into a local list and are
        /// lost.
        /// </summary>
        private IConfigObject CreateSaveCertificateObject(ICertificate certificate, IList<IErrorAndWarning> errorAndWarnings = null, IDictionary<ICoreObject, RelationId> additionalLinks = null)
        {
            IConfigObject certificateConfigObject = CertCreator.CreateCertificateObject();
            if (errorAndWarnings == null)
            {
                errorAndWarnings = new List<IErrorAndWarning>();
            }

            if (certificateConfigObject == null)
            {
                ErrorAndWarning ewErrorAndWarningCertificate = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateNotCreated), typeof(ErrorMessageResource)), Severity.Error);
                errorAndWarnings.Add(ewErrorAndWarningCertificate);
                return null;
            }

            IList<ErrorAndWarning> CreationErrors = CertCreator.SaveCertificate(certificate, certificateConfigObject.ConfigObject.CoreObject, true);
            if ((CreationErrors != null) && (CreationErrors.Count > 0))
            {
                foreach (ErrorAndWarning creationError in CreationErrors)
                {
                    errorAndWarnings.Add(creationError);
                }

                certificateConfigObject.ConfigObject.CoreObject.Delete();
                certificate.CertificateId = 0;

                return null;
            }

            // Link addtional links if provided.
            if(additionalLinks != null)
            { 
                foreach (KeyValuePair<ICoreObject, RelationId> additionalLink in additionalLinks)
                {
                    if (!CertCreator.AddSecurityElementLink(certificateConfigObject.ConfigObject.CoreObject, additionalLink.Key, (int)additionalLink.Value))
                    {
                        ErrorAndWarning ewErrorAndWarning = new ErrorAndWarning(new MultiLanguageString(nameof(ErrorMessageResource.CertificateLinkNotCreated), typeof(ErrorMessageResource)), Severity.Warning);
                        errorAndWarnings.Add(ewErrorAndWarning);
                        break;
                    }
                }
            }

            return certificateConfigObject;
        }

        /// <summary>
        /// Reads the short name from the attribute on the enum value. A value without that
        /// attribute causes a NullReferenceException here.
        /// </summary>
        private string ShortNameOfExtenison(ExtensionType extensionType)
        {
            return extensionType.GetAttributeOfType<ExtensionTypeAttribute>().ShortName;
        }

        /// <summary>
        /// Reads the module's "TrustedClientCertificatesIds" attribute and parses it into numbers.
        /// An empty or missing value gives an empty list, for example "3; 7;;12" becomes [3, 7,
        /// 12].
        /// </summary>
        private IList<uint> GetTrustedClientCertificateIDs(ICoreObject coreObject)
        {
            if (coreObject == null)
            {
                throw new ArgumentNullException(nameof(coreObject));
            }

            IList<uint> result = new List<uint>();
            string sCertificateIDs = CertCreator.GetAttrFromCfgObj<string>(coreObject.GetConfigObject(), "TrustedClientCertificatesIds", String.Empty);
            if (!string.IsNullOrEmpty(sCertificateIDs))
            {
                ParseStringToUint32Array(sCertificateIDs, result);
            }
            return result;
        }

        /// <summary>
        /// Joins the IDs with ";", for example [3, 7, 12] becomes "3;7;12". A null or empty list
        /// writes an empty string. The result is the outcome of the attribute write.
        /// </summary>
        private bool SetTrustedClientCertificateIDs(ICoreObject coreObject, IList<uint> certificateIDs)
        {
            if (coreObject == null)
            {
                throw new ArgumentNullException(nameof(coreObject));
            }

            StringBuilder builderCertificateIDs = new StringBuilder();

            if (certificateIDs != null)
            {
                bool _isFirstPart = true;

                foreach (uint currentCertificateID in certificateIDs)
                {
                    if (!_isFirstPart)
                    {
                        builderCertificateIDs.AppendFormat(";");
                    }
                    _isFirstPart = false;
                    builderCertificateIDs.Append(currentCertificateID);
                }
            }
            string sCertificateIDs = builderCertificateIDs.ToString();
            return CertCreator.SetAttrOfCfgObj(coreObject.GetConfigObject(), "TrustedClientCertificatesIds", sCertificateIDs, true);
        }

        /// <summary>
        /// Removes each given ID once from the stored list and writes the rest back. List.Remove
        /// deletes only the first occurrence, so removing 5 from "5;7;5" leaves "7;5".
        /// </summary>
        private bool RemoveTrustedClientCertificateIDs(ICoreObject coreObject, IList<uint> certificateIDs)
        {
            if (coreObject == null)
            {
                throw new ArgumentNullException(nameof(coreObject));
            }

            IList<uint> _currentCertificateIds = GetTrustedClientCertificateIDs(coreObject);

            if ((_currentCertificateIds != null) && (certificateIDs != null))
            {
                foreach (uint _certificateId in certificateIDs)
                {
                    if (_currentCertificateIds.Contains(_certificateId))
                    {
                        _currentCertificateIds.Remove(_certificateId);
                    }
                }
            }
            return SetTrustedClientCertificateIDs(coreObject, _currentCertificateIds);
        }

        private void ParseStringToUint32Array(string idstring, IList<uint> certificateIDs)
        {
            // Spaces and semicolons both act as separators, and empty pieces are dropped.
            // Convert.ToUInt32 throws for a piece that is not a number or that exceeds the uint
            // range.
            foreach (string _current in idstring.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                certificateIDs.Add(System.Convert.ToUInt32(_current));
            }
        }

        /// <summary>
        /// Starts from the unencrypted PEM form of the key. When a cipher mode is set, the PEM
        /// output written through passwordHandler with that cipher replaces it. RSA keys are
        /// written through their RSA wrapper and EC keys directly; any other key type throws
        /// NotSupportedException.
        /// </summary>
        private string GetPrivateKey(CipherMode cipherMode, PasswordHandler passwordHandler, OpenSslWrapperCryptoKey generatedCryptoKey)
        {
            string keyText;

            switch (generatedCryptoKey.CryptoKeyType)
            {
                case CryptoKeyType.RSA:
                    using (OpenSslWrapperRSA rsa = generatedCryptoKey.GetRsa())
                    {
                        keyText = rsa.PrivateKeyAsPEM;
                        if (!cipherMode.Equals(CipherMode.None))
                        {
                            using (OpenSslWrapperBio bio = new OpenSslWrapperBio())
                            {
                                rsa.WritePrivateKey(bio, CipherModeUtils.Get(cipherMode), passwordHandler);
                                keyText = bio.ReadString();
                            }
                        }
                    }
                    break;

                case CryptoKeyType.EC:
                    keyText = generatedCryptoKey.PrivateKeyAsPEM;
                    if (!cipherMode.Equals(CipherMode.None))
                    {
                        using (OpenSslWrapperBio bio = new OpenSslWrapperBio())
                        {
                            generatedCryptoKey.WritePrivateKey(bio, CipherModeUtils.Get(cipherMode), passwordHandler);
                            keyText = bio.ReadString();
                        }
                    }

                    break;

                default:
                    throw new NotSupportedException();
            }

            return keyText;
        }

        #endregion
    }
}
