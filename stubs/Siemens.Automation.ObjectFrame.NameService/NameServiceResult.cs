// Stand-in for the host's name service result.
namespace Siemens.Automation.ObjectFrame.NameService
{
    /// <summary>
    /// How a proposed value was judged.
    /// </summary>
    public enum ReturnCode
    {
        /// <summary>The value was checked against the siblings known now; others may take it later.</summary>
        CheckMakesSenseButUniquenessIsNotGuaranteed,

        /// <summary>No value could be proposed.</summary>
        ProposalInvalid
    }

    /// <summary>
    /// A proposed unique value.
    /// </summary>
    public class NameServiceResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameServiceResult"/> class.
        /// </summary>
        public NameServiceResult(ReturnCode returnCode, object value)
        {
            Return = returnCode;
            Value = value;
        }

        /// <summary>Gets the judgement.</summary>
        public ReturnCode Return { get; }

        /// <summary>Gets the proposed value.</summary>
        public object Value { get; }
    }
}
