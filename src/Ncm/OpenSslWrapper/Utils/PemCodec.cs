/*
 * Converts between key objects and PEM text through BouncyCastle's PemReader and PemWriter,
 * turning library failures into OpenSslWrapperException via Guard. Reading decodes the bytes as
 * UTF-8 and returns only the first PEM object, with a PasswordFinder adapting the PasswordHandler
 * delegate for encrypted input. Both writing paths go through one private Write that sets "\n"
 * line ends. WriteEncrypted first asks the handler for a non-empty password.
 */
using System.IO;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils
{
    /// <summary>
    /// PEM reading and writing with "\n" line ends; legacy PEM encryption for private keys.
    /// </summary>
    internal static class PemCodec
    {
        /// <summary>
        /// One generator shared through Random: key generation, signing and PKCS#12 saving
        /// elsewhere use it too.
        /// </summary>
        private static readonly SecureRandom s_Random = new SecureRandom();

        private sealed class PasswordFinder : IPasswordFinder
        {
            private readonly PasswordHandler m_Handler;

            public PasswordFinder(PasswordHandler handler)
            {
                m_Handler = handler;
            }

            public char[] GetPassword()
            {
                // Passes verify=false because this path only decrypts; a null answer becomes an
                // empty password, not a null array.
                return (m_Handler(false, null) ?? string.Empty).ToCharArray();
            }
        }

        internal static SecureRandom Random => s_Random;

        /// <summary>
        /// Reads the first PEM object of the text; an encrypted one needs <paramref name="handler"/>.
        /// </summary>
        internal static object Read(byte[] data, PasswordHandler handler)
        {
            return OpenSslWrapperException.Guard(() =>
            {
                using (var reader = new StringReader(Encoding.UTF8.GetString(data)))
                {
                    object result = new PemReader(reader, handler == null ? null : new PasswordFinder(handler)).ReadObject();
                    // Empty or non-PEM text makes ReadObject return null. This exception is none
                    // of the types Guard's filter catches, so it passes out unchanged.
                    return result ?? throw new OpenSslWrapperException("No PEM object found.");
                }
            });
        }

        internal static string Write(object value)
        {
            return Write(new MiscPemGenerator(value));
        }

        internal static string WriteEncrypted(object value, string cipher, PasswordHandler handler)
        {
            if (handler == null)
            {
                throw new OpenSslWrapperException("A password is needed to encrypt the key.");
            }

            // verify=true tells the handler the password will protect data being written.
            string password = handler(true, null);
            if (string.IsNullOrEmpty(password))
            {
                throw new OpenSslWrapperException("An empty password cannot encrypt the key.");
            }

            return Write(new MiscPemGenerator(value, cipher, password.ToCharArray(), s_Random));
        }

        private static string Write(Org.BouncyCastle.Utilities.IO.Pem.PemObjectGenerator generator)
        {
            return OpenSslWrapperException.Guard(() =>
            {
                using (var text = new StringWriter { NewLine = "\n" })
                {
                    var writer = new PemWriter(text);
                    writer.WriteObject(generator);
                    // The flush ensures the StringWriter holds all PEM output before ToString
                    // reads it.
                    writer.Writer.Flush();
                    return text.ToString();
                }
            });
        }
    }
}
