// Stand-in for the host's feedback service: message cells logged to the status bar or output window.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Siemens.Automation.CommonServices
{
    /// <summary>
    /// Where a logged message is shown.
    /// </summary>
    public enum DisplayStrategy
    {
        /// <summary>In the output window.</summary>
        Output,

        /// <summary>As the status bar's progress bar.</summary>
        StatusbarProgressBar
    }

    /// <summary>
    /// A logged message.
    /// </summary>
    public interface IMessageCell
    {
        /// <summary>Gets the number the message was logged under, rising with each message.</summary>
        long SequentialNumber { get; }
    }

    /// <summary>
    /// The parameters of a logged message.
    /// </summary>
    public class MessageCellParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageCellParameters"/> class.
        /// </summary>
        /// <param name="context">The object the message is about; may be null.</param>
        /// <param name="args">The message's arguments, in the order the message defines.</param>
        public MessageCellParameters(object context, params object[] args)
        {
            Args = args ?? new object[0];
        }

        /// <summary>Gets the message's arguments.</summary>
        public IReadOnlyList<object> Args { get; }
    }

    /// <summary>
    /// The feedback service of a working context.
    /// </summary>
    public interface IFeedbackService
    {
        /// <summary>Gets the context messages are logged to by default.</summary>
        IFeedbackContext DefaultContext { get; }
    }

    /// <summary>
    /// A place messages are logged to.
    /// </summary>
    public interface IFeedbackContext
    {
        /// <summary>Logs a message and gives its cell.</summary>
        IMessageCell Log(string serviceId, string messageId, DisplayStrategy strategy, MessageCellParameters parameters);
    }

    /// <summary>
    /// A logged message with what it was logged with.
    /// </summary>
    public sealed class MessageCell : IMessageCell
    {
        internal MessageCell(long sequentialNumber, string messageId, DisplayStrategy strategy, MessageCellParameters parameters)
        {
            SequentialNumber = sequentialNumber;
            MessageId = messageId;
            Strategy = strategy;
            Parameters = parameters;
        }

        /// <inheritdoc/>
        public long SequentialNumber { get; }

        /// <summary>Gets the message's id.</summary>
        public string MessageId { get; }

        /// <summary>Gets where the message is shown.</summary>
        public DisplayStrategy Strategy { get; }

        /// <summary>Gets the message's parameters.</summary>
        public MessageCellParameters Parameters { get; }
    }

    /// <summary>
    /// Keeps the logged messages in memory, numbered in the order they come.
    /// </summary>
    public sealed class FeedbackService : IFeedbackService, IFeedbackContext
    {
        private readonly List<MessageCell> m_Cells = new List<MessageCell>();
        private long m_LastNumber;

        /// <inheritdoc/>
        public IFeedbackContext DefaultContext
        {
            get { return this; }
        }

        /// <summary>
        /// Gets the messages logged so far.
        /// </summary>
        public IReadOnlyList<MessageCell> Cells
        {
            get
            {
                lock (m_Cells)
                {
                    return m_Cells.ToArray();
                }
            }
        }

        /// <inheritdoc/>
        public IMessageCell Log(string serviceId, string messageId, DisplayStrategy strategy, MessageCellParameters parameters)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                throw new ArgumentNullException(nameof(messageId));
            }

            var cell = new MessageCell(Interlocked.Increment(ref m_LastNumber), messageId, strategy, parameters);
            lock (m_Cells)
            {
                m_Cells.Add(cell);
            }

            return cell;
        }
    }
}
