using System;
using System.Linq;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils
{
    /// <summary>
    /// Reads attributes placed on enum members.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the first attribute of type <typeparamref name="T"/> on the enum member, or null.
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
