using System.Windows.Forms;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AnchorMapper
{
    /// <summary>
    /// Gives a dialog the control to place at an anchor, and follows the changes of the dialog's
    /// object: the dialog asks ReactsOnAttributeChange for a changed attribute and, on true,
    /// calls OnObjectChanged.
    /// </summary>
    public interface IControlProvider
    {
        /// <summary>
        /// The control to show.
        /// </summary>
        Control GetControl();

        /// <summary>
        /// True if a change of the named attribute concerns the control.
        /// </summary>
        bool ReactsOnAttributeChange(string attribute);

        /// <summary>
        /// Updates the control after a change it reacts on.
        /// </summary>
        void OnObjectChanged();
    }
}
