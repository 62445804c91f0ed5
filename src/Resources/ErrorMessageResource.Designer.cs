using System.Globalization;
using System.Resources;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources
{
    /// <summary>
    /// Strongly typed access to the texts of ErrorMessageResource.resx.
    /// </summary>
    internal static class ErrorMessageResource
    {
        private static ResourceManager s_ResourceManager;

        /// <summary>The resource manager of these texts.</summary>
        internal static ResourceManager ResourceManager => s_ResourceManager ??
            (s_ResourceManager = new ResourceManager("Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources.ErrorMessageResource", typeof(ErrorMessageResource).Assembly));

        /// <summary>The culture the texts are looked up for; null means the current UI culture.</summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>Looks up "The private key was added to the certificate '{0}'."</summary>
        internal static string AddedPrivateKeyToCertificate => ResourceManager.GetString(nameof(AddedPrivateKeyToCertificate), Culture);

        /// <summary>Looks up "The certificate '{0}' already exists."</summary>
        internal static string CertificateAlreadyExist => ResourceManager.GetString(nameof(CertificateAlreadyExist), Culture);

        /// <summary>Looks up "The CA certificate '{0}' was added."</summary>
        internal static string CaCertificateAdded => ResourceManager.GetString(nameof(CaCertificateAdded), Culture);

        /// <summary>Looks up "The certificate '{0}' was added."</summary>
        internal static string CertificateAdded => ResourceManager.GetString(nameof(CertificateAdded), Culture);

        /// <summary>Looks up "The certificate could not be linked to the module."</summary>
        internal static string CertificateAdditionalLinkNotCreated => ResourceManager.GetString(nameof(CertificateAdditionalLinkNotCreated), Culture);

        /// <summary>Looks up "The certificate link could not be created."</summary>
        internal static string CertificateLinkNotCreated => ResourceManager.GetString(nameof(CertificateLinkNotCreated), Culture);

        /// <summary>Looks up "The certificate could not be created."</summary>
        internal static string CertificateNotCreated => ResourceManager.GetString(nameof(CertificateNotCreated), Culture);

        /// <summary>Looks up "No certificate id is free; the certificate got the highest id."</summary>
        internal static string CertificateIndexOutOfBound => ResourceManager.GetString(nameof(CertificateIndexOutOfBound), Culture);
    }
}
