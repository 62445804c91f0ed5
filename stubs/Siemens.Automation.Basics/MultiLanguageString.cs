// Stand-in for the host's text that is shown in the current UI language.
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// A text, either given as is or read from a resource class in the current UI culture.
    /// </summary>
    public class MultiLanguageString
    {
        private readonly string m_Text;
        private readonly string m_ResourceId;
        private readonly Type m_ResourceType;
        private readonly object[] m_Args;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiLanguageString"/> class with a fixed text.
        /// </summary>
        public MultiLanguageString(string text)
        {
            m_Text = text ?? string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiLanguageString"/> class from a resource.
        /// </summary>
        /// <param name="resourceId">The name of the resource.</param>
        /// <param name="resourceType">The resource class: its static ResourceManager, or a static string property of that name.</param>
        public MultiLanguageString(string resourceId, Type resourceType)
            : this(resourceId, resourceType, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiLanguageString"/> class from a resource with format arguments.
        /// </summary>
        public MultiLanguageString(string resourceId, Type resourceType, object[] args)
        {
            m_ResourceId = resourceId ?? throw new ArgumentNullException(nameof(resourceId));
            m_ResourceType = resourceType ?? throw new ArgumentNullException(nameof(resourceType));
            m_Args = args;
        }

        /// <summary>
        /// Makes a fixed text.
        /// </summary>
        public static implicit operator MultiLanguageString(string text)
        {
            return text == null ? null : new MultiLanguageString(text);
        }

        /// <summary>
        /// Gets the text in the current UI culture; a resource that cannot be found gives its name.
        /// </summary>
        public override string ToString()
        {
            if (m_ResourceType == null)
            {
                return m_Text;
            }

            string text = ReadResource() ?? m_ResourceId;
            return m_Args != null && m_Args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, text, m_Args) : text;
        }

        /// <summary>
        /// Compares by text.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MultiLanguageString other && string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Hashes the text.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        private string ReadResource()
        {
            const BindingFlags s_Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            if (m_ResourceType.GetProperty("ResourceManager", s_Static)?.GetValue(null) is ResourceManager manager)
            {
                string text = manager.GetString(m_ResourceId, CultureInfo.CurrentUICulture);
                if (text != null)
                {
                    return text;
                }
            }

            return m_ResourceType.GetProperty(m_ResourceId, s_Static)?.GetValue(null) as string;
        }
    }

    /// <summary>
    /// A value with its display name.
    /// </summary>
    public class NamedValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NamedValue"/> class.
        /// </summary>
        public NamedValue(MultiLanguageString name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>Gets the display name.</summary>
        public MultiLanguageString Name { get; }

        /// <summary>Gets the value.</summary>
        public object Value { get; }

        /// <summary>
        /// Gets the display text.
        /// </summary>
        public override string ToString()
        {
            return Name?.ToString() ?? string.Empty;
        }
    }
}
