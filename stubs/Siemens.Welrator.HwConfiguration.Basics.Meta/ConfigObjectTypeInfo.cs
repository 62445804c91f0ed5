// Stand-in for the host's meta data of config object types.
using Siemens.Automation.Basics;

namespace Siemens.Welrator.HwConfiguration.Basics.Meta
{
    /// <summary>
    /// The type of config objects that a create action makes.
    /// </summary>
    public interface IConfigObjectTypeInfo
    {
    }

    /// <summary>
    /// Finds config object types by the names the code asks for.
    /// </summary>
    public interface IHwcnMetaService
    {
        /// <summary>Gets the type registered under the object type name, or null.</summary>
        IConfigObjectTypeInfo GetConfigObjectTypeInfo(string objectType, DlcVersion version);
    }

    /// <summary>
    /// A registered config object type.
    /// </summary>
    public sealed class ConfigObjectTypeInfo : IConfigObjectTypeInfo
    {
        internal ConfigObjectTypeInfo(string objectType, string fullName, int typeId, ConfigObjectTypeInfo baseType)
        {
            ObjectType = objectType;
            FullName = fullName;
            TypeId = typeId;
            BaseType = baseType;
        }

        /// <summary>Gets the name create actions ask for, e.g. "NCM\SecurityCertificate".</summary>
        public string ObjectType { get; }

        /// <summary>Gets the full type name that IsTypeOf compares with.</summary>
        public string FullName { get; }

        /// <summary>Gets the type id that IsTypeOf compares with.</summary>
        public int TypeId { get; }

        /// <summary>Gets the type this one derives from, or null.</summary>
        public ConfigObjectTypeInfo BaseType { get; }
    }
}
