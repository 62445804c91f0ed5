using System;
using Siemens.Automation.Basics;
using Siemens.Automation.UI.Controls.Grid;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Event arguments for the NcmGrid Property set events.
    /// </summary>
    public class NcmGridPropertySetEventArgs : EventArgs
    {

        /// <summary>
        /// Gets or sets a flag indicating if the event was handled.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if the event was written.
        /// </summary>
        public bool Written { get; set; }

        /// <summary>
        /// Gets or sets the method to write the value in the property grid.
        /// </summary>
        public PropertyValueSetDelegate Method { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the owner item.
        /// </summary>
        public NcmGridItem Item { get; set; }



        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="method">Method to write the value in the property grid.</param>
        /// <param name="item">Associated grid item.</param>
        /// <param name="value">Value.</param>
        public NcmGridPropertySetEventArgs(PropertyValueSetDelegate method, NcmGridItem item, object value)
        {
            // Both flags start false, so FireStoreEvent only notifies after a handler sets both.
            this.Handled = false;
            this.Written = false;
            this.Method = method;
            this.Value = value;
            this.Item = item;
        }
    }
}
