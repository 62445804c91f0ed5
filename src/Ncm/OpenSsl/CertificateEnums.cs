using System;
using System.ComponentModel;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// Features a certificate is kept for; a request matches the certificates whose features it contains.
    /// </summary>
    [Flags]
    public enum CertificateFeatures
    {
        /// <summary>No particular feature.</summary>
        None = 0,

        /// <summary>Every feature.</summary>
        All = ~0
    }

    /// <summary>
    /// Role of a certificate. The description is the subtype of the project object that keeps it.
    /// </summary>
    public enum CertificateCategory
    {
        /// <summary>No particular role.</summary>
        [Description("NcmSec.Certificate")]
        None = 0,

        /// <summary>A certificate authority.</summary>
        [Description("NcmSec.Certificate.CA")]
        CaCertificate = 1,

        /// <summary>A device's own certificate.</summary>
        [Description("NcmSec.Certificate.Device")]
        DeviceCertificate = 2
    }

    /// <summary>
    /// What a certificate is used for.
    /// </summary>
    public enum CertificateUsage
    {
        /// <summary>Not stated.</summary>
        None = 0
    }

    /// <summary>
    /// Change state of a kept certificate.
    /// </summary>
    public enum CertificateChanged
    {
        /// <summary>Unchanged.</summary>
        None = 0
    }

    /// <summary>
    /// Who is responsible for a kept certificate.
    /// </summary>
    public enum CertificateResponsibility
    {
        /// <summary>Not stated.</summary>
        None = 0
    }

    /// <summary>
    /// Export format.
    /// </summary>
    public enum CertificateExportCoding
    {
        /// <summary>PKCS#12 container with key and chain.</summary>
        P12,

        /// <summary>PEM text: certificate, optionally key and chain.</summary>
        Pem,

        /// <summary>DER certificate.</summary>
        Der,

        /// <summary>DER revocation list issued by the certificate.</summary>
        Crl
    }
}
