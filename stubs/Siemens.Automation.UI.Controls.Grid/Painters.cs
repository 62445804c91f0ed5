// Stand-in for the host's grid control: cell painters, which draw a cell's value as text (or as
// a check box or button), and the string decorator they draw text with.
using System;
using System.Drawing;
using System.Windows.Forms;
using Siemens.Automation.Basics;

namespace Siemens.Automation.UI.Controls.Grid
{
    /// <summary>
    /// A cell of a column.
    /// </summary>
    public class Cell
    {
        internal Cell(Column column)
        {
            this.Column = column;
        }

        /// <summary>
        /// The cell's column.
        /// </summary>
        public Column Column { get; }

        /// <summary>
        /// The column's painter.
        /// </summary>
        public CellPainter Painter
        {
            get { return this.Column.Painter; }
        }

        /// <summary>
        /// The column's editor.
        /// </summary>
        public CellEditor Editor
        {
            get { return this.Column.Editor; }
        }
    }

    /// <summary>
    /// Draws a cell. The grid sets the cell, its value and bounds, then calls DrawCenterArea.
    /// </summary>
    public class CellPainter
    {
        private const int s_Margin = 3;

        /// <summary>
        /// Creates a painter that shows the center area.
        /// </summary>
        public CellPainter()
        {
            this.ShowCenterArea = true;
        }

        /// <summary>
        /// The grid the painter draws in.
        /// </summary>
        public Control AssociatedGrid { get; private set; }

        /// <summary>
        /// The cell being drawn.
        /// </summary>
        public Cell AssociatedCell { get; private set; }

        /// <summary>
        /// The value being drawn.
        /// </summary>
        public object PainterCellData { get; private set; }

        /// <summary>
        /// The font of the grid.
        /// </summary>
        public Font Font
        {
            get { return this.AssociatedGrid != null ? this.AssociatedGrid.Font : Control.DefaultFont; }
        }

        /// <summary>
        /// Draws the value area.
        /// </summary>
        public bool ShowCenterArea { get; set; }

        /// <summary>
        /// True if the drawn text did not fit and a tip should show it.
        /// </summary>
        public bool CellTip { get; set; }

        /// <summary>
        /// Shows the unit text after the value.
        /// </summary>
        public bool ShowUnitText { get; set; }

        /// <summary>
        /// The unit text.
        /// </summary>
        public MultiLanguageString UnitText { get; set; }

        /// <summary>
        /// Wraps long text.
        /// </summary>
        public Enabled MultiLine { get; set; }

        /// <summary>
        /// Horizontal alignment of the text.
        /// </summary>
        public Alignment TextAlignment { get; set; }

        internal Graphics Graphics { get; private set; }

        internal Rectangle Bounds { get; private set; }

        /// <summary>
        /// The width the value needs: here the margins, plus the unit text if shown.
        /// </summary>
        protected virtual int OptimumCellWidth
        {
            get
            {
                int width = 2 * s_Margin;
                if (this.ShowUnitText && this.UnitText != null && this.AssociatedGrid != null)
                {
                    using (Graphics graphics = this.AssociatedGrid.CreateGraphics())
                    {
                        width += this.MeasureDisplayStringWidth(graphics, " " + this.UnitText, this.Font);
                    }
                }

                return width;
            }
        }

        /// <summary>
        /// Width of a text in pixels.
        /// </summary>
        protected int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
        {
            return (int)Math.Ceiling(graphics.MeasureString(text, font).Width);
        }

        /// <summary>
        /// Draws the value as text.
        /// </summary>
        protected virtual void DrawCenterArea()
        {
            if (this.ShowCenterArea)
            {
                string text = this.PainterCellData == null ? string.Empty : this.PainterCellData.ToString();
                if (this.ShowUnitText && this.UnitText != null)
                {
                    text += " " + this.UnitText;
                }

                StringDecorator decorator = DecoratorFactory.Instance.CreateStringDecorator(this, text);
                decorator.DrawOperation();
                this.CellTip = decorator.ShowCellTip;
            }
        }

        /// <summary>
        /// The text the last paint drew, or null.
        /// </summary>
        internal string DrawnText { get; set; }

        internal void Paint(Graphics graphics, Rectangle bounds, object value, Cell cell, Control grid)
        {
            this.Graphics = graphics;
            this.Bounds = bounds;
            this.PainterCellData = value;
            this.AssociatedCell = cell;
            this.AssociatedGrid = grid;
            this.DrawnText = null;
            this.DrawCenterArea();
        }

        internal int MeasureOptimumWidth(object value, Cell cell, Control grid)
        {
            this.PainterCellData = value;
            this.AssociatedCell = cell;
            this.AssociatedGrid = grid;
            return this.OptimumCellWidth;
        }
    }

    /// <summary>
    /// Draws one line of text into a painter's cell.
    /// </summary>
    public class StringDecorator
    {
        private readonly CellPainter m_Painter;
        private readonly string m_Text;

        internal StringDecorator(CellPainter painter, string text)
        {
            this.m_Painter = painter;
            this.m_Text = text;
        }

        /// <summary>
        /// True after drawing if the text did not fit.
        /// </summary>
        public bool ShowCellTip { get; private set; }

        /// <summary>
        /// Draws the text.
        /// </summary>
        public void DrawOperation()
        {
            Rectangle bounds = Rectangle.Inflate(this.m_Painter.Bounds, -3, 0);
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
            if (this.m_Painter.TextAlignment == Alignment.Center)
            {
                flags |= TextFormatFlags.HorizontalCenter;
            }
            else if (this.m_Painter.TextAlignment == Alignment.Far)
            {
                flags |= TextFormatFlags.Right;
            }

            TextRenderer.DrawText(this.m_Painter.Graphics, this.m_Text, this.m_Painter.Font, bounds, SystemColors.WindowText, flags);
            this.m_Painter.DrawnText = this.m_Text;
            this.ShowCellTip = TextRenderer.MeasureText(this.m_Text, this.m_Painter.Font).Width > bounds.Width;
        }
    }

    /// <summary>
    /// Creates decorators.
    /// </summary>
    public class DecoratorFactory
    {
        /// <summary>
        /// The factory.
        /// </summary>
        public static DecoratorFactory Instance { get; } = new DecoratorFactory();

        /// <summary>
        /// A decorator drawing the text into the painter's cell.
        /// </summary>
        public StringDecorator CreateStringDecorator(CellPainter painter, string text)
        {
            return new StringDecorator(painter, text);
        }
    }

    /// <summary>
    /// Draws text.
    /// </summary>
    public class StringCellPainter : CellPainter
    {
    }

    /// <summary>
    /// Draws the chosen entry of a drop-down and its arrow.
    /// </summary>
    public class ComboBoxCellPainter : CellPainter
    {
        /// <inheritdoc/>
        protected override void DrawCenterArea()
        {
            base.DrawCenterArea();
            Rectangle arrow = new Rectangle(this.Bounds.Right - 14, this.Bounds.Top + (this.Bounds.Height / 2) - 2, 8, 4);
            this.Graphics.FillPolygon(SystemBrushes.ControlDarkDark, new[] { new Point(arrow.Left, arrow.Top), new Point(arrow.Right, arrow.Top), new Point(arrow.Left + (arrow.Width / 2), arrow.Bottom) });
        }
    }

    /// <summary>
    /// Draws a check box for a bool or CheckState value.
    /// </summary>
    public class CheckBoxCellPainter : CellPainter
    {
        /// <inheritdoc/>
        protected override void DrawCenterArea()
        {
            ButtonState state = ButtonState.Flat;
            if (true.Equals(this.PainterCellData) || CheckState.Checked.Equals(this.PainterCellData))
            {
                state |= ButtonState.Checked;
            }

            Rectangle box = new Rectangle(this.Bounds.Left + ((this.Bounds.Width - 13) / 2), this.Bounds.Top + ((this.Bounds.Height - 13) / 2), 13, 13);
            ControlPaint.DrawCheckBox(this.Graphics, box, state);
        }
    }

    /// <summary>
    /// Draws a secret text as dots.
    /// </summary>
    public class SecuredTextCellPainter : CellPainter
    {
        /// <inheritdoc/>
        protected override void DrawCenterArea()
        {
            int length = this.PainterCellData == null ? 0 : this.PainterCellData.ToString().Length;
            DecoratorFactory.Instance.CreateStringDecorator(this, new string('*', length)).DrawOperation();
        }
    }

    /// <summary>
    /// Draws an IP address.
    /// </summary>
    public class IPAddressCellPainter : CellPainter
    {
    }

    /// <summary>
    /// Draws a MAC address.
    /// </summary>
    public class MACAddressInputCellPainter : CellPainter
    {
    }

    /// <summary>
    /// Draws a number of a spin box.
    /// </summary>
    public class SpinButtonCellPainter : CellPainter
    {
    }

    /// <summary>
    /// Draws a button with the value as its text.
    /// </summary>
    public class ButtonCellPainter : CellPainter
    {
        /// <inheritdoc/>
        protected override void DrawCenterArea()
        {
            ControlPaint.DrawButton(this.Graphics, Rectangle.Inflate(this.Bounds, -1, -1), ButtonState.Normal);
            this.TextAlignment = Alignment.Center;
            base.DrawCenterArea();
        }
    }

    /// <summary>
    /// Draws an icon or image value.
    /// </summary>
    public class ImageCellPainter : CellPainter
    {
        /// <inheritdoc/>
        protected override void DrawCenterArea()
        {
            Icon icon = this.PainterCellData as Icon;
            Image image = this.PainterCellData as Image;
            Rectangle box = new Rectangle(this.Bounds.Left + 1, this.Bounds.Top + 1, 16, 16);
            if (icon != null)
            {
                this.Graphics.DrawIcon(icon, box);
            }
            else if (image != null)
            {
                this.Graphics.DrawImage(image, box);
            }
        }
    }
}
