/*
 * Contract for the data behind an NcmGrid view, adding to IViewData access to the grid control,
 * enable and refresh state, selection deletion, column creation and row enumeration;
 * implementations must also be disposable.
 */
using System;
using Siemens.Automation.UI.Controls.Grid;
using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    public interface INcmGridViewData : IViewData, IDisposable
    {
        bool DoNotRefresh { get; }
        Siemens.Automation.UI.Controls.Grid.Grid PeGrid { get; }
        bool Enabled { set; get; }
        bool DefaultInputRow { get; set; }

        /// <summary>
        /// Detaches this grid data from caller.
        /// </summary>
        void Unlink(object caller);
        void DeleteSelection();
        bool DeleteSelectionAllowed();
        void ClearSelection();
        string RowName();
        bool HasFocus();
        /// <summary>
        /// Takes the same two flags as IGridController.Refresh, but here neither has a default
        /// value.
        /// </summary>
        void Refresh(bool refreshColumns, bool selectByItems);
        void AddColumn(string columnIdent, string memberName, ItemHashtable comboHash, int index);
        void RefreshRow();
        IEnumerable<NcmGridRow> Rows();
    }
}
