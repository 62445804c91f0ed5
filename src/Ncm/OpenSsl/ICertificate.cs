using System;
using System.Collections.Generic;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// An X.509 certificate as the component keeps it: its fields, its PEM text and, optionally, its private key.
    /// </summary>
    public interface ICertificate
    {
        /// <summary>Subject common name.</summary>
        string CommonName { get; set; }

        /// <summary>Subject country.</summary>
        string Country { get; set; }

        /// <summary>Subject state or province.</summary>
        string State { get; set; }

        /// <summary>Subject locality.</summary>
        string Location { get; set; }

        /// <summary>Subject organization.</summary>
        string Organization { get; set; }

        /// <summary>Subject organizational unit.</summary>
        string OrganizationalUnit { get; set; }

        /// <summary>Subject e-mail address.</summary>
        string Email { get; set; }

        /// <summary>Subject domain component.</summary>
        string DomainComponent { get; set; }

        /// <summary>Issuer common name.</summary>
        string IssuerName { get; set; }

        /// <summary>Issuer country.</summary>
        string IssuerCountry { get; set; }

        /// <summary>Issuer state or province.</summary>
        string IssuerState { get; set; }

        /// <summary>Issuer locality.</summary>
        string IssuerLocation { get; set; }

        /// <summary>Issuer organization.</summary>
        string IssuerOrganization { get; set; }

        /// <summary>Issuer organizational unit.</summary>
        string IssuerOrganizationalUnit { get; set; }

        /// <summary>Subject alternative names, e.g. "DNS:a,IP:1.2.3.4".</summary>
        string AltName { get; set; }

        /// <summary>Raw X.509 version ("2" is v3).</summary>
        string Version { get; set; }

        /// <summary>Serial number in hexadecimal.</summary>
        string SerialNumber { get; set; }

        /// <summary>Signature algorithm.</summary>
        string Algorithm { get; set; }

        /// <summary>Crypto provider.</summary>
        string Provider { get; set; }

        /// <summary>Digest of the signature.</summary>
        string MessageDigest { get; set; }

        /// <summary>Start of validity.</summary>
        DateTime ValidFrom { get; set; }

        /// <summary>End of validity.</summary>
        DateTime ValidUntil { get; set; }

        /// <summary>The certificate as PEM text in UTF-8.</summary>
        byte[] PublicCertificate { get; set; }

        /// <summary>The private key as PEM text in UTF-8, or null.</summary>
        byte[] PrivateKey { get; set; }

        /// <summary>Extensions.</summary>
        IList<ICertificateExtension> X509Extensions { get; set; }

        /// <summary>Subject distinguished name as text.</summary>
        string SubjectName { get; }

        /// <summary>Key length in bits.</summary>
        int NumberOfBits { get; }

        /// <summary>Kind of the certified key.</summary>
        CryptoKeyType CryptoKeyType { get; }

        /// <summary>Id in the project.</summary>
        uint CertificateId { get; set; }

        /// <summary>Features.</summary>
        CertificateFeatures CertificateFeatures { get; set; }

        /// <summary>Role.</summary>
        CertificateCategory CertificateCategory { get; set; }

        /// <summary>Usage.</summary>
        CertificateUsage CertificateUsage { get; set; }

        /// <summary>Change state.</summary>
        CertificateChanged CertificateChanged { get; set; }

        /// <summary>Responsibility.</summary>
        CertificateResponsibility CertificateResponsibility { get; set; }

        /// <summary>Whether a private key is present.</summary>
        bool HasPrivateKey();

        /// <summary>Shows the certificate's fields and its chain in a modal window.</summary>
        /// <param name="helpContext">Help topic of the window.</param>
        /// <param name="chain">Issuing certificates to list.</param>
        void DisplayCertificate(string helpContext, List<ICertificate> chain);
    }
}
