// Stand-in for the host's attribute access on core objects by attribute set.
using System;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Welrator.HwConfiguration.Basics.Basics
{
    /// <summary>
    /// Reads and writes attributes of a core object through an attribute set: the core attributes
    /// (Name, Subtype, ModifiedTime) or the expando attributes added to the object.
    /// </summary>
    public static class CoreAttributeAccess
    {
        private const string s_ExpandoSet = "Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData";

        /// <summary>
        /// The outcome of an access.
        /// </summary>
        public enum AccessCode
        {
            /// <summary>The attribute exists and was read or written.</summary>
            AvailableAndValid = 0,

            /// <summary>The same as AvailableAndValid.</summary>
            Ok = AvailableAndValid,

            /// <summary>The object has no such expando attribute (it is older than the attribute); the default was given.</summary>
            SetToDefaultDueToLowVersion,

            /// <summary>The attribute set has no attribute of that name.</summary>
            AttributeNotAvailable,

            /// <summary>The value is not of the attribute's type.</summary>
            WrongType,

            /// <summary>The object has no attribute set of that name.</summary>
            AttributeSetNotSupported
        }

        /// <summary>
        /// Reads an attribute; on any code but AvailableAndValid the value is the default.
        /// </summary>
        /// <param name="coreObject">The object.</param>
        /// <param name="attributeName">The attribute's name.</param>
        /// <param name="attributeSet">The full name of the attribute set's interface.</param>
        /// <param name="value">The value read.</param>
        /// <param name="defaultValue">The value given when none can be read.</param>
        /// <param name="checkDerivation">Accepted as the host's callers pass it; both attribute sets are matched by exact name.</param>
        public static AccessCode GetAttribute<T>(ICoreObject coreObject, string attributeName, string attributeSet, out T value, T defaultValue, bool checkDerivation = false)
        {
            StoredObject stored = Stored(coreObject);
            AccessCode code = Check(stored, attributeName, attributeSet);
            value = defaultValue;
            if (code != AccessCode.AvailableAndValid)
            {
                return code;
            }

            if (!stored.TryRead(attributeName, out T read))
            {
                return AccessCode.WrongType;
            }

            value = read;
            return AccessCode.AvailableAndValid;
        }

        /// <summary>
        /// Reads an attribute of any type; the value is left as it is unless the code is AvailableAndValid.
        /// </summary>
        public static AccessCode GetAttribute(ICoreObject coreObject, string attributeName, string attributeSet, ref object value)
        {
            StoredObject stored = Stored(coreObject);
            AccessCode code = Check(stored, attributeName, attributeSet);
            if (code == AccessCode.AvailableAndValid && stored.TryRead(attributeName, out object read))
            {
                value = read;
            }

            return code;
        }

        /// <summary>
        /// Writes an existing attribute.
        /// </summary>
        public static AccessCode SetAttribute<T>(ICoreObject coreObject, string attributeName, string attributeSet, T value)
        {
            StoredObject stored = Stored(coreObject);
            AccessCode code = Check(stored, attributeName, attributeSet);
            if (code == AccessCode.SetToDefaultDueToLowVersion)
            {
                return AccessCode.AttributeNotAvailable;
            }

            if (code != AccessCode.AvailableAndValid)
            {
                return code;
            }

            return stored.Write(attributeName, value) ? AccessCode.AvailableAndValid : AccessCode.WrongType;
        }

        private static AccessCode Check(StoredObject stored, string attributeName, string attributeSet)
        {
            bool isCore = attributeName == StoredObject.s_Name || attributeName == StoredObject.s_Subtype || attributeName == StoredObject.s_ModifiedTime;
            if (attributeSet == typeof(ICoreAttributes).FullName)
            {
                return isCore ? AccessCode.AvailableAndValid : AccessCode.AttributeNotAvailable;
            }

            if (attributeSet != s_ExpandoSet)
            {
                return AccessCode.AttributeSetNotSupported;
            }

            if (isCore)
            {
                return AccessCode.AttributeNotAvailable;
            }

            return stored.HasAttribute(attributeName) ? AccessCode.AvailableAndValid : AccessCode.SetToDefaultDueToLowVersion;
        }

        private static StoredObject Stored(ICoreObject coreObject)
        {
            return coreObject as StoredObject ?? throw new ArgumentException("Not an object of a stand-in project.", nameof(coreObject));
        }
    }
}
