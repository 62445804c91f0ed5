// Stand-in for the host's blob writer and reader.
using System;
using System.IO;
using System.Text;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Welrator.HwConfiguration.Basics.Utilities
{
    /// <summary>
    /// Writes values into a blob, or reads them back in the same order. Numbers are little-endian;
    /// <see cref="Encode"/> only changes how strings are stored (UTF-8 when set, UTF-16 otherwise).
    /// </summary>
    public class BlobCreator
    {
        private readonly MemoryStream m_Stream;
        private readonly BinaryWriter m_Writer;
        private readonly BinaryReader m_Reader;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobCreator"/> class for writing.
        /// </summary>
        public BlobCreator()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobCreator"/> class for writing, with room for the given number of bytes.
        /// </summary>
        public BlobCreator(int length)
        {
            m_Stream = new MemoryStream(length);
            m_Writer = new BinaryWriter(m_Stream);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobCreator"/> class for reading the blob.
        /// </summary>
        public BlobCreator(CoreBlob blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException(nameof(blob));
            }

            m_Stream = new MemoryStream(blob.ReadToArray(), false);
            m_Reader = new BinaryReader(m_Stream);
        }

        /// <summary>
        /// Gets or sets whether strings are stored as UTF-8 (true) or UTF-16 (false).
        /// </summary>
        public bool Encode { get; set; }

        private Encoding StringEncoding
        {
            get { return Encode ? Encoding.UTF8 : Encoding.Unicode; }
        }

        /// <summary>Writes an int.</summary>
        public void SerializeInt(int value)
        {
            Writer.Write(value);
        }

        /// <summary>Writes a long.</summary>
        public void SerializeLong(long value)
        {
            Writer.Write(value);
        }

        /// <summary>Writes a bool.</summary>
        public void SerializeBool(bool value)
        {
            Writer.Write(value);
        }

        /// <summary>Writes a string as its byte count and bytes; null is written as the empty string.</summary>
        public void SerializeString(string value)
        {
            byte[] bytes = StringEncoding.GetBytes(value ?? string.Empty);
            Writer.Write(bytes.Length);
            Writer.Write(bytes);
        }

        /// <summary>Writes the bytes as they are, without their length.</summary>
        public void SerializeByteArray(byte[] value)
        {
            Writer.Write(value ?? new byte[0]);
        }

        /// <summary>Writes the byte count in a field of 1, 2, 4 or 8 bytes, then the bytes.</summary>
        public void SerializeByteArrayExt(int sizeFieldLength, byte[] value)
        {
            byte[] bytes = value ?? new byte[0];
            switch (sizeFieldLength)
            {
                case 1:
                    Writer.Write(checked((byte)bytes.Length));
                    break;
                case 2:
                    Writer.Write(checked((ushort)bytes.Length));
                    break;
                case 4:
                    Writer.Write(bytes.Length);
                    break;
                case 8:
                    Writer.Write((long)bytes.Length);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sizeFieldLength));
            }

            Writer.Write(bytes);
        }

        /// <summary>Reads an int.</summary>
        public int DeSerializeInt()
        {
            return Reader.ReadInt32();
        }

        /// <summary>Reads a long.</summary>
        public long DeSerializeLong()
        {
            return Reader.ReadInt64();
        }

        /// <summary>Reads a bool.</summary>
        public bool DeSerializeBool()
        {
            return Reader.ReadBoolean();
        }

        /// <summary>Reads a string; never null.</summary>
        public string DeSerializeString()
        {
            int length = Reader.ReadInt32();
            return StringEncoding.GetString(ReadExactly(length));
        }

        /// <summary>Reads bytes written by <see cref="SerializeByteArrayExt"/> with the same size field length.</summary>
        public byte[] DeSerializeByteArray(int sizeFieldLength)
        {
            long length;
            switch (sizeFieldLength)
            {
                case 1:
                    length = Reader.ReadByte();
                    break;
                case 2:
                    length = Reader.ReadUInt16();
                    break;
                case 4:
                    length = Reader.ReadInt32();
                    break;
                case 8:
                    length = Reader.ReadInt64();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sizeFieldLength));
            }

            return ReadExactly(checked((int)length));
        }

        /// <summary>Gets the bytes written so far as a blob.</summary>
        public CoreBlob ToBlob()
        {
            return new CoreBlob(ToByteArray());
        }

        /// <summary>Gets the bytes written so far.</summary>
        public byte[] ToByteArray()
        {
            Writer.Flush();
            return m_Stream.ToArray();
        }

        private BinaryWriter Writer
        {
            get { return m_Writer ?? throw new InvalidOperationException("The blob creator was made for reading."); }
        }

        private BinaryReader Reader
        {
            get { return m_Reader ?? throw new InvalidOperationException("The blob creator was made for writing."); }
        }

        private byte[] ReadExactly(int length)
        {
            if (length < 0)
            {
                throw new InvalidDataException("Negative length in blob.");
            }

            byte[] bytes = Reader.ReadBytes(length);
            if (bytes.Length != length)
            {
                throw new EndOfStreamException();
            }

            return bytes;
        }
    }
}
