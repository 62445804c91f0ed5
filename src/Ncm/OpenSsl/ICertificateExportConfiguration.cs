using System.Security;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// How a certificate is exported.
    /// </summary>
    public interface ICertificateExportConfiguration
    {
        /// <summary>The format.</summary>
        CertificateExportCoding? TargetCoding { get; set; }

        /// <summary>Pass phrase for the key or the PKCS#12 container.</summary>
        SecureString PassPhrase { get; set; }

        /// <summary>Cipher for the key in PEM.</summary>
        CipherMode? PrivateKeyCipherMode { get; set; }

        /// <summary>Whether the private key goes with the certificate.</summary>
        bool? ExportPrivateKey { get; set; }

        /// <summary>Whether the issuing chain goes with the certificate (PEM).</summary>
        bool? IncludeChain { get; set; }
    }
}
