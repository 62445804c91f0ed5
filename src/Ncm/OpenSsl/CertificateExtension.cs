namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// An extension of a certificate, with its value in OpenSSL configuration syntax.
    /// </summary>
    public interface ICertificateExtension
    {
        /// <summary>Which extension.</summary>
        ExtensionType CertificateExtensionType { get; set; }

        /// <summary>Whether the extension is critical.</summary>
        bool IsCritical { get; set; }

        /// <summary>The value as entered in the configuration.</summary>
        string ConfigValue { get; set; }

        /// <summary>The value in OpenSSL syntax, e.g. "CA:TRUE,pathlen:0".</summary>
        string Value { get; set; }
    }

    /// <inheritdoc/>
    public class CertificateExtension : ICertificateExtension
    {
        /// <inheritdoc/>
        public ExtensionType CertificateExtensionType { get; set; }

        /// <inheritdoc/>
        public bool IsCritical { get; set; }

        /// <inheritdoc/>
        public string ConfigValue { get; set; } = string.Empty;

        /// <inheritdoc/>
        public string Value { get; set; } = string.Empty;
    }
}
