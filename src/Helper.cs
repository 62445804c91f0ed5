using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Meta;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.Model;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities
{
    /// <summary>
    /// Help class
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns silently when there is no working context or the command processor cannot be
        /// loaded, so the caller cannot tell whether the command ran.
        /// </summary>
        internal static void SetUpCommand(IWorkingContext workingContext, ICommandTarget commandTarget, string commandId, List<object>? commandObjects, NameObjectCollection arguments)
        {
            if (workingContext == null)
            {
                return;
            }

            // GetCommandProcessor
            if (!(workingContext.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor") is ICommandProcessor commandProcessor))
            {
                return;
            }

            // create command
            ICommand command = commandProcessor.CreateCommand(commandId);
            command.CommandTarget = commandTarget;
            command.WorkingContext = workingContext;
            // Empty lists and collections are treated like null, so the command keeps its default
            // objects and arguments.
            if (commandObjects != null && commandObjects.Count > 0)
            {
                command.CommandObjects = commandObjects;
            }

            if (arguments != null && arguments.Count > 0)
            {
                command.Arguments = arguments;
            }

            commandProcessor.Execute(command);
        }

        /// <summary>
        /// Gets the core BLOB attribute from configuration object.
        /// </summary>
        /// <param name="configObject">The configuration object.</param>
        /// <param name="name">The name.</param>
        /// <returns>return core blob attribute</returns>
        public static CoreBlob? GetCoreBlobAttrFromCfgObj(IConfigObject? configObject, string name)
        {
            // A deleted core object is treated as having no attribute, so no read is attempted on
            // it.
            if (configObject == null || configObject.ConfigObject.CoreObject.IsDeleted)
            {
                return null;
            }

            var attributeAccessCode = new AttributeAccessCode();
            var value = configObject.AttributeAccess.GetAnyAttribute(name, attributeAccessCode, (CoreBlob?)null);
            // A failed read gives null, so the caller cannot tell a missing attribute from one
            // that is set to null.
            if (attributeAccessCode.IsOkay)
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Sets the core BLOB attribute of configuration object.
        /// </summary>
        /// <param name="configObject">The configuration object.</param>
        /// <param name="name">The name.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>True if value had set otherwise false</returns>
        public static bool SetCoreBlobAttrOfCfgObj(IConfigObject? configObject, string name, CoreBlob? newValue)
        {
            if (configObject == null)
            {
                return false;
            }

            if (configObject.AttributeAccess.SetAnyAttribute(name, newValue).IsOkay)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the string from description attribute associated with an enumeration value
        /// </summary>
        /// <param name="enumValue">enum value</param>
        /// <returns>string from Description attribute</returns>
        public static string? GetDescriptionStringOfEnum(Enum? enumValue)
        {
            if (enumValue == null)
            {
                // A null enum gives an empty string, while an enum value without a Description
                // gives its member name.
                return string.Empty;
            }

            try
            {
                // GetField returns null for a value that matches no named member, such as a
                // combination of flags, and the call on it then throws NullReferenceException,
                // which none of the handlers below catch.
                DescriptionAttribute[]? attributes = (DescriptionAttribute[])enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), inherit: false);
                if (attributes.Length != 0)
                {
                    return attributes[0].Description;
                }
            }
            catch (System.NotSupportedException)
            {
                return enumValue.ToString();
            }
            catch (System.TypeLoadException)
            {
                return enumValue.ToString();
            }
            catch (System.InvalidOperationException)
            {
                return enumValue.ToString();
            }

            return enumValue.ToString();
        }

        /// <summary>
        /// Returns true if the passed objects are equal and false if not equal.
        /// </summary>
        /// <param name="objOne">first object.</param>
        /// <param name="objTwo">second object.</param>
        /// <returns>true if the objects are equal and false if not.</returns>
        public static bool AreEqual(Object? objOne, Object? objTwo)
        {
            // Two nulls count as equal and a single null counts as unequal, so Equals is only
            // called on a non-null object.
            if (objOne is null)
            {
                if (objTwo is null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (objTwo is null)
            {
                return false;
            }

            if (objOne.Equals(objTwo))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the name of the module station.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>returns module station name</returns>
        public static string GetModuleStationName(ICoreObject? module)
        {
            if (module == null)
            {
                return string.Empty;
            }

            ICoreAttributes? attributes = module.GetAttributeSet(typeof(ICoreAttributes), inherited: false) as ICoreAttributes;
            string moduleName = attributes == null ? string.Empty : attributes.Name;
            // The owning CPU is used if there is one, otherwise the direct parent; the result
            // looks like "Module (Station)".
            ICoreObject? station = module.GetCpuOfModule() ?? module.GetParent();
            if (station == null)
            {
                return moduleName;
            }

            attributes = station.GetAttributeSet(typeof(ICoreAttributes), inherited: false) as ICoreAttributes;
            if (attributes == null || attributes.Name == null)
            {
                return moduleName;
            }

            return moduleName + " (" + attributes.Name + ")";
        }

        /// <summary>
        /// Converts the hex string to corresponding ascii as a string
        /// </summary>
        /// <param name="stringHex">hex string</param>
        /// <returns>converted string</returns>
        public static string ConvertHexStringToAscii(string? stringHex)
        {
            StringBuilder stringAscii = new StringBuilder();
            if (stringHex != null)
            {
                // The pattern is not anchored, so this check compares the length of the first
                // match with the whole input to reject any non-hex character.
                Regex regEx = new Regex(@"[0-9A-Fa-f]{1,}");
                Match regExResult = regEx.Match(stringHex);
                if (!regExResult.Success || regExResult.Length < stringHex.Length)
                {
                    return string.Empty;
                }

                // Convert each hex to corresponding Ascii
                for (int index = 0; index <= stringHex.Length - 2; index += 2)
                {
                    if (!Int32.TryParse(stringHex.Substring(index, 2), System.Globalization.NumberStyles.HexNumber, provider: null, out int number))
                    {
                        return string.Empty;
                    }

                    // Each byte becomes one character with the same code, so "414243" gives "ABC".
                    char character = System.Convert.ToChar(number);
                    stringAscii.Append(character.ToString());
                }

                // Perform a check on Converted string to verify if it consists of only alphanumeric characters or few special chars
                Regex regExForAscii = new Regex(@"[0-9a-zA-Z!""#$%&'()*+,-./:;<=>?@\[\]^_`{}~|\\]{1,}");
                regExResult = regExForAscii.Match(stringAscii.ToString());
                if (!regExResult.Success || regExResult.Length < stringAscii.ToString().Length)
                {
                    return string.Empty;
                }
            }

            return stringAscii.ToString();
        }
    }
}
