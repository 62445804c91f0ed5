using Siemens.Automation.UI.Controls.Grid;
using System.ComponentModel;
using System.Globalization;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
	/// <summary>
	/// Grid hash dropdown edit adapter.
	/// </summary>
	public class NcmGridHashDropDownEditAdapter : NcmGridHashAdapter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NcmGridHashDropDownEditAdapter" /> class.
		/// </summary>
		/// <param name="columnDesc">Column description.</param>
		/// <param name="item">Item to be handled.</param>
		/// <param name="getter">Item getter implementation.</param>
		/// <param name="setter">Item setter implementation.</param>
		public NcmGridHashDropDownEditAdapter(NcmGridColumnDescription columnDesc, NcmGridItem item, PropertyValueGetDelegate getter, PropertyValueSetDelegate setter)
			: base(columnDesc, item, getter, setter)
		{
			// nothing else to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NcmGridHashDropDownEditAdapter" /> class
		/// by copying an existing one.
		/// </summary>
		/// <param name="other">The instance to be copied.</param>
		public NcmGridHashDropDownEditAdapter(NcmGridHashDropDownEditAdapter other)
			: base(other)
		{
			// nothing else to do
		}

		/// <summary>
		/// Gets or sets the value of the item property using the item handler's
		/// <see cref="NcmGridPropertyAdapter.Hashtable">hashtable</see>, i.e. always tries to convert
		/// the visible value using the hashtable before setting it.
		/// </summary>
		public override object PropertyValue
		{
			// Reading never goes through the hashtable; the getter's stored value is returned as
			// is.
			get
			{
				return this.Getter(this.Item);
			}

			set
			{
				// With an adapter hashtable the base setter does the conversion; otherwise the
				// column's own map is tried, and a value it cannot map is stored as typed, which
				// lets an editable drop-down keep free text.
				if (this.Hashtable != null)
				{
					// try to convert value using a hashtable
					base.PropertyValue = value;
				}
				else if (this.ColumnDesc.ToIntern(value) != null)
				{
					// try to convert value using a column's hashtable
					base.PropertyValue = this.ColumnDesc.ToIntern(value);
				}
				else
				{
					// set value directly
					this.FireStoreEvent(this.Setter, this.Item, value);
				}
			}
		}

		/// <summary>
		/// Gets the converter to be used for converting the internal value (e.g. enum value) to
		/// its visual representation (e.g. a string) and the other way around.
		/// </summary>
		public override TypeConverter TypeConverter
		{
			get
			{
				// Without an adapter hashtable the base converter is kept unchanged.
				if (this.Hashtable != null)
				{
					return new SecGridHashDropDownEditTypeConverter(this.Hashtable, ColumnDesc.SortDropDownNumerical);
				}

				return base.TypeConverter;
			}
		}

		/// <summary>
		/// Clones the complete instance.
		/// </summary>
		/// <returns>The cloned property adapter.</returns>
		public override NcmGridPropertyAdapter Clone()
		{
			return new NcmGridHashDropDownEditAdapter(this);
		}

		/// <summary>
		/// Class for hashtable conversions and validations of seetings
		/// </summary>
		internal class SecGridHashDropDownEditTypeConverter : NcmGridHashAdapter.SecGridHashTypeConverter
		{
			/// <summary>
			/// Initializes a new instance of the SecGridHashTypeConverter class
			/// is given hashtable is used for converting
			/// </summary>
			/// <param name="hashtable">hashtable used for converting</param>
			public SecGridHashDropDownEditTypeConverter(ItemHashtable hashtable)
				: base(hashtable)
			{
				// nothing else to do
			}

			/// <summary>
			/// Initializes a new instance of the SecGridHashTypeConverter class
			/// is given hashtable is used for converting
			/// </summary>
			/// <param name="hashtable">hashtable used for converting</param>
			/// <param name="sortNumerical"></param>
			public SecGridHashDropDownEditTypeConverter(ItemHashtable hashtable, bool sortNumerical)
				: base(hashtable, sortNumerical)
			{
				// nothing else to do
			}

			/// <summary>
			/// Converting internal value to visual value
			/// some additional check are added for e.g. dropdown edit box
			/// </summary>
			/// <param name="context">A ITypeDescriptorContext that provides a format context</param>
			/// <param name="culture">The System.Globalization.CultureInfo</param>
			/// <param name="value">value which has to be converted</param>
			/// <returns>converted value</returns>
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				// A null result means the text matched no hashtable entry; the typed text is then
				// passed on unchanged so an editable drop-down accepts values outside its list.
				object valueOut = base.ConvertFrom(context, culture, value);
				if (valueOut == null)
				{
					valueOut = value;
				}
				return valueOut;
			}
		}
	}
}
