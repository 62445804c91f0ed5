// Stand-in for the host's IP-address types: parses plain IPv4 and IPv6 addresses.
using System.Linq;
using System.Net.Sockets;

namespace Siemens.Welrator.HwConfiguration.Basics.Utilities.Networks
{
    /// <summary>
    /// Result of parsing an address.
    /// </summary>
    public enum IPAddressErrorCodes
    {
        NoError,
        Empty,
        InvalidFormat
    }

    /// <summary>
    /// Base of the address types.
    /// </summary>
    public abstract class IPAddressBase
    {
        /// <summary>
        /// The parsed address.
        /// </summary>
        public System.Net.IPAddress Value { get; private set; }

        /// <summary>
        /// Parses a plain IPv4 (four decimal parts) or IPv6 address; CIDR, ranges and lists
        /// give an error code and null.
        /// </summary>
        public static T ParseString<T>(out IPAddressErrorCodes errorCode, string text) where T : IPAddressBase, new()
        {
            if (string.IsNullOrEmpty(text))
            {
                errorCode = IPAddressErrorCodes.Empty;
                return null;
            }

            System.Net.IPAddress parsed;
            bool valid = System.Net.IPAddress.TryParse(text, out parsed);
            if (valid && parsed.AddressFamily == AddressFamily.InterNetwork)
            {
                string[] parts = text.Split('.');
                valid = parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsDigit));
            }
            else if (valid)
            {
                valid = parsed.AddressFamily == AddressFamily.InterNetworkV6 && !text.Contains("%");
            }

            if (!valid)
            {
                errorCode = IPAddressErrorCodes.InvalidFormat;
                return null;
            }

            errorCode = IPAddressErrorCodes.NoError;
            return new T { Value = parsed };
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Value == null ? string.Empty : this.Value.ToString();
        }
    }

    /// <summary>
    /// An IPv4 or IPv6 address.
    /// </summary>
    public class IPAddress : IPAddressBase
    {
    }
}
