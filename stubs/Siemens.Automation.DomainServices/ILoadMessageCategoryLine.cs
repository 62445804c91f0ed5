// Stand-in for the host's load dialog: a category line holding the messages of one category.
using System.Collections.Generic;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.DomainServices
{
    /// <summary>
    /// Line of the load dialog holding messages.
    /// </summary>
    public interface ILoadMessageCategoryLine
    {
        /// <summary>
        /// Gets or sets the status of the line.
        /// </summary>
        LoadMessageStatus ReadyForLoad { get; set; }

        /// <summary>
        /// Gets or sets whether the line shows its messages.
        /// </summary>
        bool Expanded { get; set; }

        /// <summary>
        /// Finds the message of the object with the given category and id; null when there is none.
        /// </summary>
        ILoadMessage LookForMessage(ICoreObject coreObject, string category, string messageId);

        /// <summary>
        /// Adds a message of the object; <paramref name="checkAgain"/> runs when the user picks an answer.
        /// </summary>
        ILoadMessage AddMessage(ICoreObject coreObject, string category, string messageId, string[] args, CheckAgain checkAgain);
    }

    /// <summary>
    /// Line keeping its messages in memory.
    /// </summary>
    public class LoadMessageCategoryLine : ILoadMessageCategoryLine
    {
        /// <summary>
        /// Initializes a new line with its name.
        /// </summary>
        public LoadMessageCategoryLine(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the line.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the messages of the line, as the dialog shows them.
        /// </summary>
        public IReadOnlyList<LoadMessage> Messages
        {
            get { return m_Messages; }
        }

        /// <inheritdoc />
        public LoadMessageStatus ReadyForLoad { get; set; }

        /// <inheritdoc />
        public bool Expanded { get; set; }

        /// <inheritdoc />
        public ILoadMessage LookForMessage(ICoreObject coreObject, string category, string messageId)
        {
            return m_Messages.Find(message => message.CoreObject == coreObject && message.Category == category && message.MessageId == messageId);
        }

        /// <inheritdoc />
        public ILoadMessage AddMessage(ICoreObject coreObject, string category, string messageId, string[] args, CheckAgain checkAgain)
        {
            LoadMessage message = new LoadMessage(this, coreObject, category, messageId, args, checkAgain);
            m_Messages.Add(message);
            return message;
        }

        private readonly List<LoadMessage> m_Messages = new List<LoadMessage>();
    }
}
