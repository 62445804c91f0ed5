using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Siemens.Automation.UI.Controls.Grid;
using System.Drawing;
using Siemens.Automation.Basics;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    using Grid = Siemens.Automation.UI.Controls.Grid.Grid;

    /// <summary>
    /// description of one coulmn
    /// </summary>
	public class NcmGridColumnDescription
    {
        private ItemElementType m_CellType;
        private Type m_StdType;
		/// <summary>
		/// Visible-to-intern map for drop-down entries; m_ComboHashBackwards holds the reverse and
		/// both are created together in AddListItem.
		/// </summary>
		private ItemHashtable m_ComboHash;
		private ItemHashtable m_ComboHashBackwards;
        /// <summary>
        /// Maps a cell value to the list of settings added for it by AddConditionalSetting.
        /// </summary>
        private ItemHashtable m_ConditionalSettings;
        private TypeConverter m_TypeConverter;
        private List<NcmGridSetting> m_FallbackSettings;
        private bool m_WithCheckBoxInColumnHeader;
        private string m_Header;
        private string m_Caption;
        private decimal m_MinValue;
        private decimal m_MaxValue;

        /// <summary>
        /// Gets/ sets the localized caption (tooltip) for this column
        /// </summary>
        public string Caption
        {
            get
            {
                return m_Caption;
            }
            set
            {
                m_Caption = value;
            }
        }

        /// <summary>
        /// gets or sets, if combo box is format DropDownlist or DropDown
        /// </summary>
        private ComboBoxStyle BoxStyle { get; set; }

        /// <summary>
        /// Gets/ sets the default width of this column
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Sets or Gets the Header of this column.
        /// <para>If a valid MultiLanguageString is assigned to the 
        /// <see cref="MultiLanguageHeader"/> Property it will be used like this, else the plain
        /// uncultured string in this property is used.</para>
        /// </summary>
        public string Header
        {
            get
            {
                // Caches the multi-language text the first time it is read; later language changes
                // are not picked up here, unlike UsedHeader.
                if (this.m_Header == null && this.MultiLanguageHeader != null)
                {
                    this.m_Header = this.MultiLanguageHeader.ToString();
                }

                return this.m_Header;
            }

            set
            {
                this.m_Header = value;
            }
        }

        /// <summary>
        /// Gets/ sets the localized column header for this column
        /// </summary>
        public MultiLanguageString MultiLanguageHeader { get; set; }

        /// <summary>
        /// Gets the header that is used to initialize the column.
        /// </summary>
        public string UsedHeader
        {
            get
            {
                if (this.MultiLanguageHeader != null)
                {
                    return this.MultiLanguageHeader.ToString();
                }

                return this.m_Header;
            }
        }

        /// <summary>
        /// Gets the cell style of this column
        /// </summary>
        public ItemElementType CellStyle
        {
            get { return m_CellType; }
        }

        /// <summary>
        /// Gets the type of entries in this column
        /// </summary>
        public Type Type
        {
            get { return m_StdType; }
        }

        /// <summary>
        /// Provides the converter that can handle conversion between this columns type and string representation
        /// </summary>
        public TypeConverter Converter
        {
            get
            {
                // A new converter is built on every read while a combo map exists, so it reflects
                // entries added since; only the type-based converter is cached.
                if (this.m_ComboHash != null)
                {
                    return new NcmGridHashAdapter.ColumnHashTypeConverter(this.m_ComboHash, SortDropDownNumerical);
                }
                if (m_TypeConverter == null)
                {
                    m_TypeConverter = TypeDescriptor.GetConverter(m_StdType);
                }
                return this.m_TypeConverter;
            }
        }

        /// <summary>
        /// Returns or sets the value if the column is sortable.
        /// </summary>
        public bool Sortable { get; set; }

        /// <summary>
        /// Gets or sets the method to be used to sort the view rows contents
        /// </summary>
		public Comparison<NcmGridItem> CompareMethod { get; set; }

        /// <summary>
        /// Occurs, when checkbox in column header was clicked
        /// </summary>
        public event ColumnHeaderCheckBoxCheckedHandler ColumnHeaderCheckboxClickEvent;

        /// <summary>
        /// Provides the inner cellpainter if the column header
        /// </summary>
        public CellPainter HeaderCellPainter { get; private set; }

        /// <summary>
        /// Gets or sets the text to be displayed in a normal row when the container is in Edit mode
        /// </summary>
        public string DefaultRowText { get; set; }

        /// <summary>
        /// Returns or sets the value if the column can be resized.
        /// </summary>
        public bool IsResizable { get; set; }

        /// <summary>
        /// Gets or sets the delegate used to retrieve the tool tip with the technical descriptions
        /// for each item in the table.
        /// </summary>
        public ProvideTooltipDelegate ProvideTooltip { get; set; }

        /// <summary>
        /// gets or sets, if the dropdownentries have to be sorted numerical or alphabetical
        /// </summary>
        public bool SortDropDownNumerical { get; set; }

        /// <summary>
        /// gets or sets, if the dropdownentries have to be sorted by their hashtable order or standard way  
        /// </summary>
        public bool SortDropDownByHashtableOrder { get; set; }

        /// <summary>
        /// Initializes a new instance of the NcmGridColumnDescription class
        /// Type is set to an empty value
        /// </summary>
		public NcmGridColumnDescription()
		{
			// BoxStyle defaults to DropDownList, so ToIntern and ToVisible map strictly until
			// SetStyleDropDownEdit is called.
			this.m_CellType = ItemElementType.IETunset;
			this.m_ComboHash = null;
			this.m_ComboHashBackwards = null;
			this.BoxStyle = ComboBoxStyle.DropDownList;
			this.Width = 100;
			this.Sortable = false;
			this.CompareMethod = null;
			this.DefaultRowText = null;
			this.IsResizable = true;
			this.ProvideTooltip = null;
			m_Header = null;
			this.SortDropDownNumerical = false;
			this.SortDropDownByHashtableOrder = false;
		}

        /// <summary>
        /// Initializes a new instance of the NcmGridColumnDescription class as a copy of the given description
        /// </summary>
        /// <param name="desc">Description to copy</param>
		public NcmGridColumnDescription(NcmGridColumnDescription desc)
		{
			if (desc == null)
			{
				throw new ArgumentNullException("desc");
			}

            // The copy does not take conditional or fallback settings, sorting flags, min and max
            // values, captions or the multi-language header.
            this.m_CellType = desc.m_CellType;
            this.m_StdType = desc.m_StdType;
            this.Width = desc.Width;
            this.Header = desc.Header;

			if (desc.m_ComboHash != null)
			{
				// The maps are cloned so that FlushList or AddListItem on the copy leave the
				// source's entries untouched.
				this.m_ComboHash = desc.m_ComboHash.Clone() as ItemHashtable;
			}
			else
			{
				this.m_ComboHash = null;
			}
			if (desc.m_ComboHashBackwards != null)
			{
				this.m_ComboHashBackwards = desc.m_ComboHashBackwards.Clone() as ItemHashtable;
			}
			else
			{
				this.m_ComboHashBackwards = null;
			}
			this.BoxStyle = desc.BoxStyle;
			this.ProvideTooltip = desc.ProvideTooltip;
        }
        
        /// <summary>
        /// Configure the grid for this column
        /// </summary>
        /// <param name="targetGrid">Grid to Configure</param>
        public virtual void ConfigGrid(Grid targetGrid)
        {
            if (targetGrid == null)
            {
                throw new ArgumentNullException("targetGrid");
            }

            Column columnBody;
            Column columnHeader;
            if (this.MultiLanguageHeader != null)
            {
                targetGrid.AddColumn(this.MultiLanguageHeader);
                string header = this.MultiLanguageHeader.ToString();
                // Columns are looked up by the resolved header text, so two columns with the same
                // header text would resolve to the same column.
                columnBody = ((IGridElementAccess)targetGrid.Body).Columns[header];
                columnHeader = ((IGridElementAccess)targetGrid.ColumnHeader).Columns[header];
            }
            else
            {
                GridDebug.Assert(this.m_Header != null, "No header configured in grid column");
                targetGrid.AddColumn(this.m_Header);
                columnBody = ((IGridElementAccess)targetGrid.Body).Columns[this.m_Header];
                columnHeader = ((IGridElementAccess)targetGrid.ColumnHeader).Columns[this.m_Header];
            }

            // If the grid has no column under that name, nothing more is configured.
            if (columnBody == null || columnHeader == null)
            {
                return;
            }

            // Configure if this is a default row field
            if (this.DefaultRowText != null)
            {
                columnBody.ShowTextinDefaultInputRow = true;
                columnBody.TextinDefaultInputRowCell = this.DefaultRowText;
            }

            columnBody.Width = this.Width;
            columnBody.Sorting = this.Sortable;
            columnHeader.Sorting = this.Sortable;
            columnHeader.AllowResize = this.IsResizable;

            // Attach type specific cell painter and edit to column
            this.HeaderCellPainter = columnHeader.Painter;
            switch (this.m_CellType)
            {
                case ItemElementType.IETComboBox:
                    columnBody.Painter = new ComboBoxCellPainter();
                    columnBody.Editor = new ComboBoxCellEditor();
                    ((ComboBoxCellEditor)columnBody.Editor).DropDownStyle = this.BoxStyle;
                    break;

                case ItemElementType.IETCheckBox:
                    columnBody.Painter = new CheckBoxCellPainter();
                    columnBody.Editor = null;
                    if (this.m_WithCheckBoxInColumnHeader)
                    {
                        columnHeader.ShowCheckBoxInColumnHeader = true;
                        // The handler is added each time ConfigGrid runs for a checkbox column
                        // with a header checkbox.
                        targetGrid.ColumnHeader.ColumnHeaderCheckBoxClick += new ColumnHeaderCheckBoxCheckedHandler(ColumnHeaderCheckBoxClick);
                    }
                    break;

                case ItemElementType.IETCidr:
                    columnBody.Painter = new CidrAndRangeIPAddressCellPainter();
                    columnBody.Editor = new StringCellEditor();
                    break;

                case ItemElementType.IETstring:
                    columnBody.Painter = new StringCellPainter();
                    columnBody.Editor = new StringCellEditor();
                    break;

                case ItemElementType.IETPassword:
                    columnBody.Painter = new SecuredTextCellPainter();
                    columnBody.Editor = new SecuredTextCellEditor();
                    break;

                case ItemElementType.IETip:
                case ItemElementType.IETmask:
                    columnBody.Painter = new IPAddressCellPainter();
                    columnBody.Editor = new IPAddressCellEditor();
                    break;
                case ItemElementType.IETmac:
                    columnBody.Painter = new MACAddressInputCellPainter();
                    columnBody.Editor = new MACAddressInputCellEditor();
                    break;
                case ItemElementType.IETButton:
                    columnBody.Painter = new ButtonCellPainter();
                    columnBody.Editor = null;
                    break;
                // Icon columns always end up 18 wide, fixed in size and unsorted, overriding
                // Width, IsResizable and Sortable set above.
                case ItemElementType.IETIcon:
                    columnBody.Painter = new ImageCellPainter();
                    columnBody.Editor = null;
                    columnBody.AllowResize = false;
                    columnHeader.AllowResize = false;
                    columnBody.Width = 18;
                    columnBody.Sorting = false;
                    break;
                case ItemElementType.IETNumericUpDown:
                    columnBody.Painter = new SpinButtonCellPainter();
                    var editor = new SpinButtonCellEditor();
                    // The range comes from SetStyleNumUpDown; its defaults leave the spin box
                    // bounded only by decimal's own range.
                    editor.MinimumValue = m_MinValue;
                    editor.MaximumValue = m_MaxValue;
                    columnBody.Editor = editor;
                    break;
                case ItemElementType.IETIpString:
                    columnBody.Painter = new CidrAndRangeIPAddressCellPainter();
                    columnBody.Editor = new IpStringCellEditor();
                    break;
            }

            // Caption
            if (this.Caption != null && targetGrid.ColumnHeader != null && targetGrid.ColumnHeader.CaptionItems[this.UsedHeader, 0] != null && targetGrid.ColumnHeader.CaptionItems[this.UsedHeader, 0].Content != null)
            {
                targetGrid.ColumnHeader.CaptionItems[this.UsedHeader, 0].Content.WriteAttribute(this.Caption);
            }
        }

        /// <summary>
        /// Configure the view for this column
        /// </summary>
        /// <param name="view">View to reconfigure</param>
        public virtual void ConfigView(INcmGridViewData view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            // Attach type specific data put or show modes to column
            if (this.m_CellType == ItemElementType.IETComboBox)
            {
                // Only combo box columns pass their map to the view.
                view.AddColumn(this.Header, this.Header, this.m_ComboHash, 0);
            }
            else
            {
                view.AddColumn(this.Header, this.Header, null, 0);
            }
        }

        /// <summary>
        /// Clears the list of elements that are concrete to this column
        /// </summary>
        public void FlushList()
        {
            if (m_ComboHash != null)
            {
                m_ComboHash.Clear();
            }
            if (this.m_ComboHashBackwards != null)
            {
                this.m_ComboHashBackwards.Clear();
            }
        }

        /// <summary>
        /// Adds an element to the list of elements that are concrete to this column
        /// </summary>
        /// <param name="visible">Value that is shown in the grid</param>
        /// <param name="intern">Value that is stored in the underlying structures and may be against the convention.</param>
        public void AddListItem(object visible, object intern)
        {
            if (m_ComboHash == null)
            {
                m_ComboHash = new ItemHashtable();
                this.m_ComboHashBackwards = new ItemHashtable();
            }

            // ItemHashtable.Add is used, so adding an existing visible value, or an existing
            // non-null intern value, depends on how that table handles duplicate keys.
            m_ComboHash.Add(visible, intern);
            // A null intern value has no reverse entry, so ToVisible cannot map back to its
            // visible text.
            if (intern != null)
            {
                m_ComboHashBackwards.Add(intern, visible);
            }
        }

        /// <summary>
        /// Removes an element from list of elements that are concrete to this column
        /// </summary>
        /// <param name="visible">Value that is shown in the grid. Select item to identify the item to remove.</param>
        /// <returns>True if the item was removed, false otherwise</returns>
        public bool RemoveListItem(object visible)
        {
            if (this.m_ComboHash == null)
            {
                return false;
            }

            if (visible != null)
            {
                object intern = this.m_ComboHash[visible];
                // A visible entry mapped to null cannot be removed this way and returns false.
                if (intern == null)
                {
                    return false;
                }

                this.m_ComboHash.Remove(visible);
                this.m_ComboHashBackwards.Remove(intern);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Add a cell setting that enables us to adapt the content display characteristics (i.e. text color of a cell).
        /// </summary>
        /// <param name="setting">Setting to apply when no conditional setting matches the value.</param>
        public void AddFallbackSetting(NcmGridSetting setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            if (this.m_FallbackSettings == null)
            {
                this.m_FallbackSettings = new List<NcmGridSetting>();
            }

            this.m_FallbackSettings.Add(setting);
        }

        /// <summary>
        /// Add a cell setting that enables us to adapt the content display characteristics (i.e. text color of a cell).
        /// </summary>
        /// <param name="value">Value that setting matches.</param>
        /// <param name="setting">Setting to associate with given value.</param>
        public void AddConditionalSetting(object value, NcmGridSetting setting)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            if (this.m_ConditionalSettings == null)
            {
                this.m_ConditionalSettings = new ItemHashtable();
            }

            List<NcmGridSetting> setList;
            // Several settings can stack for the same value; they are kept in insertion order.
            if (this.m_ConditionalSettings.Contains(value))
            {
                setList = (List<NcmGridSetting>)this.m_ConditionalSettings[value];
            }
            else
            {
                setList = new List<NcmGridSetting>();
                this.m_ConditionalSettings.Add(value, setList);
            }

            setList.Add(setting);
        }

        /// <summary>
        /// Remove the cell settings
        /// </summary>
        public void RemoveConditionalSettings()
        {
            if (this.m_ConditionalSettings != null)
            {
                this.m_ConditionalSettings.Clear();
            }
        }

        /// <summary>
        /// FOR INTERNAL USE ONLY: Get the cell settings for the given value
        /// </summary>
        /// <param name="value">Value of cell</param>
        /// <returns>List of settings that apply for this value</returns>
        public List<NcmGridSetting> GetConditionalSettings(object value)
        {
            // With no conditional entry for the value, the fallback list is returned; this is null
            // when no fallback was ever added.
            if (this.m_ConditionalSettings == null)
            {
                return this.m_FallbackSettings;
            }
            if (!this.m_ConditionalSettings.Contains(value))
            {
                return this.m_FallbackSettings;
            }

            return this.m_ConditionalSettings[value] as List<NcmGridSetting>;
        }

        /// <summary>
        /// Translates from displayed value to stored value using the description of this column
        /// </summary>
        /// <param name="visible">Value to translate</param>
        /// <returns>Translation result</returns>
        public object ToIntern(object visible)
        {
            // For an editable drop-down, null or a value missing from the map passes through
            // unchanged, e.g. typed "abc" stays "abc"; for a list-only drop-down an unknown value
            // maps to null.
            if (BoxStyle == System.Windows.Forms.ComboBoxStyle.DropDown)
            {
                if (visible == null || (m_ComboHash != null && !m_ComboHash.ContainsKey(visible)))
                {
                    return visible;
                }
            }
            if (this.m_ComboHash != null)
            {
                return this.m_ComboHash[visible];
            }
            // Null means no map exists; the adapter then stores the value directly.
            return null;
        }

        /// <summary>
        /// Translates from stored value to displayed value using the description of this column
        /// </summary>
        /// <param name="intern">Value to translate</param>
        /// <returns>Translation result</returns>
        public object ToVisible(object intern)
        {
            // Mirrors ToIntern: for an editable drop-down, unknown stored values are shown as they
            // are.
            if (BoxStyle == System.Windows.Forms.ComboBoxStyle.DropDown)
            {
                if (intern == null || (this.m_ComboHashBackwards != null && !this.m_ComboHashBackwards.ContainsKey(intern)))
                {
                    return intern;
                }
            }
            
            if (this.m_ComboHashBackwards != null && intern != null)
            {
                return this.m_ComboHashBackwards[intern];
            }

            return null;
        }

        /// <summary>
        /// Make a copy
        /// </summary>
        /// <returns>The cloned column description</returns>
        public virtual NcmGridColumnDescription Copy()
        {
            return new NcmGridColumnDescription(this);
        }

        /// <summary>
        /// Set this column to show strings
        /// </summary>
        public void SetStyleString()
        {
            this.m_CellType = ItemElementType.IETstring;
            this.m_StdType = typeof(string);
            // Clearing m_ComboHash leaves m_ComboHashBackwards in place, so ToVisible may still
            // map values after the style changes.
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Set this column to show passwords in auto hide mode and display warning symbol
        /// </summary>
        public void SetStylePassword()
        {
            this.m_CellType = ItemElementType.IETPassword;
            this.m_StdType = typeof(System.Security.SecureString);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Set this column to show CIDR notation of IP addresses.
        /// </summary>
        public void SetStyleCidr()
        {
            this.m_CellType = ItemElementType.IETCidr;
            this.m_StdType = typeof(string);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Set this column to show IP-addresses
        /// </summary>
        public void SetStyleIP()
        {
            this.m_CellType = ItemElementType.IETip;
            this.m_StdType = typeof(string);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Set this column to show IP-addresses (CIDR and range notation) only
        /// </summary>
        public void SetStyleIpString()
        {
            this.m_CellType = ItemElementType.IETIpString;
            this.m_StdType = typeof(string);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Set this column to show MAC-addresses
        /// </summary>
        public void SetStyleMAC()
        {
            this.m_CellType = ItemElementType.IETmac;
            this.m_StdType = typeof(string);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Sets the column style to subnet mask.
        /// </summary>
        public void SetStyleSubnetMask()
        {
            this.m_CellType = ItemElementType.IETmask;
            this.m_StdType = typeof(string);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// Set this column to show bool type
        /// </summary>
        public void SetStyleCheckbox(bool withCheckState = false, bool withCheckBoxInColumnHeader = false)
        {
            this.m_CellType = ItemElementType.IETCheckBox;
            // CheckState lets the cell carry an indeterminate state in addition to true and false.
            this.m_StdType = withCheckState ? typeof(System.Windows.Forms.CheckState) : typeof(bool);
            this.m_ComboHash = null;
            this.m_WithCheckBoxInColumnHeader = withCheckBoxInColumnHeader;
        }

        /// <summary>
        /// Set this column to show strings as an editable combo box
        /// </summary>
        public void SetStyleDropDownEdit()
        {
            // BoxStyle must be set here, since SetStyleDropDown leaves it untouched; that also
            // means a later plain SetStyleDropDown call does not reset it to DropDownList.
            this.BoxStyle = ComboBoxStyle.DropDown;
            this.SetStyleDropDown();
        }

        /// <summary>
        /// Set this column to show strings as a combo box
        /// </summary>
        public void SetStyleDropDown()
        {
            // Existing list items are kept, unlike the other styles that clear the combo map.
            this.m_CellType = ItemElementType.IETComboBox;
            this.m_StdType = typeof(string);
        }

        /// <summary>
        /// Set this column to show a string as button
        /// </summary>
        public void SetStyleButton()
        {
            this.m_CellType = ItemElementType.IETButton;
            this.m_StdType = typeof(string);
        }

        /// <summary>
        /// Set this column to show icons
        /// </summary>
        public void SetStyleIcon()
        {
            this.m_CellType = ItemElementType.IETIcon;
            this.m_StdType = typeof(Icon);
        }

        /// <summary>
        /// Set this column to show a number up down
        /// </summary>
        /// <param name="minValue">the minimum value</param>
        /// <param name="maxValue">the maximum value</param>
        public void SetStyleNumUpDown(decimal minValue = decimal.MinValue, decimal maxValue = decimal.MaxValue)
        {
            this.m_MinValue = minValue;
            this.m_MaxValue = maxValue;
            this.m_CellType = ItemElementType.IETNumericUpDown;
            this.m_StdType = typeof(string);
            this.m_ComboHash = null;
        }

        /// <summary>
        /// fires the ColumnHeaderCheckboxClickEvent event
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void ColumnHeaderCheckBoxClick(object sender, ColumnHeaderCheckBoxClickEventArgs e)
        {
            // Forwards the grid header click only when someone has subscribed.
            if (this.ColumnHeaderCheckboxClickEvent != null)
            {
                this.ColumnHeaderCheckboxClickEvent(sender, e);
            }
        }
    }
}
