// Stand-in for the host's user-management service (a DLC loaded by this class name). A user is always
// signed in; the rights are the set in AllowedRights, which a test may narrow. Encrypt/Decrypt are a
// plain reversible byte form of the value, no real cipher.
using System;
using System.Collections.Generic;
using System.Text;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.UserManagement;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Sec.UserManagement
{
    /// <summary>The user-management service.</summary>
    public class UmService : DlcBase, ISecUM
    {
        /// <summary>The rights the signed-in user has; all of them at first.</summary>
        public ISet<FunctionRight> AllowedRights { get; } = new HashSet<FunctionRight>((FunctionRight[])Enum.GetValues(typeof(FunctionRight)));

        /// <inheritdoc/>
        public SecUser LoggedInSecUser { get; } = new SecUser();

        /// <inheritdoc/>
        public bool IsFunctionAllowed(FunctionRight functionRight)
        {
            return AllowedRights.Contains(functionRight);
        }

        /// <inheritdoc/>
        public CryptReturnCode Encrypt<T>(T value, out byte[] encrypted, SecurityLevel securityLevel)
        {
            switch (value)
            {
                case CoreBlob blob:
                    encrypted = blob.ReadToArray();
                    break;
                case string text:
                    encrypted = Encoding.UTF8.GetBytes(text);
                    break;
                case long number:
                    encrypted = BitConverter.GetBytes(number);
                    break;
                case ulong number:
                    encrypted = BitConverter.GetBytes(number);
                    break;
                default:
                    encrypted = null;
                    return CryptReturnCode.Error;
            }

            return CryptReturnCode.Success;
        }

        /// <inheritdoc/>
        public CryptReturnCode Decrypt<T>(byte[] data, out T value, SecurityLevel securityLevel)
        {
            object result = null;
            if (data != null)
            {
                if (typeof(T) == typeof(CoreBlob))
                {
                    result = new CoreBlob(data);
                }
                else if (typeof(T) == typeof(string))
                {
                    result = Encoding.UTF8.GetString(data);
                }
                else if (typeof(T) == typeof(long) && data.Length == sizeof(long))
                {
                    result = BitConverter.ToInt64(data, 0);
                }
                else if (typeof(T) == typeof(ulong) && data.Length == sizeof(ulong))
                {
                    result = BitConverter.ToUInt64(data, 0);
                }
            }

            value = result == null ? default(T) : (T)result;
            return result == null ? CryptReturnCode.Error : CryptReturnCode.Success;
        }
    }
}
