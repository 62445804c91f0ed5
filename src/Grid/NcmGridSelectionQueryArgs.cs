using System;
using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// EventArgs for SelectionQuery event.
    /// </summary>
    public class NcmGridSelectionQueryArgs : EventArgs
    {
        /// <summary>
        /// Null only if a null list is passed to the constructor or to SetSelectedItems.
        /// </summary>
        private List<NcmGridItem> m_SelectedItems;

        #region Public Properties
        /// <summary> 
        /// selection of the specific grid items that should be selected depending on the SelectEventArgs.
        /// </summary>
        public List<NcmGridItem> SelectedItems
        {
            get
            {
                return this.m_SelectedItems;
            }
        }

        /// <summary>
        /// list of custom rows to be selected
        /// </summary>
        public NcmGridSelection<NcmGridItem> Rows { get; set; }

        /// <summary>
        /// List of headers of custom columns to be selected
        /// </summary>
        public NcmGridSelection<string> Columns { get; set; }

        /// <summary>
        /// List of key pairs representing the cell indices to be selected. first pair element specifies the row, second pair element specifies the column identifier
        /// </summary>
        public NcmGridSelection<KeyValuePair<NcmGridItem, string>> Cells { get; set; }

        /// <summary>
        /// true when handled by custom implementation. prevents behavior defined by NcmGridItemFactory::Select method
        /// </summary>
        public bool Handled { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public NcmGridSelectionQueryArgs()
        {
            // Never null on this path; NcmGridItemFactory.Select relies on this for its default
            // result.
            this.m_SelectedItems = new List<NcmGridItem>();
            this.Handled = false;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="selectedItems">Selected Items.</param>
        public NcmGridSelectionQueryArgs(List<NcmGridItem> selectedItems)
        {
            // Keeps the caller's list reference, so changes by subscribers are visible to the
            // caller.
            this.m_SelectedItems = selectedItems;
            this.Handled = false;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// change selected item list for further backend handling
        /// </summary>
        /// <param name="selectedItems">changed SelectedItem List</param>
        public void SetSelectedItems(List<NcmGridItem> selectedItems)
        {
            // Replaces the reference rather than the contents, so the list passed to the
            // constructor keeps its old items.
            this.m_SelectedItems = selectedItems;
        }
        #endregion
    }
}
