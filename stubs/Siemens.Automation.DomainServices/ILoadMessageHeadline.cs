// Stand-in for the host's load dialog: the headline of the load messages, one line per category.
using System.Collections.Generic;

namespace Siemens.Automation.DomainServices
{
    /// <summary>
    /// Headline of the load dialog; holds the category lines.
    /// </summary>
    public interface ILoadMessageHeadline
    {
        /// <summary>
        /// Gets the line with the given name; it is added when missing.
        /// </summary>
        ILoadMessageCategoryLine this[string name] { get; }

        /// <summary>
        /// Finds the line with the given name; null when there is none.
        /// </summary>
        ILoadMessageCategoryLine LookForCategoryLine(string name);

        /// <summary>
        /// Removes the line and its messages.
        /// </summary>
        void RemoveCategoryLine(ILoadMessageCategoryLine line);
    }

    /// <summary>
    /// Headline keeping its lines in memory.
    /// </summary>
    public class LoadMessageHeadline : ILoadMessageHeadline
    {
        /// <inheritdoc />
        public ILoadMessageCategoryLine this[string name]
        {
            get
            {
                ILoadMessageCategoryLine line = LookForCategoryLine(name);
                if (line == null)
                {
                    line = new LoadMessageCategoryLine(name);
                    m_Lines.Add(line);
                }

                return line;
            }
        }

        /// <inheritdoc />
        public ILoadMessageCategoryLine LookForCategoryLine(string name)
        {
            return m_Lines.Find(line => ((LoadMessageCategoryLine)line).Name == name);
        }

        /// <inheritdoc />
        public void RemoveCategoryLine(ILoadMessageCategoryLine line)
        {
            m_Lines.Remove(line);
        }

        private readonly List<ILoadMessageCategoryLine> m_Lines = new List<ILoadMessageCategoryLine>();
    }
}
