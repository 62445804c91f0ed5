// Stand-in for the host's user-management service contract: signed-in user, function rights, and
// encryption of stored data.
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.UserManagement
{
    /// <summary>Rights a function needs.</summary>
    public enum FunctionRight
    {
        /// <summary>Read engineering data.</summary>
        ReadEngineeringData,

        /// <summary>Change engineering data.</summary>
        ManageEngineeringData
    }

    /// <summary>What is encrypted: a whole stored object or a single attribute.</summary>
    public enum SecurityLevel
    {
        /// <summary>A whole stored object.</summary>
        Core,

        /// <summary>A single attribute.</summary>
        Detail
    }

    /// <summary>Result of an encryption or decryption.</summary>
    public enum CryptReturnCode
    {
        /// <summary>Done.</summary>
        Success,

        /// <summary>Not done.</summary>
        Error
    }

    /// <summary>The signed-in user.</summary>
    public class SecUser
    {
    }

    /// <summary>The user-management service.</summary>
    public interface ISecUM
    {
        /// <summary>The signed-in user, or null.</summary>
        SecUser LoggedInSecUser { get; }

        /// <summary>Whether the signed-in user has the right.</summary>
        bool IsFunctionAllowed(FunctionRight functionRight);

        /// <summary>Encrypts a value (CoreBlob, string, or an integer).</summary>
        CryptReturnCode Encrypt<T>(T value, out byte[] encrypted, SecurityLevel securityLevel);

        /// <summary>Decrypts what <see cref="Encrypt{T}"/> wrote.</summary>
        CryptReturnCode Decrypt<T>(byte[] data, out T value, SecurityLevel securityLevel);
    }
}
