// Stand-in for the host's grid control: the small types around it (enums, event arguments,
// areas, the combo hashtable and the contract of the data behind the rows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.UI.Controls.Grid
{
    /// <summary>
    /// What a selection manager lets the user select.
    /// </summary>
    public enum SelectionMode
    {
        None,
        SingleRow,
        MultipleRows,
        SingleColumn,
        MultipleColumns,
        SingleCell,
        MultipleCells
    }

    /// <summary>
    /// Whether rows or columns hold the items.
    /// </summary>
    public enum ViewMode
    {
        RowBased,
        ColumnBased
    }

    /// <summary>
    /// Sort arrow of a column header.
    /// </summary>
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>
    /// Horizontal text alignment in a cell.
    /// </summary>
    public enum Alignment
    {
        Near,
        Center,
        Far
    }

    /// <summary>
    /// A switch that may be left to the default.
    /// </summary>
    public enum Enabled
    {
        Default,
        True,
        False
    }

    /// <summary>
    /// Whether a row shows an expander, and how.
    /// </summary>
    public enum ExpanderState
    {
        None,
        Collapsed,
        Expanded
    }

    /// <summary>
    /// The data behind a grid's rows. The grid asks it for the rows and their cells.
    /// </summary>
    public interface IViewData
    {
        /// <summary>
        /// Number of rows, without the default input row.
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// The identifier of the row shown at the given index.
        /// </summary>
        object RowFromIndex(int index);

        /// <summary>
        /// The attribute bound to a cell, or null.
        /// </summary>
        ObjectAttribute GetObjectAttribute(object rowIdentifier, string columnIdentifier);

        /// <summary>
        /// Called when the user commits the default input row.
        /// </summary>
        void CommitDefaultInputRow();

        /// <summary>
        /// Shows the child rows of a row.
        /// </summary>
        void ExpandRow(object rowIdentifier);

        /// <summary>
        /// Hides the child rows of a row.
        /// </summary>
        void CollapseRow(object rowIdentifier);

        /// <summary>
        /// The column that shows the expanders, or null without child rows.
        /// </summary>
        string HierarchyColumn { get; }

        /// <summary>
        /// Depth of a row below its top-level row (0 for top-level rows).
        /// </summary>
        int HierarchyLevel(object rowIdentifier);

        /// <summary>
        /// The expander a row shows.
        /// </summary>
        ExpanderState GetExpanderState(object rowIdentifier);
    }

    /// <summary>
    /// Access to the columns of a grid element.
    /// </summary>
    public interface IGridElementAccess
    {
        /// <summary>
        /// The element's columns.
        /// </summary>
        ColumnCollection Columns { get; }
    }

    /// <summary>
    /// Edit events of a grid element.
    /// </summary>
    public interface IGridEdit
    {
        /// <summary>
        /// Raised when a button cell is clicked.
        /// </summary>
        event EventHandler<EditorEventArgs> ButtonClicked;
    }

    /// <summary>
    /// Binds a cell to a property adapter.
    /// </summary>
    public class ObjectAttribute
    {
        private IPropertyAdapter m_PropertyAdapter;

        /// <summary>
        /// The adapter giving the cell's value. The cell follows its change events.
        /// </summary>
        public IPropertyAdapter PropertyAdapter
        {
            get
            {
                return this.m_PropertyAdapter;
            }

            set
            {
                if (this.m_PropertyAdapter != null)
                {
                    this.m_PropertyAdapter.PropertyChanged -= this.OnPropertyChanged;
                }

                this.m_PropertyAdapter = value;
                this.ErrorInfo = null;
                if (value != null)
                {
                    value.PropertyChanged += this.OnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The error state the cell shows: the last validation result, or null.
        /// </summary>
        public IErrorInfo ErrorInfo { get; internal set; }

        /// <summary>
        /// The control showing the cell, redrawn when the adapter tells of a change.
        /// </summary>
        internal System.Windows.Forms.Control Owner { get; set; }

        private void OnPropertyChanged(object sender, PropertyAdapterUpdateEventArgs e)
        {
            if (e.UpdateVisualProperties && e.ErrorInfo != null)
            {
                this.ErrorInfo = e.ErrorInfo;
            }

            if (this.Owner != null)
            {
                this.Owner.Invalidate();
            }
        }
    }

    /// <summary>
    /// A block of selected cells: columns by identifier, rows by row identifier.
    /// </summary>
    public class AreaDescription
    {
        /// <summary>
        /// Stands for all columns of the element in <see cref="SelectionManager.CreateSelection"/>.
        /// </summary>
        public static readonly string[] AllColumns = new string[0];

        /// <summary>
        /// Creates an area.
        /// </summary>
        public AreaDescription(string[] columnIdentifiers, object[] rowIdentifiers)
        {
            this.ColumnIdentifiers = columnIdentifiers;
            this.RowIdentifiers = rowIdentifiers;
        }

        /// <summary>
        /// The columns of the area.
        /// </summary>
        public string[] ColumnIdentifiers { get; }

        /// <summary>
        /// The rows of the area.
        /// </summary>
        public object[] RowIdentifiers { get; }
    }

    /// <summary>
    /// The selected areas of a grid element.
    /// </summary>
    public class Selection
    {
        /// <summary>
        /// Creates a selection of the given areas.
        /// </summary>
        public Selection(IEnumerable<AreaDescription> areas)
        {
            this.SelectionAreaList = new ArrayList();
            foreach (AreaDescription area in areas)
            {
                this.SelectionAreaList.Add(area);
            }
        }

        /// <summary>
        /// The areas, each an <see cref="AreaDescription"/>.
        /// </summary>
        public ArrayList SelectionAreaList { get; }

        /// <summary>
        /// True if a row lies in one of the areas.
        /// </summary>
        public bool ContainsRow(object rowIdentifier)
        {
            foreach (AreaDescription area in this.SelectionAreaList)
            {
                if (Array.IndexOf(area.RowIdentifiers, rowIdentifier) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Arguments of a selection that starts or is done.
    /// </summary>
    public class SelectEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public SelectEventArgs(Selection selectedAreas)
        {
            this.SelectedAreas = selectedAreas;
            this.ContinueSelection = true;
        }

        /// <summary>
        /// The areas being selected.
        /// </summary>
        public Selection SelectedAreas { get; }

        /// <summary>
        /// Set to false to refuse the selection.
        /// </summary>
        public bool ContinueSelection { get; set; }
    }

    /// <summary>
    /// Arguments of a cell editor event.
    /// </summary>
    public class EditorEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public EditorEventArgs(object rowIdentifier)
        {
            this.RowIdentifier = rowIdentifier;
        }

        /// <summary>
        /// The row of the cell.
        /// </summary>
        public object RowIdentifier { get; }
    }

    /// <summary>
    /// Arguments of a sort request from a column header.
    /// </summary>
    public class SortEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public SortEventArgs(Column sortColumn)
        {
            this.SortColumn = sortColumn;
        }

        /// <summary>
        /// The header column clicked; its SortOrder shows the arrow.
        /// </summary>
        public Column SortColumn { get; }
    }

    /// <summary>
    /// Arguments of the start of a drag.
    /// </summary>
    public class BeginDragEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public BeginDragEventArgs(System.Windows.Forms.IDataObject dataObject, object[] rowIdentifiers)
        {
            this.DataObject = dataObject;
            this.RowIdentifiers = rowIdentifiers;
        }

        /// <summary>
        /// The rows dragged.
        /// </summary>
        public object[] RowIdentifiers { get; }

        /// <summary>
        /// The dragged data; null cancels the drag.
        /// </summary>
        public System.Windows.Forms.IDataObject DataObject { get; set; }
    }

    /// <summary>
    /// Arguments of a tooltip request.
    /// </summary>
    public class ToolTipInfoEventArgs : EventArgs
    {
        /// <summary>
        /// The tooltip text to show.
        /// </summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// Arguments of a tooltip request for a cell.
    /// </summary>
    public class ToolTipMessageEventArgs : ToolTipInfoEventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public ToolTipMessageEventArgs(object rowIdentifier, string columnIdentifier)
        {
            this.RowIdentifier = rowIdentifier;
            this.ColumnIdentifier = columnIdentifier;
        }

        /// <summary>
        /// The row under the mouse.
        /// </summary>
        public object RowIdentifier { get; }

        /// <summary>
        /// The column under the mouse (the row header's column for the row header).
        /// </summary>
        public string ColumnIdentifier { get; }
    }

    /// <summary>
    /// Arguments of a drag over or a drop on a cell.
    /// </summary>
    public class GridDragEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public GridDragEventArgs(System.Windows.Forms.DragEventArgs dragArgs, object rowIdentifier, string columnIdentifier)
        {
            this.DragArgs = dragArgs;
            this.RowIdentifier = rowIdentifier;
            this.ColumnIdentifier = columnIdentifier;
        }

        /// <summary>
        /// The WinForms drag arguments; handlers set their Effect.
        /// </summary>
        public System.Windows.Forms.DragEventArgs DragArgs { get; }

        /// <summary>
        /// The row under the mouse, or null below the rows.
        /// </summary>
        public object RowIdentifier { get; }

        /// <summary>
        /// The column under the mouse, or null.
        /// </summary>
        public string ColumnIdentifier { get; }
    }

    /// <summary>
    /// Arguments of a context-menu request on a grid element.
    /// </summary>
    public class GridContextMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public GridContextMenuEventArgs(IContextMenu contextMenu, object rowIdentifier, string columnIdentifier)
        {
            this.ContextMenu = contextMenu;
            this.RowIdentifier = rowIdentifier;
            this.ColumnIdentifier = columnIdentifier;
        }

        /// <summary>
        /// The menu to fill; it is shown when it holds entries.
        /// </summary>
        public IContextMenu ContextMenu { get; }

        /// <summary>
        /// The row clicked, or null for the column header and below the rows.
        /// </summary>
        public object RowIdentifier { get; }

        /// <summary>
        /// The column clicked, or null for the row header.
        /// </summary>
        public string ColumnIdentifier { get; }
    }

    /// <summary>
    /// Arguments of a click on a column header's check box.
    /// </summary>
    public class ColumnHeaderCheckBoxClickEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Handles a click on a column header's check box.
    /// </summary>
    public delegate void ColumnHeaderCheckBoxCheckedHandler(object sender, ColumnHeaderCheckBoxClickEventArgs e);

    /// <summary>
    /// Debug checks of the grid.
    /// </summary>
    public static class GridDebug
    {
        /// <summary>
        /// Writes the message to the trace when the condition does not hold.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Trace.TraceWarning(message);
            }
        }
    }

    /// <summary>
    /// Hashtable of combo choices that also keeps the order in which keys were added.
    /// </summary>
    public class ItemHashtable : Hashtable
    {
        private readonly List<object> m_KeyOrder = new List<object>();

        /// <summary>
        /// The values in the order their keys were first added.
        /// </summary>
        public IEnumerable ValueOrder
        {
            get
            {
                foreach (object key in this.m_KeyOrder)
                {
                    yield return this[key];
                }
            }
        }

        /// <inheritdoc/>
        public override object this[object key]
        {
            get
            {
                return base[key];
            }

            set
            {
                if (!this.ContainsKey(key))
                {
                    this.m_KeyOrder.Add(key);
                }

                base[key] = value;
            }
        }

        /// <inheritdoc/>
        public override void Add(object key, object value)
        {
            base.Add(key, value);
            this.m_KeyOrder.Add(key);
        }

        /// <inheritdoc/>
        public override void Remove(object key)
        {
            base.Remove(key);
            this.m_KeyOrder.Remove(key);
        }

        /// <inheritdoc/>
        public override void Clear()
        {
            base.Clear();
            this.m_KeyOrder.Clear();
        }

        /// <summary>
        /// A copy of the same type, with the same order.
        /// </summary>
        public override object Clone()
        {
            ItemHashtable copy = new ItemHashtable();
            foreach (object key in this.m_KeyOrder)
            {
                copy.Add(key, this[key]);
            }

            return copy;
        }
    }
}
