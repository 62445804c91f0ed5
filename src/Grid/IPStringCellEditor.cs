using System;
using System.Globalization;
using System.Windows.Forms;
using Siemens.Automation.UI.Controls.Grid;
using Control = System.Windows.Forms.Control;
using TextBox = Siemens.Automation.UI.Controls.TextBox;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Welrator.HwConfiguration.Basics.Utilities.Networks;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// This class handles cell editors for IpString adapters.
    /// </summary>
    public class IpStringCellEditor : IPAddressCellEditor
    {
        /// <summary>
        /// The inner Ip string text box.
        /// </summary>
        private TextBox m_TextBox;

        /// <summary>
        /// Creates the editor control.
        /// </summary>
        /// <returns></returns>
        protected override Control CreateEditorControl()
        {
            // skip if the adapter pseudo-ip-address is invalid and read-only, similar material to get the content.
            if (ObjectAttribute != null && ObjectAttribute.PropertyAdapter != null && ObjectAttribute.PropertyAdapter.ReadOnly && !IsIpValid(ObjectAttribute.PropertyAdapter.PropertyValue))
            {
                // create new text box whether it is null or it is disposed:
                if (m_TextBox == null || m_TextBox.IsDisposed)
                {
                    // This text box is used only for a read-only cell whose value does not parse
                    // as an IP address, so the raw text can be shown where the IP editor cannot
                    // display it. It is created lazily and again after disposal.
                    m_TextBox = new TextBox();
                }
                return m_TextBox;
            }

            // Every override repeats the same condition so that create, get, value, initialize and
            // read-only handling all agree on which editor is in use. If ReadOnly or the value
            // changes between these calls, they can pick different editors.
            return base.CreateEditorControl();
        }

        protected override bool DisposeAttachedSubControls()
        {
            if (m_TextBox != null && !m_TextBox.IsDisposed)
            {
                m_TextBox.Dispose();
                // Nulling after Dispose makes CreateEditorControl build a fresh box next time.
                m_TextBox = null;
            }
            return base.DisposeAttachedSubControls();
        }

        protected override Control GetEditorControl()
        {
            // skip if the adapter pseudo-ip-address is invalid and read-only, similar material to get the content.
            if (ObjectAttribute != null && ObjectAttribute.PropertyAdapter != null && ObjectAttribute.PropertyAdapter.ReadOnly && !IsIpValid(ObjectAttribute.PropertyAdapter.PropertyValue))
            {
                if (m_TextBox != null && !m_TextBox.IsDisposed)
                {
                    return m_TextBox;
                }
                else
                {
                    // Null, rather than the base editor, tells EnableReadOnly that the text box
                    // has to be created.
                    return null;
                }
            }

            return base.GetEditorControl();
        }

        protected override object GetEditedValue()
        {
            // skip if the adapter pseudo-ip-address is invalid and read-only, similar material to get the content.
            if (ObjectAttribute != null && ObjectAttribute.PropertyAdapter != null && ObjectAttribute.PropertyAdapter.ReadOnly && !IsIpValid(ObjectAttribute.PropertyAdapter.PropertyValue))
            {
                if (m_TextBox != null && !m_TextBox.IsDisposed)
                {
                    // Returns the raw text as it stands, without going back through the type
                    // converter.
                    return m_TextBox.Text;
                }
                else
                {
                    return null;
                }
            }

            return base.GetEditedValue();
        }

        /// <summary>
        /// Initialize the editor control and InitializationArgs.
        /// </summary>
        /// <param name="initializationArgs"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        protected override bool InitializeEditorControl(InitializationEventArgs initializationArgs, IContext context)
        {
            // skip if the adapter pseudo-ip-address is invalid and read-only, similar material to get the content.
            if (ObjectAttribute != null && ObjectAttribute.PropertyAdapter != null && ObjectAttribute.PropertyAdapter.ReadOnly && !IsIpValid(ObjectAttribute.PropertyAdapter.PropertyValue))
            {
                // Returns false when initializationArgs is null, without laying anything out.
                bool retVal = false;

                // set initial content:
                if (initializationArgs != null)
                {
                    // initialize values and layout:
                    m_TextBox.ShowPromptText = false;
                    m_TextBox.ShowReplacementText = false;

                    if (ObjectAttribute != null && Adapter != null)
                    {
                        TypeConverter = Adapter.TypeConverter;
                    }
                    if (AssociatedCell.Painter != null)
                    {
                        // care about painter properties, UnitText and MultiLine:
                        if (AssociatedCell.Painter.ShowUnitText)
                        {
                            m_TextBox.UnitText = AssociatedCell.Painter.UnitText;
                        }
                        m_TextBox.ShowUnitText = AssociatedCell.Painter.ShowUnitText;

                        if (AssociatedCell.Painter.MultiLine == Enabled.True)
                        {
                            m_TextBox.Multiline = true;
                        }
                    }

                    // initialize initial content:
                    if (initializationArgs.InitialValue != null)
                    {
                        if (TypeConverter != null)
                        {
                            // The descriptor context carries the adapter so the converter can
                            // format the value for this property.
                            PETypeDescriptorContext peTypeDescriptorContext = new PETypeDescriptorContext(null, Adapter);
                            CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;

                            // to string:
                            if (TypeConverter.CanConvertTo(peTypeDescriptorContext, typeof(string)))
                            {
                                object value = initializationArgs.InitialValue;
                                // convert to string:
                                value = TypeConverter.ConvertTo(peTypeDescriptorContext, cultureInfo, value, typeof(string));

                                if (value != null)
                                {
                                    if (m_TextBox.Multiline)
                                    {
                                        m_TextBox.Text = value.ToString();
                                    }
                                    else
                                    {
                                        // remove <CR><LF> characters
                                        string text = value.ToString().Replace("\r\n", "");
                                        // A single-line box gets the text with CRLF pairs removed,
                                        // so "a\r\nb" shows as "ab"; lone CR or LF characters
                                        // stay.
                                        m_TextBox.Text = text;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // direct string cast:
                            if (m_TextBox.Multiline)
                            {
                                // This else branch runs only when InitialValue is non-null, so the
                                // null check here never picks String.Empty.
                                m_TextBox.Text = (initializationArgs.InitialValue != null) ? initializationArgs.InitialValue.ToString() : String.Empty;
                            }
                            else
                            {
                                // make sure, we do not have multiple lines:
                                string text = initializationArgs.InitialValue.ToString().Replace("\r\n", "");
                                m_TextBox.Text = text;
                            }
                        }
                    }

                    // Layout comes after the content, and its result is what this method returns.
                    retVal = InitializeTextBoxLayout(context);
                }

                return retVal;
            }

            return base.InitializeEditorControl(initializationArgs, context);
        }

        /// <summary>
        /// Initializes the editors layout.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool InitializeTextBoxLayout(IContext context)
        {
            bool rv = false;
            ICellContextData dataContext = context;

            if (dataContext != null)
            {
                // set size and location
                System.Drawing.Rectangle rect = dataContext.UsableRectangle;
                m_TextBox.Location = new System.Drawing.Point(rect.Location.X, rect.Location.Y);
                m_TextBox.Size = rect.Size;

                // set borders, backgrounds and font color and font
                m_TextBox.BorderStyle = BorderStyle.None;
                // Only a fully opaque back color is taken over; with a partly transparent one the
                // text box keeps its default.
                if (dataContext.BackColor.A == 255)
                {
                    m_TextBox.BackColor = dataContext.BackColor;
                }
                m_TextBox.ForeColor = dataContext.ForeColor;
                m_TextBox.Font = dataContext.Font;

                // set text alignment:
                CellPainter painter = AssociatedCell.Painter;
                if (painter != null)
                {
                    // text alignment:
                    switch (painter.TextAlignment)
                    {
                        // Alignment values other than these three leave TextAlign as it was.
                        case Alignment.Near: m_TextBox.TextAlign = HorizontalAlignment.Left; break;
                        case Alignment.Far: m_TextBox.TextAlign = HorizontalAlignment.Right; break;
                        case Alignment.Center: m_TextBox.TextAlign = HorizontalAlignment.Center; break;
                    }
                }

                // context menu handling:
                m_TextBox.DisplayContextMenu = DisplayContextMenu;

                rv = true;
            }

            return rv;
        }

        public override bool EnableReadOnly()
        {
            // skip if the adapter pseudo-ip-address is invalid and read-only, similar material to get the content.
            if (ObjectAttribute != null && ObjectAttribute.PropertyAdapter != null && ObjectAttribute.PropertyAdapter.ReadOnly && !IsIpValid(ObjectAttribute.PropertyAdapter.PropertyValue))
            {
                bool retVal = false;
                var control = GetEditorControl();  
                // Null from GetEditorControl means the text box does not exist yet or was
                // disposed, so it is created here before being made read-only.
                if (control == null || control.IsDisposed)
                {
                    control = CreateEditorControl();       
                }

                // process only if it is not disposed at here:
                if (control != null && !control.IsDisposed && m_TextBox != null)
                {
                    m_TextBox.ReadOnly = true;
                    retVal = true;
                }

                return retVal;
            }

            return base.EnableReadOnly();
        }

        /// <summary>
        /// Check if the ip address is valid or not.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsIpValid(object value)
        {
            if (value == null)
            {
                // Null and empty count as valid, so an empty read-only cell keeps the normal IP
                // editor.
                return true;
            }
            string ipString = value.ToString();
            if (String.IsNullOrEmpty(ipString))
            {
                return true;
            }

            IPAddressErrorCodes errorCodes;
            Siemens.Welrator.HwConfiguration.Basics.Utilities.Networks.IPAddress destAddr = IPAddressBase.ParseString<Siemens.Welrator.HwConfiguration.Basics.Utilities.Networks.IPAddress>(out errorCodes, ipString);
            // Any parse error at all sends the cell to the plain text box.
            if (errorCodes == IPAddressErrorCodes.NoError)
            {
                return true;
            }
            return false;
        }
    }
}
