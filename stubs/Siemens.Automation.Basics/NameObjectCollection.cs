// Stand-in for the host's collection of named values, e.g. command arguments.
using System.Collections.Generic;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Values by name; a missing name reads as null.
    /// </summary>
    public class NameObjectCollection
    {
        private readonly Dictionary<string, object> m_Values;

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="NameObjectCollection"/> class.
        /// </summary>
        public NameObjectCollection()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="NameObjectCollection"/> class.
        /// </summary>
        public NameObjectCollection(int capacity)
        {
            m_Values = new Dictionary<string, object>(capacity);
        }

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        public int Count
        {
            get { return m_Values.Count; }
        }

        /// <summary>
        /// Gets the value of the name, or null when there is none.
        /// </summary>
        public object this[string name]
        {
            get { return m_Values.TryGetValue(name, out object value) ? value : null; }
        }

        /// <summary>
        /// Adds a value under a name that is not yet used.
        /// </summary>
        public void Add(string name, object value)
        {
            m_Values.Add(name, value);
        }
    }
}
