using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// Text and bytes of PEM data.
    /// </summary>
    public static class CertificateUtils
    {
        /// <summary>UTF-8 bytes of the text.</summary>
        public static byte[] StringToByteArray(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>Text of UTF-8 bytes.</summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>
    /// Cipher names for private-key encryption.
    /// </summary>
    public static class CipherModeUtils
    {
        /// <summary>The PEM cipher name (DEK-Info) of the mode.</summary>
        public static string Get(CipherMode cipherMode)
        {
            switch (cipherMode)
            {
                case CipherMode.Des3Cbc:
                    return "DES-EDE3-CBC";
                case CipherMode.Aes128Cbc:
                    return "AES-128-CBC";
                case CipherMode.Aes192Cbc:
                    return "AES-192-CBC";
                case CipherMode.Aes256Cbc:
                    return "AES-256-CBC";
                default:
                    throw new ArgumentOutOfRangeException(nameof(cipherMode), cipherMode, "No cipher.");
            }
        }
    }

    /// <summary>
    /// Digest names for signatures.
    /// </summary>
    public static class MessageDigestUtils
    {
        /// <summary>The digest name, e.g. "SHA256".</summary>
        public static string Get(MessageDigest messageDigest)
        {
            return messageDigest.ToString().ToUpperInvariant();
        }
    }

    /// <summary>
    /// Secure strings.
    /// </summary>
    public static class SecUtilities
    {
        /// <summary>The plain text of a secure string.</summary>
        public static string SecureStringToString(SecureString secure)
        {
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
