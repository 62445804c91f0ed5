// Stand-in for the host's grid control: cell editors, which put a WinForms control over a cell,
// fill it from the cell's property adapter and give back the edited value.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.UI.Controls.Grid
{
    /// <summary>
    /// Look of the cell an editor is placed on.
    /// </summary>
    public interface ICellContextData
    {
        /// <summary>
        /// The room for the editor.
        /// </summary>
        Rectangle UsableRectangle { get; }

        /// <summary>
        /// Background colour.
        /// </summary>
        Color BackColor { get; }

        /// <summary>
        /// Text colour.
        /// </summary>
        Color ForeColor { get; }

        /// <summary>
        /// Text font.
        /// </summary>
        Font Font { get; }
    }

    /// <summary>
    /// Context of an edit.
    /// </summary>
    public interface IContext : ICellContextData
    {
    }

    /// <summary>
    /// Arguments of the start of an edit.
    /// </summary>
    public class InitializationEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public InitializationEventArgs(object initialValue)
        {
            this.InitialValue = initialValue;
        }

        /// <summary>
        /// The value the editor starts with.
        /// </summary>
        public object InitialValue { get; }
    }

    /// <summary>
    /// Type-descriptor context of a property adapter.
    /// </summary>
    public class PETypeDescriptorContext : ITypeDescriptorContext
    {
        private readonly IPropertyAdapter m_Adapter;

        /// <summary>
        /// Creates the context.
        /// </summary>
        public PETypeDescriptorContext(object instance, IPropertyAdapter adapter)
        {
            this.Instance = instance;
            this.m_Adapter = adapter;
        }

        /// <inheritdoc/>
        public IContainer Container
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public object Instance { get; }

        /// <inheritdoc/>
        public PropertyDescriptor PropertyDescriptor
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public object GetService(Type serviceType)
        {
            return this.m_Adapter != null ? this.m_Adapter.GetService(serviceType) : null;
        }

        /// <inheritdoc/>
        public void OnComponentChanged()
        {
        }

        /// <inheritdoc/>
        public bool OnComponentChanging()
        {
            return !(this.m_Adapter != null && this.m_Adapter.ReadOnly);
        }
    }

    /// <summary>
    /// Edits a cell with a text box.
    /// </summary>
    public class CellEditor
    {
        private TextBoxBase m_Editor;

        /// <summary>
        /// The attribute of the cell being edited.
        /// </summary>
        public ObjectAttribute ObjectAttribute { get; private set; }

        /// <summary>
        /// The adapter of the cell being edited.
        /// </summary>
        public IPropertyAdapter Adapter
        {
            get { return this.ObjectAttribute != null ? this.ObjectAttribute.PropertyAdapter : null; }
        }

        /// <summary>
        /// Converts between the value and the editor's text.
        /// </summary>
        public TypeConverter TypeConverter { get; set; }

        /// <summary>
        /// The cell being edited.
        /// </summary>
        public Cell AssociatedCell { get; private set; }

        /// <summary>
        /// Shows the editor control's context menu.
        /// </summary>
        public bool DisplayContextMenu { get; set; }

        /// <summary>
        /// Makes the editor read-only.
        /// </summary>
        public virtual bool EnableReadOnly()
        {
            Control control = this.GetEditorControl() ?? this.CreateEditorControl();
            TextBoxBase box = control as TextBoxBase;
            if (box != null)
            {
                box.ReadOnly = true;
            }
            else
            {
                control.Enabled = false;
            }

            return true;
        }

        /// <summary>
        /// Creates the editor control.
        /// </summary>
        protected virtual Control CreateEditorControl()
        {
            this.m_Editor = this.NewTextBox();
            return this.m_Editor;
        }

        internal virtual TextBoxBase NewTextBox()
        {
            return new TextBox();
        }

        /// <summary>
        /// Disposes the editor control.
        /// </summary>
        protected virtual bool DisposeAttachedSubControls()
        {
            if (this.m_Editor == null)
            {
                return false;
            }

            this.m_Editor.Dispose();
            this.m_Editor = null;
            return true;
        }

        /// <summary>
        /// The editor control, or null before it is created.
        /// </summary>
        protected virtual Control GetEditorControl()
        {
            return this.m_Editor;
        }

        /// <summary>
        /// The value the user entered.
        /// </summary>
        protected virtual object GetEditedValue()
        {
            string text = this.m_Editor.Text;
            if (this.TypeConverter != null && this.TypeConverter.CanConvertFrom(typeof(string)))
            {
                return this.TypeConverter.ConvertFrom(new PETypeDescriptorContext(null, this.Adapter), CultureInfo.CurrentCulture, text);
            }

            return text;
        }

        /// <summary>
        /// Fills the editor control with the initial value and places it on the cell.
        /// </summary>
        protected virtual bool InitializeEditorControl(InitializationEventArgs initializationArgs, IContext context)
        {
            this.TypeConverter = this.Adapter != null ? this.Adapter.TypeConverter : null;
            object value = initializationArgs.InitialValue;
            if (value != null && this.TypeConverter != null && this.TypeConverter.CanConvertTo(typeof(string)))
            {
                value = this.TypeConverter.ConvertTo(new PETypeDescriptorContext(null, this.Adapter), CultureInfo.CurrentCulture, value, typeof(string));
            }

            this.m_Editor.Text = value == null ? string.Empty : value.ToString();
            this.m_Editor.Bounds = context.UsableRectangle;
            this.m_Editor.Font = context.Font;
            return true;
        }

        internal Control BeginEdit(ObjectAttribute attribute, Cell cell, IContext context)
        {
            this.ObjectAttribute = attribute;
            this.AssociatedCell = cell;
            Control control = this.GetEditorControl();
            if (control == null || control.IsDisposed)
            {
                control = this.CreateEditorControl();
            }

            this.InitializeEditorControl(new InitializationEventArgs(attribute.PropertyAdapter.PropertyValue), context);
            if (attribute.PropertyAdapter.ReadOnly)
            {
                this.EnableReadOnly();
            }

            return control;
        }

        internal void EndEdit(bool commit)
        {
            if (commit && !this.Adapter.ReadOnly)
            {
                object value = this.GetEditedValue();
                IPropertyValidateValue validator = this.Adapter.GetService(typeof(IPropertyValidateValue)) as IPropertyValidateValue;
                RolloutInfo errorInfo = new RolloutInfo(string.Empty, ErrorState.Clean);
                if (validator == null || validator.ValidateValue(value, new PETypeDescriptorContext(null, this.Adapter), CultureInfo.CurrentCulture, errorInfo))
                {
                    this.Adapter.PropertyValue = value;
                }

                this.ObjectAttribute.ErrorInfo = errorInfo;
            }

            this.DisposeAttachedSubControls();
            this.ObjectAttribute = null;
        }
    }

    /// <summary>
    /// Edits text.
    /// </summary>
    public class StringCellEditor : CellEditor
    {
    }

    /// <summary>
    /// Edits a secret text.
    /// </summary>
    public class SecuredTextCellEditor : CellEditor
    {
    }

    /// <summary>
    /// Edits an IP address.
    /// </summary>
    public class IPAddressCellEditor : CellEditor
    {
        internal override TextBoxBase NewTextBox()
        {
            return new IPAddressBox();
        }
    }

    /// <summary>
    /// The input field of an IP address.
    /// </summary>
    public class IPAddressBox : System.Windows.Forms.TextBox
    {
    }

    /// <summary>
    /// Edits a MAC address.
    /// </summary>
    public class MACAddressInputCellEditor : CellEditor
    {
    }

    /// <summary>
    /// Edits a number within a range.
    /// </summary>
    public class SpinButtonCellEditor : CellEditor
    {
        /// <summary>
        /// Smallest value.
        /// </summary>
        public decimal MinimumValue { get; set; }

        /// <summary>
        /// Largest value.
        /// </summary>
        public decimal MaximumValue { get; set; }

        /// <inheritdoc/>
        protected override object GetEditedValue()
        {
            object value = base.GetEditedValue();
            decimal number;
            if (value != null && decimal.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture, out number))
            {
                return Math.Min(this.MaximumValue, Math.Max(this.MinimumValue, number)).ToString(CultureInfo.CurrentCulture);
            }

            return value;
        }
    }

    /// <summary>
    /// Edits by choosing from the adapter's standard values.
    /// </summary>
    public class ComboBoxCellEditor : CellEditor
    {
        private ComboBox m_ComboBox;

        /// <summary>
        /// Whether free text may be typed.
        /// </summary>
        public ComboBoxStyle DropDownStyle { get; set; }

        /// <inheritdoc/>
        protected override Control CreateEditorControl()
        {
            this.m_ComboBox = new ComboBox { DropDownStyle = this.DropDownStyle };
            return this.m_ComboBox;
        }

        /// <inheritdoc/>
        protected override Control GetEditorControl()
        {
            return this.m_ComboBox;
        }

        /// <inheritdoc/>
        protected override bool DisposeAttachedSubControls()
        {
            if (this.m_ComboBox == null)
            {
                return false;
            }

            this.m_ComboBox.Dispose();
            this.m_ComboBox = null;
            return true;
        }

        /// <inheritdoc/>
        protected override bool InitializeEditorControl(InitializationEventArgs initializationArgs, IContext context)
        {
            this.TypeConverter = this.Adapter.TypeConverter;
            this.m_ComboBox.Items.Clear();
            if (this.TypeConverter != null && this.TypeConverter.GetStandardValuesSupported())
            {
                foreach (object choice in this.TypeConverter.GetStandardValues(new PETypeDescriptorContext(null, this.Adapter)))
                {
                    this.m_ComboBox.Items.Add(choice);
                }
            }

            string current = initializationArgs.InitialValue == null ? string.Empty : initializationArgs.InitialValue.ToString();
            foreach (object choice in this.m_ComboBox.Items)
            {
                if (choice.ToString() == current)
                {
                    this.m_ComboBox.SelectedItem = choice;
                }
            }

            this.m_ComboBox.Text = current;
            this.m_ComboBox.Bounds = context.UsableRectangle;
            return true;
        }

        /// <inheritdoc/>
        protected override object GetEditedValue()
        {
            object value = this.m_ComboBox.SelectedItem ?? this.m_ComboBox.Text;
            if (this.TypeConverter != null && this.TypeConverter.CanConvertFrom(value.GetType()))
            {
                return this.TypeConverter.ConvertFrom(new PETypeDescriptorContext(null, this.Adapter), CultureInfo.CurrentCulture, value);
            }

            return value;
        }
    }
}
