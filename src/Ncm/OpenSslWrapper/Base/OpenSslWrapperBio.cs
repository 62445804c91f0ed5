using System;
using System.IO;
using System.Text;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base
{
    /// <summary>
    /// A memory buffer that is read from or written to.
    /// </summary>
    public class OpenSslWrapperBio : OpenSslWrapperBase
    {
        private MemoryStream m_Stream;
        private int m_ReadPosition;

        /// <summary>
        /// Creates an empty buffer to be written to.
        /// </summary>
        public OpenSslWrapperBio()
            : base(true)
        {
            m_Stream = new MemoryStream();
        }

        /// <summary>
        /// Creates a buffer holding the given data.
        /// </summary>
        /// <param name="data">The data; null is refused.</param>
        public OpenSslWrapperBio(byte[] data)
            : base(true)
        {
            if (data == null)
            {
                throw new OpenSslWrapperException("No data for the buffer.");
            }

            m_Stream = new MemoryStream();
            m_Stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Number of bytes held and not yet read.
        /// </summary>
        public int WrittenBytes => (int)Stream.Length - m_ReadPosition;

        private MemoryStream Stream => m_Stream ?? throw new OpenSslWrapperException("The buffer has been released.");

        /// <inheritdoc/>
        protected override object Native => m_Stream;

        /// <summary>
        /// Reads up to <paramref name="count"/> of the bytes not yet read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] all = Stream.ToArray();
            int length = Math.Max(0, Math.Min(count, all.Length - m_ReadPosition));
            byte[] result = new byte[length];
            Array.Copy(all, m_ReadPosition, result, 0, length);
            m_ReadPosition += length;
            return result;
        }

        /// <summary>
        /// Reads all bytes not yet read as text.
        /// </summary>
        public string ReadString()
        {
            return Encoding.UTF8.GetString(ReadBytes(WrittenBytes));
        }

        internal byte[] Peek()
        {
            byte[] all = Stream.ToArray();
            byte[] result = new byte[all.Length - m_ReadPosition];
            Array.Copy(all, m_ReadPosition, result, 0, result.Length);
            return result;
        }

        internal void Write(byte[] data)
        {
            Stream.Write(data, 0, data.Length);
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Stream = null;
        }
    }
}
