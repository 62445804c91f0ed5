// Stand-in for the host's binary attribute value.
using System;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// Bytes kept as an attribute value.
    /// </summary>
    public class CoreBlob
    {
        private readonly byte[] m_Data;

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="CoreBlob"/> class.
        /// </summary>
        public CoreBlob()
            : this(new byte[0])
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreBlob"/> class with a copy of the bytes.
        /// </summary>
        public CoreBlob(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            m_Data = (byte[])data.Clone();
        }

        /// <summary>
        /// Gets the number of bytes.
        /// </summary>
        public int Length
        {
            get { return m_Data.Length; }
        }

        /// <summary>
        /// Gets a copy of the bytes.
        /// </summary>
        public byte[] ReadToArray()
        {
            return (byte[])m_Data.Clone();
        }
    }
}
