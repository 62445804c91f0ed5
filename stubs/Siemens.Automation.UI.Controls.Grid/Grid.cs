// Stand-in for the host's grid control: a WinForms control that keeps its columns, asks its
// IViewData for the rows and cells, paints header and cell texts through each column's painter
// (with expanders and error frames), and raises selection, sort, button, check-box, expander,
// tooltip, context-menu and drag events on mouse input.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.UI.Controls.Grid
{
    /// <summary>
    /// The grid control.
    /// </summary>
    public class Grid : Control
    {
        internal const string RowHeaderColumnIdentifier = "_rowheadercolumn_";
        internal const string DefaultRowIdentifier = "_defaultRow_";
        internal static readonly object ColumnHeaderRowIdentifier = 0;

        private const int s_RowHeight = 22;
        private const int s_RowHeaderWidth = 24;
        private const int s_Indent = 14;
        private const int s_ResizeMargin = 3;

        private readonly CellPainter m_FramePainter = new StringCellPainter();
        private readonly ToolTip m_ToolTip = new ToolTip();
        private CellEditor m_ActiveEditor;
        private Column m_ResizedColumn;
        private Point m_MouseDownAt;
        private int m_MouseDownRow = -1;
        private string m_HoveredCell;
        private bool m_AllowDrag;

        /// <summary>
        /// Creates an empty grid.
        /// </summary>
        public Grid(IServiceProvider serviceProvider)
        {
            this.GridLayout = new GridLayout(this);
            this.Body = new GridBody(this);
            this.ColumnHeader = new GridColumnHeader(this);
            this.RowHeader = new GridRowHeader(this);
            this.DoubleBuffered = true;
            this.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// The cells.
        /// </summary>
        public GridBody Body { get; }

        /// <summary>
        /// The header above the columns.
        /// </summary>
        public GridColumnHeader ColumnHeader { get; }

        /// <summary>
        /// The header left of the rows.
        /// </summary>
        public GridRowHeader RowHeader { get; }

        /// <summary>
        /// Layout of the whole grid.
        /// </summary>
        public GridLayout GridLayout { get; }

        /// <summary>
        /// Whether rows or columns hold the items.
        /// </summary>
        public ViewMode GridViewMode { get; set; }

        /// <summary>
        /// Lets the user drag rows.
        /// </summary>
        public bool AllowDrag
        {
            get
            {
                return this.m_AllowDrag;
            }

            set
            {
                this.m_AllowDrag = value;
                this.AllowDrop = value;
            }
        }

        /// <summary>
        /// Handles the host's commands (such as "Common.Delete") while the grid has the focus.
        /// </summary>
        public ICommandTarget CommandTarget { get; set; }

        private int HeaderHeight
        {
            get { return this.ColumnHeader.ColumnHeaderVisible ? s_RowHeight : 0; }
        }

        private int RowHeaderWidth
        {
            get { return this.RowHeader.RowHeaderVisible ? s_RowHeaderWidth : 0; }
        }

        /// <summary>
        /// Adds a column whose identifier is the header's text.
        /// </summary>
        public void AddColumn(MultiLanguageString header)
        {
            this.AddColumn(header.ToString());
        }

        /// <summary>
        /// Adds a column with the identifier as its header text.
        /// </summary>
        public void AddColumn(string identifier)
        {
            this.Body.Columns.Add(new Column(identifier));
            this.ColumnHeader.Columns.Add(new Column(identifier));
            this.ColumnHeader.AddCaption(identifier);
            this.Invalidate();
        }

        /// <summary>
        /// Removes all columns.
        /// </summary>
        public void ClearColumns()
        {
            this.EndEdit(false);
            this.Body.Columns.Clear();
            this.ColumnHeader.Columns.Clear();
            this.ColumnHeader.ClearCaptions();
            this.Invalidate();
        }

        /// <summary>
        /// Ends an edit in progress, writing the value if commit is true.
        /// </summary>
        public void EndEdit(bool commit)
        {
            CellEditor editor = this.m_ActiveEditor;
            if (editor != null)
            {
                this.m_ActiveEditor = null;
                editor.EndEdit(commit);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Clicks a cell as the user would: row -1 is the column header, a null column the row
        /// header, row RowCount the default input row.
        /// </summary>
        public void ClickCell(int rowIndex, string columnIdentifier)
        {
            this.EndEdit(true);
            IViewData data = this.Body.GridData;
            if (rowIndex < 0)
            {
                Column header = this.ColumnHeader.Columns[columnIdentifier];
                if (header != null)
                {
                    this.ColumnHeader.OnHeaderClicked(header);
                }

                return;
            }

            if (data == null || rowIndex > data.RowCount)
            {
                return;
            }

            if (rowIndex == data.RowCount)
            {
                if (columnIdentifier == null)
                {
                    this.RowHeader.SelectionManager.SelectByUser(new[] { RowHeaderColumnIdentifier }, DefaultRowIdentifier);
                }
                else if (this.Body.GridLayout.DefaultInputRow)
                {
                    data.CommitDefaultInputRow();
                    this.Invalidate();
                }

                return;
            }

            object row = data.RowFromIndex(rowIndex);
            Column column = columnIdentifier == null ? null : this.Body.Columns[columnIdentifier];
            if (column == null)
            {
                this.RowHeader.SelectionManager.SelectByUser(new[] { RowHeaderColumnIdentifier }, row);
                return;
            }

            if (column.Painter is ButtonCellPainter)
            {
                this.Body.OnButtonClicked(row, column.Identifier);
            }
            else if (column.Painter is CheckBoxCellPainter)
            {
                ObjectAttribute attribute = this.Attribute(row, column.Identifier);
                if (attribute != null && attribute.PropertyAdapter != null && !attribute.PropertyAdapter.ReadOnly)
                {
                    attribute.PropertyAdapter.PropertyValue = !true.Equals(attribute.PropertyAdapter.PropertyValue);
                }
            }

            this.Body.SelectionManager.SelectByUser(AreaDescription.AllColumns, row);
            this.Invalidate();
        }

        /// <summary>
        /// Opens the column's editor on a cell; returns the editor control, or null.
        /// </summary>
        public Control BeginEdit(int rowIndex, string columnIdentifier)
        {
            this.EndEdit(true);
            IViewData data = this.Body.GridData;
            Column column = this.Body.Columns[columnIdentifier];
            if (data == null || column == null || column.Editor == null || rowIndex < 0 || rowIndex >= data.RowCount)
            {
                return null;
            }

            object row = data.RowFromIndex(rowIndex);
            ObjectAttribute attribute = this.Attribute(row, columnIdentifier);
            if (attribute == null || attribute.PropertyAdapter == null)
            {
                return null;
            }

            Control control = column.Editor.BeginEdit(attribute, new Cell(column), new EditContext(this.CellBounds(rowIndex, column), this));
            this.m_ActiveEditor = column.Editor;
            control.KeyDown += this.OnEditorKeyDown;
            this.Controls.Add(control);
            control.Focus();
            return control;
        }

        /// <summary>
        /// Clicks a row's expander: shows its child rows, or hides them.
        /// </summary>
        public void ClickExpander(int rowIndex)
        {
            this.EndEdit(true);
            IViewData data = this.Body.GridData;
            if (data == null || rowIndex < 0 || rowIndex >= data.RowCount)
            {
                return;
            }

            object row = data.RowFromIndex(rowIndex);
            ExpanderState state = data.GetExpanderState(row);
            if (state == ExpanderState.Collapsed)
            {
                data.ExpandRow(row);
            }
            else if (state == ExpanderState.Expanded)
            {
                data.CollapseRow(row);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Asks for the tooltip of a cell (a null column is the row header) and returns its text.
        /// </summary>
        public string RequestToolTip(int rowIndex, string columnIdentifier)
        {
            IViewData data = this.Body.GridData;
            if (data == null || rowIndex < 0 || rowIndex >= data.RowCount)
            {
                return null;
            }

            ToolTipMessageEventArgs args = new ToolTipMessageEventArgs(data.RowFromIndex(rowIndex), columnIdentifier ?? RowHeaderColumnIdentifier);
            this.ToolTipMessage?.Invoke(this, args);
            return args.Text;
        }

        /// <summary>
        /// Raised when the mouse rests on a cell, to ask for its tooltip text.
        /// </summary>
        public event EventHandler<ToolTipMessageEventArgs> ToolTipMessage;

        /// <summary>
        /// Asks the element clicked (row -1 the column header, a null column the row header) to
        /// fill a context menu, and returns it.
        /// </summary>
        public GridContextMenu RequestContextMenu(int rowIndex, string columnIdentifier)
        {
            this.EndEdit(true);
            GridContextMenu menu = new GridContextMenu();
            IViewData data = this.Body.GridData;
            object row = data != null && rowIndex >= 0 && rowIndex < data.RowCount ? data.RowFromIndex(rowIndex) : null;
            if (rowIndex < 0)
            {
                this.ColumnHeader.OnContextMenuRequested(new GridContextMenuEventArgs(menu, null, columnIdentifier));
            }
            else if (columnIdentifier == null)
            {
                if (row != null)
                {
                    this.RowHeader.OnContextMenuRequested(new GridContextMenuEventArgs(menu, row, RowHeaderColumnIdentifier));
                }
            }
            else
            {
                this.Body.OnContextMenuRequested(new GridContextMenuEventArgs(menu, row, columnIdentifier));
            }

            return menu;
        }

        /// <summary>
        /// Begins to drag the selected rows (or the row, if it is not selected); returns the data
        /// to drag, or null if the drag is refused.
        /// </summary>
        public IDataObject BeginDragRows(int rowIndex)
        {
            IViewData data = this.Body.GridData;
            if (!this.AllowDrag || data == null || rowIndex < 0 || rowIndex >= data.RowCount)
            {
                return null;
            }

            object row = data.RowFromIndex(rowIndex);
            object[] rows = new[] { this.Body.SelectionManager, this.RowHeader.SelectionManager }
                .SelectMany(manager => manager.Selection.SelectionAreaList.Cast<AreaDescription>())
                .SelectMany(area => area.RowIdentifiers)
                .Distinct()
                .ToArray();
            BeginDragEventArgs args = new BeginDragEventArgs(new DataObject(), rows.Contains(row) ? rows : new[] { row });
            this.Body.OnBeginDrag(args);
            return args.DataObject;
        }

        /// <summary>
        /// Tells that something is dragged over a cell; the handlers set the effect in the arguments.
        /// </summary>
        public void DragOverCell(DragEventArgs e, int rowIndex, string columnIdentifier)
        {
            this.Body.OnDragOverCell(new GridDragEventArgs(e, this.RowOrNull(rowIndex), columnIdentifier));
        }

        /// <summary>
        /// Drops on a cell.
        /// </summary>
        public void DropOnCell(DragEventArgs e, int rowIndex, string columnIdentifier)
        {
            this.Body.OnDropOnCell(new GridDragEventArgs(e, this.RowOrNull(rowIndex), columnIdentifier));
            this.Invalidate();
        }

        /// <summary>
        /// Sets a column as wide as its painter finds its widest cell needs.
        /// </summary>
        public void FitColumnWidth(string columnIdentifier)
        {
            IViewData data = this.Body.GridData;
            Column column = this.Body.Columns[columnIdentifier];
            if (data == null || column == null || column.Painter == null)
            {
                return;
            }

            int width = -1;
            for (int i = 0; i < data.RowCount; i++)
            {
                object row = data.RowFromIndex(i);
                width = Math.Max(width, column.Painter.MeasureOptimumWidth(this.Value(row, columnIdentifier), new Cell(column), this) + this.IndentOf(row, column));
            }

            if (width > 0)
            {
                column.Width = width;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The text the column's painter draws in a cell (as a copy of the cell gives it), or null.
        /// </summary>
        public string GetDisplayText(int rowIndex, string columnIdentifier)
        {
            IViewData data = this.Body.GridData;
            Column column = this.Body.Columns[columnIdentifier];
            if (data == null || column == null || column.Painter == null || rowIndex < 0 || rowIndex >= data.RowCount)
            {
                return null;
            }

            object row = data.RowFromIndex(rowIndex);
            using (Bitmap bitmap = new Bitmap(Math.Max(1, column.Width), s_RowHeight))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                column.Painter.Paint(graphics, new Rectangle(0, 0, bitmap.Width, bitmap.Height), this.Value(row, columnIdentifier), new Cell(column), this);
            }

            return column.Painter.DrawnText;
        }

        /// <summary>
        /// The error state a cell shows, or null.
        /// </summary>
        public Siemens.Automation.Basics.DataBinding.IErrorInfo GetCellError(int rowIndex, string columnIdentifier)
        {
            ObjectAttribute attribute = this.Attribute(this.RowOrNull(rowIndex), columnIdentifier);
            return attribute != null ? attribute.ErrorInfo : null;
        }

        internal void ClearSelections()
        {
            this.Body.SelectionManager.SetSelection(new Selection(new AreaDescription[0]));
            this.RowHeader.SelectionManager.SetSelection(new Selection(new AreaDescription[0]));
            this.ColumnHeader.SelectionManager.SetSelection(new Selection(new AreaDescription[0]));
        }

        /// <inheritdoc/>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            int x = this.RowHeaderWidth;
            foreach (Column column in this.Body.Columns)
            {
                Column header = this.ColumnHeader.Columns[column.Identifier];
                if (this.ColumnHeader.ColumnHeaderVisible && header != null)
                {
                    Rectangle bounds = new Rectangle(x, 0, column.Width, s_RowHeight);
                    graphics.FillRectangle(SystemBrushes.Control, bounds);
                    string arrow = header.SortOrder == ColumnSortOrder.Ascending ? " \u25B2" : header.SortOrder == ColumnSortOrder.Descending ? " \u25BC" : string.Empty;
                    header.Painter.Paint(graphics, bounds, column.Identifier + arrow, new Cell(header), this);
                    graphics.DrawRectangle(SystemPens.ControlDark, bounds);
                }

                x += column.Width;
            }

            IViewData data = this.Body.GridData;
            int count = data == null ? 0 : data.RowCount;
            for (int i = 0; i < count; i++)
            {
                object row = data.RowFromIndex(i);
                bool selected = this.Body.SelectionManager.Selection.ContainsRow(row) || this.RowHeader.SelectionManager.Selection.ContainsRow(row);
                this.PaintRowHeader(graphics, i, string.Empty);
                foreach (Column column in this.Body.Columns)
                {
                    Rectangle bounds = this.CellBounds(i, column);
                    if (selected)
                    {
                        graphics.FillRectangle(Brushes.LightSteelBlue, bounds);
                    }

                    int indent = this.IndentOf(row, column);
                    if (indent > 0)
                    {
                        this.PaintExpander(graphics, bounds, indent, data.GetExpanderState(row));
                    }

                    if (column.Painter != null)
                    {
                        Rectangle textBounds = new Rectangle(bounds.Left + indent, bounds.Top, Math.Max(0, bounds.Width - indent), bounds.Height);
                        column.Painter.Paint(graphics, textBounds, this.Value(row, column.Identifier), new Cell(column), this);
                    }

                    ObjectAttribute attribute = this.Attribute(row, column.Identifier);
                    bool error = attribute != null && attribute.ErrorInfo != null && attribute.ErrorInfo.ErrorState == Siemens.Automation.Basics.DataBinding.ErrorState.Error;
                    graphics.DrawRectangle(error ? Pens.Red : SystemPens.ControlLight, bounds);
                }
            }

            if (this.Body.GridLayout.DefaultInputRow)
            {
                this.PaintRowHeader(graphics, count, "*");
                foreach (Column column in this.Body.Columns)
                {
                    Rectangle bounds = this.CellBounds(count, column);
                    this.m_FramePainter.Paint(graphics, bounds, column.ShowTextinDefaultInputRow ? column.TextinDefaultInputRowCell : null, new Cell(column), this);
                    graphics.DrawRectangle(SystemPens.ControlLight, bounds);
                }
            }

            if (this.GridLayout.GridBorder)
            {
                graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
            this.m_MouseDownAt = e.Location;
            this.m_MouseDownRow = -1;
            int rowIndex;
            string columnIdentifier;
            Column edge = this.ColumnEdgeAt(e.Location);
            if (e.Button == MouseButtons.Left && edge != null)
            {
                this.m_ResizedColumn = edge;
            }
            else if (!this.HitTest(e.Location, out rowIndex, out columnIdentifier))
            {
                return;
            }
            else if (e.Button == MouseButtons.Right)
            {
                GridContextMenu menu = this.RequestContextMenu(rowIndex, columnIdentifier);
                if (menu.Items.Count > 0)
                {
                    menu.Show(this, e.Location);
                }
            }
            else if (rowIndex >= 0 && columnIdentifier != null && this.OnExpander(e.Location, rowIndex, columnIdentifier))
            {
                this.ClickExpander(rowIndex);
            }
            else
            {
                this.ClickCell(rowIndex, columnIdentifier);
                this.m_MouseDownRow = rowIndex;
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int rowIndex;
            string columnIdentifier;
            Size drag = SystemInformation.DragSize;
            if (this.m_ResizedColumn != null)
            {
                this.m_ResizedColumn.Width = Math.Max(2 * s_ResizeMargin, e.X - this.ColumnLeft(this.m_ResizedColumn));
                this.Invalidate();
            }
            else if (e.Button == MouseButtons.Left && this.m_MouseDownRow >= 0
                && (Math.Abs(e.X - this.m_MouseDownAt.X) > drag.Width || Math.Abs(e.Y - this.m_MouseDownAt.Y) > drag.Height))
            {
                IDataObject dragged = this.BeginDragRows(this.m_MouseDownRow);
                this.m_MouseDownRow = -1;
                if (dragged != null)
                {
                    this.DoDragDrop(dragged, DragDropEffects.All);
                }
            }
            else if (e.Button == MouseButtons.None && this.HitTest(e.Location, out rowIndex, out columnIdentifier) && rowIndex + "/" + columnIdentifier != this.m_HoveredCell)
            {
                this.m_HoveredCell = rowIndex + "/" + columnIdentifier;
                this.m_ToolTip.SetToolTip(this, this.RequestToolTip(rowIndex, columnIdentifier));
            }

            this.Cursor = this.m_ResizedColumn != null || this.ColumnEdgeAt(e.Location) != null ? Cursors.VSplit : Cursors.Default;
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.m_ResizedColumn = null;
            this.m_MouseDownRow = -1;
        }

        /// <inheritdoc/>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int rowIndex;
            string columnIdentifier;
            Column edge = this.ColumnEdgeAt(e.Location);
            if (edge != null)
            {
                this.m_ResizedColumn = null;
                this.FitColumnWidth(edge.Identifier);
            }
            else if (this.HitTest(e.Location, out rowIndex, out columnIdentifier) && columnIdentifier != null && rowIndex >= 0)
            {
                this.BeginEdit(rowIndex, columnIdentifier);
            }
        }

        /// <inheritdoc/>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            int rowIndex;
            string columnIdentifier;
            this.HitTest(this.PointToClient(new Point(drgevent.X, drgevent.Y)), out rowIndex, out columnIdentifier);
            this.DragOverCell(drgevent, rowIndex, columnIdentifier);
        }

        /// <inheritdoc/>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            int rowIndex;
            string columnIdentifier;
            this.HitTest(this.PointToClient(new Point(drgevent.X, drgevent.Y)), out rowIndex, out columnIdentifier);
            this.DropOnCell(drgevent, rowIndex, columnIdentifier);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.m_ToolTip.Dispose();
            }

            base.Dispose(disposing);
        }

        private ObjectAttribute Attribute(object row, string columnIdentifier)
        {
            IViewData data = this.Body.GridData;
            ObjectAttribute attribute = data != null && row != null && columnIdentifier != null ? data.GetObjectAttribute(row, columnIdentifier) : null;
            if (attribute != null)
            {
                attribute.Owner = this;
            }

            return attribute;
        }

        private object Value(object row, string columnIdentifier)
        {
            ObjectAttribute attribute = this.Attribute(row, columnIdentifier);
            return attribute != null && attribute.PropertyAdapter != null ? attribute.PropertyAdapter.PropertyValue : null;
        }

        private object RowOrNull(int rowIndex)
        {
            IViewData data = this.Body.GridData;
            return data != null && rowIndex >= 0 && rowIndex < data.RowCount ? data.RowFromIndex(rowIndex) : null;
        }

        /// <summary>
        /// Room left of the text of a cell of the hierarchy column: the level's indent and the expander.
        /// </summary>
        private int IndentOf(object row, Column column)
        {
            IViewData data = this.Body.GridData;
            return data != null && row != null && column.Identifier == data.HierarchyColumn ? (data.HierarchyLevel(row) + 1) * s_Indent : 0;
        }

        private bool OnExpander(Point location, int rowIndex, string columnIdentifier)
        {
            Column column = this.Body.Columns[columnIdentifier];
            int indent = this.IndentOf(this.RowOrNull(rowIndex), column);
            int left = this.ColumnLeft(column) + indent - s_Indent;
            return indent > 0 && location.X >= left && location.X < left + s_Indent;
        }

        private void PaintExpander(Graphics graphics, Rectangle bounds, int indent, ExpanderState state)
        {
            if (state == ExpanderState.None)
            {
                return;
            }

            Rectangle box = new Rectangle(bounds.Left + indent - s_Indent + 2, bounds.Top + ((bounds.Height - 9) / 2), 9, 9);
            graphics.FillRectangle(SystemBrushes.Window, box);
            graphics.DrawRectangle(SystemPens.ControlDarkDark, box);
            graphics.DrawLine(SystemPens.ControlText, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
            if (state == ExpanderState.Collapsed)
            {
                graphics.DrawLine(SystemPens.ControlText, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
            }
        }

        /// <summary>
        /// The resizable column whose right edge in the header lies at the location, or null.
        /// </summary>
        private Column ColumnEdgeAt(Point location)
        {
            if (location.Y >= this.HeaderHeight)
            {
                return null;
            }

            foreach (Column column in this.Body.Columns)
            {
                Column header = this.ColumnHeader.Columns[column.Identifier];
                int right = this.ColumnLeft(column) + column.Width;
                if (header != null && header.AllowResize && Math.Abs(location.X - right) <= s_ResizeMargin)
                {
                    return column;
                }
            }

            return null;
        }

        private int ColumnLeft(Column column)
        {
            return this.CellBounds(0, column).Left;
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                this.EndEdit(e.KeyCode == Keys.Enter);
                this.Focus();
            }
        }

        private bool HitTest(Point location, out int rowIndex, out string columnIdentifier)
        {
            rowIndex = location.Y < this.HeaderHeight ? -1 : (location.Y - this.HeaderHeight) / s_RowHeight;
            columnIdentifier = null;
            if (location.X < this.RowHeaderWidth)
            {
                return rowIndex >= 0;
            }

            int x = this.RowHeaderWidth;
            foreach (Column column in this.Body.Columns)
            {
                if (location.X < x + column.Width)
                {
                    columnIdentifier = column.Identifier;
                    return true;
                }

                x += column.Width;
            }

            return false;
        }

        private Rectangle CellBounds(int rowIndex, Column column)
        {
            int x = this.RowHeaderWidth;
            foreach (Column other in this.Body.Columns)
            {
                if (other == column)
                {
                    break;
                }

                x += other.Width;
            }

            return new Rectangle(x, this.HeaderHeight + (rowIndex * s_RowHeight), column.Width, s_RowHeight);
        }

        private void PaintRowHeader(Graphics graphics, int rowIndex, string text)
        {
            if (this.RowHeader.RowHeaderVisible)
            {
                Rectangle bounds = new Rectangle(0, this.HeaderHeight + (rowIndex * s_RowHeight), s_RowHeaderWidth, s_RowHeight);
                graphics.FillRectangle(SystemBrushes.Control, bounds);
                this.m_FramePainter.Paint(graphics, bounds, text, new Cell(this.RowHeader.Columns[0]), this);
                graphics.DrawRectangle(SystemPens.ControlDark, bounds);
            }
        }

        private sealed class EditContext : IContext
        {
            private readonly Control m_Grid;

            public EditContext(Rectangle usableRectangle, Control grid)
            {
                this.UsableRectangle = usableRectangle;
                this.m_Grid = grid;
            }

            public Rectangle UsableRectangle { get; }

            public Color BackColor
            {
                get { return this.m_Grid.BackColor; }
            }

            public Color ForeColor
            {
                get { return this.m_Grid.ForeColor; }
            }

            public Font Font
            {
                get { return this.m_Grid.Font; }
            }
        }
    }

    /// <summary>
    /// The context menu a grid element fills on a right click; shown when it holds entries.
    /// </summary>
    public class GridContextMenu : ContextMenuStrip, IContextMenu
    {
    }
}
