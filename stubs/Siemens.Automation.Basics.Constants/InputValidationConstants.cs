// Stand-in for the host's constants of input validation.
namespace Siemens.Automation.Basics.Constants
{
    /// <summary>
    /// Keys used in command arguments about input validation.
    /// </summary>
    public static class InputValidationConstants
    {
        /// <summary>
        /// Argument key telling whether a command needs input validation.
        /// </summary>
        public const string RequiresInputValidationCommandArgsKey = "RequiresInputValidation";
    }
}
