// Stand-in for the host's load dialog: one message, with the answer the user picks in its combo box.
using System;
using System.Linq;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.DomainServices
{
    /// <summary>
    /// Runs when the user picks an answer in a message; returns whether the load may go on.
    /// </summary>
    public delegate bool CheckAgain(ILoadMessage message);

    /// <summary>
    /// Status of a message or line in the load dialog, from least to most pressing.
    /// </summary>
    public enum LoadMessageStatus
    {
        Nothing,
        LoadMessageWarning,
        LoadMessageAsk
    }

    /// <summary>
    /// Message of the load dialog.
    /// </summary>
    public interface ILoadMessage
    {
        /// <summary>
        /// Gets the id of the message text.
        /// </summary>
        string MessageId { get; }

        /// <summary>
        /// Gets the line holding the message.
        /// </summary>
        ILoadMessageCategoryLine Parent { get; }

        /// <summary>
        /// Gets or sets the status of the message.
        /// </summary>
        LoadMessageStatus ReadyForLoad { get; set; }

        /// <summary>
        /// Gets or sets whether the user cannot answer.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Gets the index of the answer the user picked.
        /// </summary>
        int SelectedComboBoxItem { get; }

        /// <summary>
        /// Gets or sets whether the message takes an answer now.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets whether the message shows its details.
        /// </summary>
        bool Expanded { get; set; }

        /// <summary>
        /// Sets the status of the line to the most pressing status of its messages.
        /// </summary>
        void UpdateParent();
    }

    /// <summary>
    /// Message kept in memory by its line.
    /// </summary>
    public class LoadMessage : ILoadMessage
    {
        internal LoadMessage(LoadMessageCategoryLine parent, ICoreObject coreObject, string category, string messageId, string[] args, CheckAgain checkAgain)
        {
            m_Parent = parent;
            CoreObject = coreObject;
            Category = category;
            MessageId = messageId;
            Args = args;
            m_CheckAgain = checkAgain;
        }

        /// <summary>
        /// Gets the object the message is about.
        /// </summary>
        public ICoreObject CoreObject { get; }

        /// <summary>
        /// Gets the category of the message text.
        /// </summary>
        public string Category { get; }

        /// <inheritdoc />
        public string MessageId { get; }

        /// <summary>
        /// Gets the values put into the message text.
        /// </summary>
        public string[] Args { get; }

        /// <inheritdoc />
        public ILoadMessageCategoryLine Parent
        {
            get { return m_Parent; }
        }

        /// <inheritdoc />
        public LoadMessageStatus ReadyForLoad { get; set; }

        /// <inheritdoc />
        public bool ReadOnly { get; set; } = true;

        /// <inheritdoc />
        public int SelectedComboBoxItem { get; private set; }

        /// <inheritdoc />
        public bool Enabled { get; set; } = true;

        /// <inheritdoc />
        public bool Expanded { get; set; }

        /// <summary>
        /// Picks an answer as the user does in the dialog, and runs the message's check.
        /// </summary>
        /// <returns>What the check returns.</returns>
        /// <exception cref="InvalidOperationException">The message takes no answer now.</exception>
        public bool SelectComboBoxItem(int item)
        {
            if (ReadOnly || !Enabled || m_CheckAgain == null)
            {
                throw new InvalidOperationException("The message '" + MessageId + "' takes no answer.");
            }

            SelectedComboBoxItem = item;
            return m_CheckAgain(this);
        }

        /// <inheritdoc />
        public void UpdateParent()
        {
            m_Parent.ReadyForLoad = m_Parent.Messages.Max(message => message.ReadyForLoad);
        }

        private readonly LoadMessageCategoryLine m_Parent;

        private readonly CheckAgain m_CheckAgain;
    }
}
