/*
 * Keeps a host grid's rows in step with an NcmGridController. Reading PeGrid builds the grid once,
 * wires its events, and has the controller configure and load it. After that, Refresh, row commit,
 * expand, collapse and delete all end in SyncRows, which rebuilds the row list from the
 * controller's visible items and keeps the rows of items still shown. Cells are served by
 * GetObjectAttribute, which builds one attribute per row and column from the member names recorded
 * by AddColumn and caches it. Refresh records the selection before reloading and reapplies it
 * afterwards; Dispose and Unlink drop the grid, so a later PeGrid read builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.UI.Controls.Grid;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// The view joining an NcmGridController and the host grid. It creates the grid on first use
    /// and has the controller customize and configure it, keeps one NcmGridRow per visible item
    /// (filled by the controller, whose property containers are made when a cell is first asked
    /// for), gives the grid each cell's property adapter, and turns the grid's default input row
    /// and the "Common.Delete" command into the controller's AddDefault and Remove. Expander,
    /// tooltip, context-menu and drag events of the grid go to the controller.
    /// </summary>
    internal class NcmGridVirtualView : INcmGridViewData
    {
        private readonly NcmGridController m_Controller;
        private readonly IServiceProvider m_WorkingCtxProvider;
        private readonly NcmGridItemFactory m_Factory;

        /// <summary>
        /// Member name of the property adapter behind each column, by column identifier.
        /// </summary>
        private readonly Dictionary<string, string> m_ColumnMembers = new Dictionary<string, string>();

        /// <summary>
        /// Replaced by a new list on every SyncRows, so a reference obtained earlier through Rows()
        /// goes stale; after each sync, slot i holds the row of the controller's visible item i.
        /// </summary>
        private List<NcmGridRow> m_Rows = new List<NcmGridRow>();
        /// <summary>
        /// Null until PeGrid is first read, and again after Dispose or Unlink. Members that touch
        /// the grid check for null rather than build it; ClearSelection is the exception, because
        /// it reads PeGrid.
        /// </summary>
        private NcmGridWrapper m_Grid;
        /// <summary>
        /// This value and m_DefaultInputRow are stored here, so values set before the grid exists
        /// are applied when PeGrid builds it.
        /// </summary>
        private bool m_Enabled = true;
        private bool m_DefaultInputRow;
        /// <summary>
        /// True only while Refresh runs; a Refresh started meanwhile returns at once, and
        /// DoNotRefresh exposes the flag.
        /// </summary>
        private bool m_Refreshing;

        /// <summary>
        /// Creates the view; the grid is made when PeGrid is first read.
        /// </summary>
        public NcmGridVirtualView(NcmGridController controller, IServiceProvider workingCtxProvider, NcmGridItemFactory factory)
        {
            this.m_Controller = controller;
            this.m_WorkingCtxProvider = workingCtxProvider;
            this.m_Factory = factory;
        }

        /// <inheritdoc/>
        public bool DoNotRefresh
        {
            get { return this.m_Refreshing; }
        }

        /// <inheritdoc/>
        public Siemens.Automation.UI.Controls.Grid.Grid PeGrid
        {
            get
            {
                if (this.m_Grid == null)
                {
                    NcmGridWrapper grid = new NcmGridWrapper(this.m_WorkingCtxProvider);
                    // The field is set before any controller call below, so a PeGrid read made
                    // from inside those calls returns this grid instead of building a second one.
                    this.m_Grid = grid;
                    // The view itself serves as the grid's data source, so the grid's row, cell
                    // and expander queries come back to this class.
                    grid.Body.GridData = this;
                    grid.CommandTarget = new NcmGridViewCommandTarget(this);
                    grid.Enabled = this.m_Enabled;
                    grid.ToolTipMessage += this.OnToolTipMessage;
                    grid.Body.ContextMenuRequested += this.OnBodyContextMenu;
                    grid.RowHeader.ContextMenuRequested += this.OnRowHeaderContextMenu;
                    grid.ColumnHeader.ContextMenuRequested += this.OnColumnHeaderContextMenu;
                    grid.Body.BeginDrag += this.OnBeginDrag;
                    grid.Body.DragOverCell += this.OnDragOverCell;
                    grid.Body.DropOnCell += this.OnDropOnCell;
                    this.m_Controller.CustomizeGrid(grid);
                    this.m_Controller.ConfigGrid(grid);
                    // Applied after CustomizeGrid and ConfigGrid, so the stored flag overrides
                    // whatever the controller set on the layout.
                    grid.Body.GridLayout.DefaultInputRow = this.m_DefaultInputRow;
                    // Load fills the controller's items, and SyncRows then creates one row per
                    // visible item before the grid is first returned.
                    this.m_Controller.Load();
                    this.SyncRows();
                }

                return this.m_Grid;
            }
        }

        /// <inheritdoc/>
        public string HierarchyColumn
        {
            // Null when the factory does not support hierarchy; otherwise the factory names the
            // column that carries the arrow.
            get { return this.m_Factory.HierarchySupported() ? this.m_Factory.HierarchyArrowPosition() : null; }
        }

        /// <inheritdoc/>
        public bool Enabled
        {
            get
            {
                return this.m_Enabled;
            }

            set
            {
                this.m_Enabled = value;
                if (this.m_Grid != null)
                {
                    this.m_Grid.Enabled = value;
                }
            }
        }

        /// <inheritdoc/>
        public bool DefaultInputRow
        {
            get
            {
                return this.m_DefaultInputRow;
            }

            set
            {
                this.m_DefaultInputRow = value;
                if (this.m_Grid != null)
                {
                    this.m_Grid.Body.GridLayout.DefaultInputRow = value;
                }
            }
        }

        /// <inheritdoc/>
        public int RowCount
        {
            get { return this.m_Rows.Count; }
        }

        /// <inheritdoc/>
        public void Refresh(bool refreshColumns, bool selectByItems)
        {
            if (this.m_Refreshing)
            {
                return;
            }

            this.m_Refreshing = true;
            try
            {
                // Taken before Load may change the rows. When taken by items, the selection
                // follows each item to its new position; when taken by indices, it stays on the
                // same row positions.
                Dictionary<SelectionManager, KeyValuePair<string[], object[]>> selection = this.RememberSelection(selectByItems);
                if (refreshColumns)
                {
                    // Column-keyed data is cleared before ConfigGrid runs again, so no attribute
                    // or member name from a column that no longer exists survives.
                    foreach (NcmGridRow row in this.m_Rows)
                    {
                        row.ClearColumnSpecifics();
                    }

                    this.m_ColumnMembers.Clear();
                    // Without a grid only the cached data is cleared; the columns get configured
                    // later, when PeGrid builds the grid.
                    if (this.m_Grid != null)
                    {
                        this.m_Grid.ClearColumns();
                        this.m_Controller.ConfigGrid(this.m_Grid);
                    }
                }

                this.m_Controller.Load();
                this.SyncRows();
                this.RestoreSelection(selection, selectByItems);
            }
            finally
            {
                // Reset in finally so that an exception during Load or SyncRows does not leave
                // every later Refresh returning at once.
                this.m_Refreshing = false;
            }
        }

        /// <inheritdoc/>
        public void AddColumn(string columnIdent, string memberName, ItemHashtable comboHash, int index)
        {
            // The columns keep the order in which the grid got them; the choices of a combo
            // column reach the editor through its adapter's TypeConverter.
            this.m_ColumnMembers[columnIdent] = memberName;
        }

        /// <inheritdoc/>
        public void RefreshRow()
        {
            this.SyncRows();
        }

        /// <inheritdoc/>
        public IEnumerable<NcmGridRow> Rows()
        {
            return this.m_Rows;
        }

        /// <inheritdoc/>
        public object RowFromIndex(int index)
        {
            // An out-of-range index gives null instead of throwing; RestoreSelection relies on
            // this when rows were removed during a refresh.
            return index >= 0 && index < this.m_Rows.Count ? this.m_Rows[index] : null;
        }

        /// <inheritdoc/>
        public ObjectAttribute GetObjectAttribute(object rowIdentifier, string columnIdentifier)
        {
            NcmGridRow row = rowIdentifier as NcmGridRow;
            string member;
            // A non-row identifier, a null column, or a column that AddColumn never registered
            // yields null.
            if (row == null || columnIdentifier == null || !this.m_ColumnMembers.TryGetValue(columnIdentifier, out member))
            {
                return null;
            }

            ObjectAttribute attribute;
            // The attribute is built once per row and column and then reused; row.Container is
            // read only on a cache miss.
            if (!row.ObjectAttributes.TryGetValue(columnIdentifier, out attribute))
            {
                NcmGridPropertyContainer container = row.Container;
                // When the row has no container, or its container lacks the member, the method
                // returns null and caches nothing, so the next request tries again.
                if (container == null || !container.Contains(member))
                {
                    return null;
                }

                attribute = new ObjectAttribute { PropertyAdapter = container[member] };
                row.ObjectAttributes[columnIdentifier] = attribute;
            }

            return attribute;
        }

        /// <inheritdoc/>
        public void CommitDefaultInputRow()
        {
            // AddDefault changes the controller's items, so the rows are synced afterwards to show
            // the new entry.
            this.m_Controller.AddDefault();
            this.SyncRows();
        }

        /// <inheritdoc/>
        public void ExpandRow(object rowIdentifier)
        {
            NcmGridRow row = rowIdentifier as NcmGridRow;
            // Rows are rebuilt only when the controller reports a positive result; zero or less
            // leaves the row list untouched.
            if (row != null && this.m_Controller.ExpandRow(row.Index, null) > 0)
            {
                this.SyncRows();
            }
        }

        /// <inheritdoc/>
        public void CollapseRow(object rowIdentifier)
        {
            NcmGridRow row = rowIdentifier as NcmGridRow;
            if (row != null && this.m_Controller.CollapseRow(row.Index) > 0)
            {
                this.SyncRows();
            }
        }

        /// <inheritdoc/>
        public int HierarchyLevel(object rowIdentifier)
        {
            NcmGridRow row = rowIdentifier as NcmGridRow;
            return row != null && row.Item != null ? row.Item.HierarchyLevel : 0;
        }

        /// <inheritdoc/>
        public ExpanderState GetExpanderState(object rowIdentifier)
        {
            NcmGridRow row = rowIdentifier as NcmGridRow;
            // An item without child rows gets no expander; otherwise the controller's expansion
            // state chooses Expanded or Collapsed.
            if (row == null || !this.m_Controller.HasChildRow(row.Index))
            {
                return ExpanderState.None;
            }

            return this.m_Controller.IsRowExpanded(row.Index) ? ExpanderState.Expanded : ExpanderState.Collapsed;
        }

        /// <inheritdoc/>
        public void ClearSelection()
        {
            // Goes through PeGrid, so calling this before the grid exists builds, configures and
            // loads it.
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.PeGrid;
            grid.Body.SelectionManager.ClearSelection();
            grid.RowHeader.SelectionManager.ClearSelection();
            grid.ColumnHeader.SelectionManager.ClearSelection();
        }

        /// <inheritdoc/>
        public bool HasFocus()
        {
            return this.m_Grid != null && this.m_Grid.ContainsFocus;
        }

        /// <inheritdoc/>
        public bool DeleteSelectionAllowed()
        {
            // An empty selection gives false. For example, three selected identifiers of which one
            // is not an NcmGridRow give 2 rows against a length of 3, so also false. Every item
            // must also allow deletion, and the controller must accept the containers.
            object[] selected = this.SelectedRowIdentifiers();
            List<NcmGridRow> rows = selected.OfType<NcmGridRow>().ToList();
            return rows.Count > 0 && rows.Count == selected.Length
                && rows.All(row => row.Item != null && row.Item.DeleteAllowed())
                && this.m_Controller.IsRemoveAllowed(rows.Select(row => row.Container).ToList());
        }

        /// <inheritdoc/>
        public void DeleteSelection()
        {
            // Unlike DeleteSelectionAllowed, this skips identifiers that are not rows instead of
            // refusing the whole delete.
            List<NcmGridRow> rows = this.SelectedRowIdentifiers().OfType<NcmGridRow>().ToList();
            if (rows.Count == 0)
            {
                return;
            }

            // Whenever the controller invokes the callback, it drops the deleted rows from m_Rows
            // and clears the selection. SyncRows then rebuilds the rows from the controller either
            // way.
            this.m_Controller.Remove(rows, deleted =>
            {
                foreach (NcmGridRow row in deleted)
                {
                    this.m_Rows.Remove(row);
                }

                this.ClearSelection();
            });
            this.SyncRows();
        }

        /// <inheritdoc/>
        public string RowName()
        {
            return this.m_Controller.ItemName();
        }

        /// <inheritdoc/>
        public void Unlink(object caller)
        {
            // Only the grid this view holds can unlink it; other callers are ignored, and the
            // controller is told only on a match.
            if (caller != null && caller == this.m_Grid)
            {
                this.m_Grid = null;
                this.m_Controller.UnlinkView();
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (this.m_Grid != null)
            {
                // Data source and command target are cleared before Invalidate, so the grid is no
                // longer wired to this view when it redraws.
                this.m_Grid.Body.GridData = null;
                this.m_Grid.CommandTarget = null;
                this.m_Grid.Invalidate();
                this.m_Grid = null;
            }

            this.m_Rows.Clear();
            this.m_ColumnMembers.Clear();
        }

        private void OnToolTipMessage(object sender, ToolTipMessageEventArgs e)
        {
            NcmGridRow row = e.RowIdentifier as NcmGridRow;
            if (row != null && row.Container != null)
            {
                this.m_Controller.GetTooltip(e.ColumnIdentifier, row.Container, e);
            }
        }

        private void OnBodyContextMenu(object sender, GridContextMenuEventArgs e)
        {
            NcmGridRow row = e.RowIdentifier as NcmGridRow;
            // The body menu goes to the controller even when no row is under the pointer, with a
            // null container, whereas the row-header handler needs a container.
            this.m_Controller.EditContextMenu(e.ContextMenu, row != null ? row.Container : null, e.ColumnIdentifier);
        }

        private void OnRowHeaderContextMenu(object sender, GridContextMenuEventArgs e)
        {
            NcmGridRow row = e.RowIdentifier as NcmGridRow;
            if (row != null && row.Container != null)
            {
                this.m_Controller.EditRowHeaderContextMenu(e.ContextMenu, row.Container);
            }
        }

        private void OnColumnHeaderContextMenu(object sender, GridContextMenuEventArgs e)
        {
            this.m_Controller.EditColumnHeaderContextMenu(e.ContextMenu, e.ColumnIdentifier);
        }

        private void OnBeginDrag(object sender, BeginDragEventArgs e)
        {
            // Only row identifiers are kept, and each is mapped to its item; the controller
            // receives the dragged items, not the rows.
            this.m_Controller.OnDragBegin(e, e.RowIdentifiers.OfType<NcmGridRow>().Select(row => row.Item).ToList());
        }

        private void OnDragOverCell(object sender, GridDragEventArgs e)
        {
            NcmGridRow row = e.RowIdentifier as NcmGridRow;
            this.m_Controller.OnDragOver(e.DragArgs, row != null ? row.Item : null, e.ColumnIdentifier);
        }

        private void OnDropOnCell(object sender, GridDragEventArgs e)
        {
            NcmGridRow row = e.RowIdentifier as NcmGridRow;
            this.m_Controller.OnDragDrop(e.DragArgs, row != null ? row.Item : null, e.ColumnIdentifier);
        }

        /// <summary>
        /// Makes the rows match the controller's visible items: a row of an item still shown is
        /// kept with its property container, rows of new items are made lazy, and every row
        /// gets its current index.
        /// </summary>
        private void SyncRows()
        {
            // Maps each current item to its row; when two rows share an item, only the first is
            // kept.
            Dictionary<NcmGridItem, NcmGridRow> oldRows = new Dictionary<NcmGridItem, NcmGridRow>();
            foreach (NcmGridRow row in this.m_Rows)
            {
                if (row.Item != null && !oldRows.ContainsKey(row.Item))
                {
                    oldRows.Add(row.Item, row);
                }
            }

            // Sized by the controller's current row count. A slot gets its old row when the item
            // was already shown, and each old row is used at most once. For example, old rows for
            // A, B and C with visible items B and D give [rowB, null].
            NcmGridRow[] rows = new NcmGridRow[this.m_Controller.RowCount()];
            for (int i = 0; i < rows.Length; i++)
            {
                NcmGridItem item = this.m_Controller.GetItemIndexed(i);
                NcmGridRow row;
                if (item != null && oldRows.TryGetValue(item, out row))
                {
                    rows[i] = row;
                    oldRows.Remove(item);
                }
            }

            // Only rows that are not lazy offer their containers for reuse; FillRows receives the
            // array, with null slots for new items, together with these containers.
            List<NcmGridPropertyContainer> reusable = rows.Where(row => row != null && !row.IsLazy).Select(row => row.Container).ToList();
            this.m_Controller.FillRows(0, rows, reusable);
            // ToDictionary throws if a slot is still null or two rows share an item, so after
            // FillRows every slot must hold a row with a distinct item.
            this.m_Controller.UpdateIndices(0, rows.ToDictionary(row => row.Item));
            this.m_Rows = rows.ToList();
            if (this.m_Grid != null)
            {
                this.m_Grid.Invalidate();
            }
        }

        private object[] SelectedRowIdentifiers()
        {
            if (this.m_Grid == null)
            {
                return new object[0];
            }

            // Body and row-header selections are merged; Distinct keeps a row that is selected in
            // both from appearing twice.
            return new[] { this.m_Grid.Body.SelectionManager, this.m_Grid.RowHeader.SelectionManager }
                .SelectMany(manager => manager.Selection.SelectionAreaList.Cast<AreaDescription>())
                .SelectMany(area => area.RowIdentifiers)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// The selected columns and rows of body and row header; rows as items or as indices.
        /// </summary>
        private Dictionary<SelectionManager, KeyValuePair<string[], object[]>> RememberSelection(bool byItems)
        {
            Dictionary<SelectionManager, KeyValuePair<string[], object[]>> selection = new Dictionary<SelectionManager, KeyValuePair<string[], object[]>>();
            if (this.m_Grid == null)
            {
                return selection;
            }

            foreach (SelectionManager manager in new[] { this.m_Grid.Body.SelectionManager, this.m_Grid.RowHeader.SelectionManager })
            {
                List<AreaDescription> areas = manager.Selection.SelectionAreaList.Cast<AreaDescription>().ToList();
                if (areas.Count > 0)
                {
                    // Rows are collected from all areas, but only the first area's column
                    // identifiers are kept for restoring.
                    object[] keys = areas.SelectMany(area => area.RowIdentifiers).OfType<NcmGridRow>()
                        .Select(row => byItems ? (object)row.Item : row.Index).ToArray();
                    selection.Add(manager, new KeyValuePair<string[], object[]>(areas[0].ColumnIdentifiers, keys));
                }
            }

            return selection;
        }

        private void RestoreSelection(Dictionary<SelectionManager, KeyValuePair<string[], object[]>> selection, bool byItems)
        {
            foreach (KeyValuePair<SelectionManager, KeyValuePair<string[], object[]>> entry in selection)
            {
                // By items, a key matches the first row with the same Item reference; by indices,
                // RowFromIndex gives null past the new end. Keys with no match are dropped before
                // the selection is recreated.
                object[] rows = entry.Value.Value
                    .Select(key => byItems ? this.m_Rows.FirstOrDefault(row => row.Item == key) : this.RowFromIndex((int)key))
                    .Where(row => row != null)
                    .ToArray();
                entry.Key.CreateSelection(entry.Value.Key, rows, false);
            }
        }
    }
}
