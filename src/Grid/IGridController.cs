using System;
using System.Collections.Generic;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AnchorMapper;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Controls an embedded grid: selection, refresh, column widths and filtering. Disposing it
    /// ends the controller's hold on the grid.
    /// </summary>
    public interface IGridController : IControlProvider, IDisposable
    {
        /// <summary>
        /// Removes the current selection without changing any items.
        /// </summary>
        void ClearSelection();

        /// <summary>
        /// Refreshs the grid.
        /// </summary>
        /// <param name="refreshColumns">Refreshes columns if true.</param>
        /// <param name="selectByItems">Re-retrieve and select the selected items.</param>
        void Refresh(bool refreshColumns = false, bool selectByItems = false);

        /// <summary>
        /// Provides access to the embedded grid.
        /// </summary>
        /// <returns>Embedded grid.</returns>
        Siemens.Automation.UI.Controls.Grid.Grid Grid();

        /// <summary>
        /// Returns one width per column, in column order, so the layout can be stored and given
        /// back to SetColumnWidths.
        /// </summary>
        int[] GetColumnWidths();
        /// <summary>
        /// Expects widths in the same column order that GetColumnWidths returns.
        /// </summary>
        void SetColumnWidths(int[] widths);

        /// <summary>
        /// Selects the items in the grid, which are given in the input
        /// parameter. It tries to find specifically the exactly same item,
        /// otherwise the whole row is selected.
        /// </summary>
        /// <param name="selection">Selection IEnumerable list.</param>
        /// <param name="makeVisible">Make it visible.</param>
        void SelectItems(IEnumerable<NcmGridItem> selection, bool makeVisible);

        /// <summary>
        /// Replaces the active filter with the given predicates, each deciding whether an item
        /// stays visible.
        /// </summary>
        void SetFilter(List<Func<NcmGridItem, bool>> predicates);
    }
}
