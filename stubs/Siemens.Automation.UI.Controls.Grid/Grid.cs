// Stand-in for the host's grid control: a WinForms control that keeps its columns, asks its
// IViewData for the rows and cells, paints header and cell texts through each column's painter,
// and raises selection, sort, button and check-box events on mouse clicks.
using System;
using System.Drawing;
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

        private const int s_RowHeight = 22;
        private const int s_RowHeaderWidth = 24;

        private readonly CellPainter m_FramePainter = new StringCellPainter();
        private CellEditor m_ActiveEditor;

        /// <summary>
        /// Creates an empty grid.
        /// </summary>
        public Grid(IServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
            this.GridLayout = new GridLayout(this);
            this.Body = new GridBody(this);
            this.ColumnHeader = new GridColumnHeader(this);
            this.RowHeader = new GridRowHeader(this);
            this.DoubleBuffered = true;
            this.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// The services of the grid's owner.
        /// </summary>
        public IServiceProvider ServiceProvider { get; }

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
        public bool AllowDrag { get; set; }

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
                if (this.Body.GridLayout.DefaultInputRow)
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
                ObjectAttribute attribute = data.GetObjectAttribute(row, column.Identifier);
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
            ObjectAttribute attribute = data.GetObjectAttribute(row, columnIdentifier);
            if (attribute == null || attribute.PropertyAdapter == null)
            {
                return null;
            }

            Control control = column.Editor.BeginEdit(attribute, new Cell(column, row), new EditContext(this.CellBounds(rowIndex, column), this));
            this.m_ActiveEditor = column.Editor;
            control.KeyDown += this.OnEditorKeyDown;
            this.Controls.Add(control);
            control.Focus();
            return control;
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
                    header.Painter.Paint(graphics, bounds, column.Identifier + arrow, new Cell(header, null), this);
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

                    ObjectAttribute attribute = data.GetObjectAttribute(row, column.Identifier);
                    object value = attribute != null && attribute.PropertyAdapter != null ? attribute.PropertyAdapter.PropertyValue : null;
                    if (column.Painter != null)
                    {
                        column.Painter.Paint(graphics, bounds, value, new Cell(column, row), this);
                    }

                    graphics.DrawRectangle(SystemPens.ControlLight, bounds);
                }
            }

            if (this.Body.GridLayout.DefaultInputRow)
            {
                this.PaintRowHeader(graphics, count, "*");
                foreach (Column column in this.Body.Columns)
                {
                    Rectangle bounds = this.CellBounds(count, column);
                    this.m_FramePainter.Paint(graphics, bounds, column.ShowTextinDefaultInputRow ? column.TextinDefaultInputRowCell : null, new Cell(column, null), this);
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
            int rowIndex;
            string columnIdentifier;
            if (this.HitTest(e.Location, out rowIndex, out columnIdentifier))
            {
                this.ClickCell(rowIndex, columnIdentifier);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int rowIndex;
            string columnIdentifier;
            if (this.HitTest(e.Location, out rowIndex, out columnIdentifier) && columnIdentifier != null)
            {
                this.BeginEdit(rowIndex, columnIdentifier);
            }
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
                this.m_FramePainter.Paint(graphics, bounds, text, new Cell(this.RowHeader.Columns[0], null), this);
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
}
