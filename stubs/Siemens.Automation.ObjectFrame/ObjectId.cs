// Stand-in for the host's object identifier.
using System;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// Identifies a core object; equal ids name the same object.
    /// </summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        /// <summary>
        /// The id of no object.
        /// </summary>
        public static readonly ObjectId Null = default(ObjectId);

        private readonly long m_Value;

        internal ObjectId(long value)
        {
            m_Value = value;
        }

        /// <inheritdoc/>
        public bool Equals(ObjectId other)
        {
            return m_Value == other.m_Value;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is ObjectId other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_Value.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return m_Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
