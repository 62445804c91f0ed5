// Stand-in for the host's grid control: its elements (body, column header, row header), their
// columns, layouts and selection managers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Siemens.Automation.UI.Controls.Grid
{
    /// <summary>
    /// One column of a grid element.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Creates a column.
        /// </summary>
        public Column(string identifier)
        {
            this.Identifier = identifier;
            this.Width = 100;
            this.AllowResize = true;
            this.Painter = new StringCellPainter();
        }

        /// <summary>
        /// The column's identifier, its header text.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// True if a click on the header asks for sorting.
        /// </summary>
        public bool Sorting { get; set; }

        /// <summary>
        /// The sort arrow shown in the header.
        /// </summary>
        public ColumnSortOrder SortOrder { get; set; }

        /// <summary>
        /// True if the user may change the width.
        /// </summary>
        public bool AllowResize { get; set; }

        /// <summary>
        /// Paints the column's cells.
        /// </summary>
        public CellPainter Painter { get; set; }

        /// <summary>
        /// Edits the column's cells, or null.
        /// </summary>
        public CellEditor Editor { get; set; }

        /// <summary>
        /// Shows <see cref="TextinDefaultInputRowCell"/> in the default input row.
        /// </summary>
        public bool ShowTextinDefaultInputRow { get; set; }

        /// <summary>
        /// Text of this column's cell in the default input row.
        /// </summary>
        public string TextinDefaultInputRowCell { get; set; }

        /// <summary>
        /// Shows a check box in the header.
        /// </summary>
        public bool ShowCheckBoxInColumnHeader { get; set; }
    }

    /// <summary>
    /// The columns of a grid element, in order.
    /// </summary>
    public class ColumnCollection : IEnumerable<Column>
    {
        private readonly List<Column> m_Columns = new List<Column>();

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int Count
        {
            get { return this.m_Columns.Count; }
        }

        /// <summary>
        /// The column at an index.
        /// </summary>
        public Column this[int index]
        {
            get { return this.m_Columns[index]; }
        }

        /// <summary>
        /// The column with the identifier, or null.
        /// </summary>
        public Column this[string identifier]
        {
            get { return this.m_Columns.FirstOrDefault(c => c.Identifier == identifier); }
        }

        /// <inheritdoc/>
        public IEnumerator<Column> GetEnumerator()
        {
            return this.m_Columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.m_Columns.GetEnumerator();
        }

        internal void Add(Column column)
        {
            this.m_Columns.Add(column);
        }

        internal void Clear()
        {
            this.m_Columns.Clear();
        }
    }

    /// <summary>
    /// Layout switches of the grid and its body.
    /// </summary>
    public class GridLayout
    {
        private readonly Grid m_Grid;
        private bool m_DefaultInputRow;

        internal GridLayout(Grid grid)
        {
            this.m_Grid = grid;
        }

        /// <summary>
        /// Draws a border around the grid.
        /// </summary>
        public bool GridBorder { get; set; }

        /// <summary>
        /// Lets the last column fill the room left.
        /// </summary>
        public bool WholeHorizontalRoom { get; set; }

        /// <summary>
        /// Shows an empty row below the rows for entering a new one.
        /// </summary>
        public bool DefaultInputRow
        {
            get
            {
                return this.m_DefaultInputRow;
            }

            set
            {
                this.m_DefaultInputRow = value;
                this.m_Grid.Invalidate();
            }
        }
    }

    /// <summary>
    /// Keeps the selection of a grid element and tells about changes.
    /// </summary>
    public class SelectionManager
    {
        private readonly GridElement m_Element;

        internal SelectionManager(GridElement element)
        {
            this.m_Element = element;
            this.Selection = new Selection(new AreaDescription[0]);
        }

        /// <summary>
        /// Raised before a selection by the user is made; it may be refused.
        /// </summary>
        public event EventHandler<SelectEventArgs> StartSelection;

        /// <summary>
        /// Raised after a selection by the user is made.
        /// </summary>
        public event EventHandler<SelectEventArgs> Select;

        /// <summary>
        /// What may be selected.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }

        /// <summary>
        /// The current selection.
        /// </summary>
        public Selection Selection { get; private set; }

        /// <summary>
        /// Selects the given rows in the given columns (or <see cref="AreaDescription.AllColumns"/>).
        /// </summary>
        public void CreateSelection(string[] columnIdentifiers, object[] rowIdentifiers, bool makeVisible)
        {
            this.SetSelection(new Selection(new[] { new AreaDescription(this.Resolve(columnIdentifiers), rowIdentifiers) }));
        }

        /// <summary>
        /// Selects nothing.
        /// </summary>
        public void ClearSelection()
        {
            this.SetSelection(new Selection(new AreaDescription[0]));
        }

        internal void SelectByUser(string[] columnIdentifiers, object rowIdentifier)
        {
            if (this.SelectionMode == SelectionMode.None)
            {
                return;
            }

            Selection selection = new Selection(new[] { new AreaDescription(this.Resolve(columnIdentifiers), new[] { rowIdentifier }) });
            SelectEventArgs args = new SelectEventArgs(selection);
            this.StartSelection?.Invoke(this, args);
            if (!args.ContinueSelection)
            {
                return;
            }

            this.m_Element.Owner.ClearSelections();
            this.SetSelection(selection);
            this.Select?.Invoke(this, new SelectEventArgs(selection));
        }

        internal void SetSelection(Selection selection)
        {
            this.Selection = selection;
            if (this.m_Element is GridBody)
            {
                // Whole rows selected in the body are row selections: the row header holds them too.
                int columns = this.m_Element.Columns.Count;
                this.m_Element.Owner.RowHeader.SelectionManager.Selection = new Selection(
                    selection.SelectionAreaList.Cast<AreaDescription>().Where(area => columns > 0 && area.ColumnIdentifiers.Length == columns));
            }

            this.m_Element.Owner.Invalidate();
        }

        private string[] Resolve(string[] columnIdentifiers)
        {
            return ReferenceEquals(columnIdentifiers, AreaDescription.AllColumns)
                ? this.m_Element.Columns.Select(c => c.Identifier).ToArray()
                : columnIdentifiers;
        }
    }

    /// <summary>
    /// A part of the grid with columns and a selection.
    /// </summary>
    public abstract class GridElement : IGridElementAccess
    {
        internal GridElement(Grid owner)
        {
            this.Owner = owner;
            this.Columns = new ColumnCollection();
            this.SelectionManager = new SelectionManager(this);
        }

        /// <summary>
        /// The element's columns.
        /// </summary>
        public ColumnCollection Columns { get; }

        /// <summary>
        /// The element's selection.
        /// </summary>
        public SelectionManager SelectionManager { get; }

        internal Grid Owner { get; }

        /// <summary>
        /// Raised on a right click, to fill the context menu.
        /// </summary>
        public event EventHandler<GridContextMenuEventArgs> ContextMenuRequested;

        internal void OnContextMenuRequested(GridContextMenuEventArgs e)
        {
            this.ContextMenuRequested?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The cells of the grid.
    /// </summary>
    public class GridBody : GridElement, IGridEdit
    {
        internal GridBody(Grid owner)
            : base(owner)
        {
            this.GridLayout = new GridLayout(owner);
        }

        /// <inheritdoc/>
        public event EventHandler<EditorEventArgs> ButtonClicked;

        /// <summary>
        /// The data behind the rows.
        /// </summary>
        public IViewData GridData { get; set; }

        /// <summary>
        /// Layout of the body.
        /// </summary>
        public GridLayout GridLayout { get; }

        /// <summary>
        /// Raised when rows begin to be dragged; setting the data object to null refuses the drag.
        /// </summary>
        public event EventHandler<BeginDragEventArgs> BeginDrag;

        /// <summary>
        /// Raised while something is dragged over a cell; handlers set the effect.
        /// </summary>
        public event EventHandler<GridDragEventArgs> DragOverCell;

        /// <summary>
        /// Raised when something is dropped on a cell.
        /// </summary>
        public event EventHandler<GridDragEventArgs> DropOnCell;

        internal void OnButtonClicked(object rowIdentifier, string columnIdentifier)
        {
            this.ButtonClicked?.Invoke(this, new EditorEventArgs(rowIdentifier));
        }

        internal void OnBeginDrag(BeginDragEventArgs e)
        {
            this.BeginDrag?.Invoke(this, e);
        }

        internal void OnDragOverCell(GridDragEventArgs e)
        {
            this.DragOverCell?.Invoke(this, e);
        }

        internal void OnDropOnCell(GridDragEventArgs e)
        {
            this.DropOnCell?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The header above the columns.
    /// </summary>
    public class GridColumnHeader : GridElement
    {
        private readonly Dictionary<string, CaptionItem> m_Captions = new Dictionary<string, CaptionItem>();

        internal GridColumnHeader(Grid owner)
            : base(owner)
        {
            this.ColumnHeaderVisible = true;
            this.CaptionItems = new CaptionItemCollection(this.m_Captions);
        }

        /// <summary>
        /// Raised when a sortable header is clicked.
        /// </summary>
        public event EventHandler<SortEventArgs> SortRequested;

        /// <summary>
        /// Raised when a header's check box is clicked.
        /// </summary>
        public event ColumnHeaderCheckBoxCheckedHandler ColumnHeaderCheckBoxClick;

        /// <summary>
        /// Shows the header.
        /// </summary>
        public bool ColumnHeaderVisible { get; set; }

        /// <summary>
        /// True if header clicks ask for sorting.
        /// </summary>
        public bool Sorting { get; set; }

        /// <summary>
        /// The caption (tooltip) items by column and header row.
        /// </summary>
        public CaptionItemCollection CaptionItems { get; }

        internal void AddCaption(string identifier)
        {
            this.m_Captions[identifier] = new CaptionItem();
        }

        internal void ClearCaptions()
        {
            this.m_Captions.Clear();
        }

        internal void OnHeaderClicked(Column column)
        {
            if (column.ShowCheckBoxInColumnHeader)
            {
                this.ColumnHeaderCheckBoxClick?.Invoke(this, new ColumnHeaderCheckBoxClickEventArgs());
            }
            else if (this.Sorting && column.Sorting)
            {
                this.SortRequested?.Invoke(this, new SortEventArgs(column));
                this.Owner.Invalidate();
            }
            else
            {
                this.SelectionManager.SelectByUser(new[] { column.Identifier }, Grid.ColumnHeaderRowIdentifier);
            }
        }
    }

    /// <summary>
    /// The header left of the rows.
    /// </summary>
    public class GridRowHeader : GridElement
    {
        internal GridRowHeader(Grid owner)
            : base(owner)
        {
            this.RowHeaderVisible = true;
            this.Columns.Add(new Column(Grid.RowHeaderColumnIdentifier));
        }

        /// <summary>
        /// Shows the row header.
        /// </summary>
        public bool RowHeaderVisible { get; set; }
    }

    /// <summary>
    /// The caption items of a column header.
    /// </summary>
    public class CaptionItemCollection
    {
        private readonly Dictionary<string, CaptionItem> m_Items;

        internal CaptionItemCollection(Dictionary<string, CaptionItem> items)
        {
            this.m_Items = items;
        }

        /// <summary>
        /// The caption of a column in a header row, or null.
        /// </summary>
        public CaptionItem this[string columnIdentifier, int row]
        {
            get
            {
                CaptionItem item;
                return row == 0 && columnIdentifier != null && this.m_Items.TryGetValue(columnIdentifier, out item) ? item : null;
            }
        }
    }

    /// <summary>
    /// One caption of a column header.
    /// </summary>
    public class CaptionItem
    {
        internal CaptionItem()
        {
            this.Content = new CaptionContent();
        }

        /// <summary>
        /// The caption's content.
        /// </summary>
        public CaptionContent Content { get; }
    }

    /// <summary>
    /// Text of a caption.
    /// </summary>
    public class CaptionContent
    {
        /// <summary>
        /// The text written.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Writes the text.
        /// </summary>
        public void WriteAttribute(string text)
        {
            this.Text = text;
        }
    }
}
