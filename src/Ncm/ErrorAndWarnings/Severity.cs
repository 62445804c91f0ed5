namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings
{
    /// <summary>
    /// Weight of a message.
    /// </summary>
    public enum Severity
    {
        /// <summary>For information only.</summary>
        Information,

        /// <summary>Something was not done as asked.</summary>
        Warning,

        /// <summary>The operation failed.</summary>
        Error
    }
}
