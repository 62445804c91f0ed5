using System.Security;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates
{
    /// <summary>
    /// Implementation of <see cref="ICertificateExportConfiguration"/> for standalone use
    /// </summary>
    internal class CertificateExportConfiguration : ICertificateExportConfiguration
    {
        /// <summary>
        /// Gets or sets the target coding.
        /// </summary>
        /// <value>
        /// The target coding.
        /// </value>
        public CertificateExportCoding? TargetCoding { get; set; }

        /// <summary>
        /// Gets or sets the pass phrase.
        /// </summary>
        /// <value>
        /// The pass phrase.
        /// </value>
        public SecureString PassPhrase { get; set; }

        /// <summary>
        /// Gets or sets the private key cipher mode.
        /// </summary>
        /// <value>
        /// The private key cipher mode.
        /// </value>
        public CipherMode? PrivateKeyCipherMode { get; set; }

        /// <summary>
        /// Gets or sets the export private key.
        /// </summary>
        /// <value>
        /// The export private key.
        /// </value>
        public bool? ExportPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets the include chain.
        /// </summary>
        /// <value>
        /// The include chain.
        /// </value>
        public bool? IncludeChain { get; set; }
    }
}
