// Stand-in for the host's UI control library: its text box and context-menu contract, and the
// UI namespaces the library imports without using anything from them.
using Siemens.Automation.Basics;

namespace Siemens.Automation.UI.Controls.Editing.DataBinding
{
    /// <summary>
    /// Marks the namespace; a namespace without a type does not reach other assemblies.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Siemens.Automation.UI.Controls.Grid.Pe
{
    /// <summary>
    /// Marks the namespace; a namespace without a type does not reach other assemblies.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Siemens.Automation.UI.Controls
{
    /// <summary>
    /// A menu that callers may add entries to.
    /// </summary>
    public interface IContextMenu
    {
    }

    /// <summary>
    /// The host's text box: a WinForms text box with prompt, replacement and unit texts.
    /// </summary>
    public class TextBox : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Shows a prompt while the box is empty.
        /// </summary>
        public bool ShowPromptText { get; set; }

        /// <summary>
        /// Shows a replacement text for a value that cannot be shown.
        /// </summary>
        public bool ShowReplacementText { get; set; }

        /// <summary>
        /// The unit shown after the value.
        /// </summary>
        public MultiLanguageString UnitText { get; set; }

        /// <summary>
        /// Shows the unit text.
        /// </summary>
        public bool ShowUnitText { get; set; }

        /// <summary>
        /// Shows the context menu on a right click.
        /// </summary>
        public bool DisplayContextMenu { get; set; }
    }
}
