// Stand-in for the host's security data model: the type names and relation ends of security elements
// (certificates, trusted-certificate containers) and their links to modules.
using Siemens.Automation.ObjectFrame;

namespace Siemens.Welrator.HwConfiguration.SecurityNg.Model
{
    /// <summary>
    /// A security element of the project.
    /// </summary>
    public class SecurityNgElementData
    {
        /// <summary>From a security element to the module it belongs to.</summary>
        public const RelationId SecurityNgDeviceItems = (RelationId)201;

        /// <summary>From a folder to the elements made in it.</summary>
        public const RelationId Children = RelationId.Children;

        /// <summary>
        /// Relation ends seen from the other object.
        /// </summary>
        public enum InRelations
        {
            /// <summary>From a module to its security elements (the other end of <see cref="SecurityNgDeviceItems"/>).</summary>
            SecurityNgElements = -(int)SecurityNgDeviceItems
        }
    }

    /// <summary>
    /// A certificate, or a container of trusted certificates.
    /// </summary>
    public class SecurityNgCertificateData : SecurityNgElementData
    {
        /// <summary>The type's full name, as IsTypeOf compares it.</summary>
        public const string FullName = "Siemens.Welrator.HwConfiguration.SecurityNg.Model.SecurityNgCertificateData";

        /// <summary>The type's id, as IsTypeOf compares it.</summary>
        public const int TypeId = 300;

        /// <summary>From a certificate to the CA that issued it.</summary>
        public const RelationId RootCertificate = (RelationId)202;

        /// <summary>From a CA to the certificates it issued.</summary>
        public const RelationId ClientCertificates = (RelationId)203;

        /// <summary>From a certificate to the trusted-certificate containers holding it.</summary>
        public const RelationId TargetElements = (RelationId)204;

        /// <summary>From a trusted-certificate container to its certificates (the other end of <see cref="TargetElements"/>).</summary>
        public const RelationId SourceElements = (RelationId)(-204);
    }
}
