using Siemens.Automation.Basics;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings
{
    /// <summary>
    /// A message reported by an operation.
    /// </summary>
    public interface IErrorAndWarning
    {
        /// <summary>The text, in the user's language.</summary>
        MultiLanguageString Text { get; }

        /// <summary>The weight.</summary>
        Severity Severity { get; }
    }

    /// <inheritdoc/>
    public class ErrorAndWarning : IErrorAndWarning
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        public ErrorAndWarning(MultiLanguageString text, Severity severity)
        {
            Text = text;
            Severity = severity;
        }

        /// <inheritdoc/>
        public MultiLanguageString Text { get; }

        /// <inheritdoc/>
        public Severity Severity { get; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Severity + ": " + Text;
        }
    }
}
