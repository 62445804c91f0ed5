using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Siemens.Automation.UI.Controls.Grid;
using System.Collections;
using System;
using System.ComponentModel;
using Siemens.Welrator.HwConfiguration.Basics.Basics.Actions;
using Siemens.Automation.Basics;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
	/// <summary>
	/// Adapter for dropdown cells, whose hashtable maps internal keys to display texts; without a
	/// hashtable the column description converts between the internal and visible forms.
	/// </summary>
	public class NcmGridHashAdapter : NcmGridDelegateAdapter
	{
		private ItemHashtable m_Hashtable;

		/// <summary>
		/// Accessor for the hashtable.
		/// </summary>
		public virtual ItemHashtable Hashtable
		{
			get
			{
				return m_Hashtable;
			}
		}

		public NcmGridHashAdapter(NcmGridColumnDescription columnDesc, NcmGridItem item, PropertyValueGetDelegate getter, PropertyValueSetDelegate setter)
			: base(columnDesc, item, getter, setter)
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other"></param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public NcmGridHashAdapter(NcmGridHashAdapter other)
			: base(other)
		{
			// The hashtable reference is shared with the source, not copied, so a clone and its
			// source see the same entries.
			this.m_Hashtable = other.m_Hashtable;
		}

		/// <summary>
		/// Own access function to the Hashtables where used internally. Shall NOT be used from out side because they are as references without a copy inside.
		/// </summary>
		/// <param name="hashtable">Hashtable to be set and may be displayed in the GUI.</param>
		/// <param name="refresh">Shall the Grid be refreshed?</param>
		public void ReplaceHashtable(ItemHashtable hashtable, bool refresh)
		{
			m_Hashtable = hashtable;
			// Replacing the hashtable changes the dropdown list, so the cell is refreshed as a
			// browseable or read-only change.
			if (refresh) Refresh(PropertyChangedReason.BrowseableOrReadonlyChanged, true);
		}

		public override object PropertyValue
		{
			get
			{
				object convertObject = Getter(Item);
				if (Hashtable != null)
				{
					System.Collections.Hashtable standardValuesCollection = Hashtable;
					for (IDictionaryEnumerator iEnumerator = standardValuesCollection.GetEnumerator(); iEnumerator.MoveNext();)
					{
						// The key lookup is a linear scan comparing the getter result with each
						// key; when no key matches, the raw internal value (or null) is shown.
						if (Equals(convertObject, iEnumerator.Key))
						{
							convertObject = iEnumerator.Value;
							break;
						}
					}
				}
				else
				{
					convertObject = ColumnDesc.ToVisible(convertObject);
				}
				return convertObject;
			}

			set
			{
				if (Hashtable == null)
				{
					// With a hashtable the value is stored as it comes, on the expectation that
					// the dropdown converter has already turned it into a key.
					base.PropertyValue = ColumnDesc.ToIntern(value);
				}
				else
				{
					base.PropertyValue = value;
				}
			}
		}

		public override TypeConverter TypeConverter
		{
			get
			{
				if (Hashtable != null)
				{
					// A new converter is built on each read, so it always reflects the current
					// hashtable and the sort flags of the column.
					return new SecGridHashTypeConverter(Hashtable, ColumnDesc.SortDropDownNumerical,
						ColumnDesc.SortDropDownByHashtableOrder);
				}
				return ColumnDesc.Converter;
			}
		}


		#region ICloneable Members

		/// <summary>
		/// Create an exact clone of this instance.
		/// </summary>
		/// <returns>Returns a new instance.</returns>
		public override NcmGridPropertyAdapter Clone()
		{
			return new NcmGridHashAdapter(this);
		}

		#endregion

		#region ColumnHashTypeConverter
		/// <summary>
		/// Type converter can convert a key object to a MultiLanguageString and vice versa. Sort in Grid drop down lists (GetStandardValues) etc.
		/// </summary>
		/// <remarks>
		/// Key/Value of a Hashtable is converted to a textual representation of the Key object
		/// via a type converter that uses the Value object as display text.
		/// </remarks>
		internal class ColumnHashTypeConverter : TypeConverter
		{
			readonly ItemHashtable m_Hashtable;
			readonly bool m_SortNumerical;

			public ColumnHashTypeConverter(ItemHashtable hashtable, bool sortNumerical)
			{
				this.m_Hashtable = hashtable;
				this.m_SortNumerical = sortNumerical;
			}

			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				if (sourceType == typeof(MultiLanguageString))
					return true;
				else
					return base.CanConvertFrom(context, sourceType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
			{
				MultiLanguageString mlsValue = value as MultiLanguageString;
				if (mlsValue != null)
					return mlsValue.ToString();
				else
					return base.ConvertFrom(context, culture, value);
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			/// <summary>
			/// Only the keys go into the list, as MultiLanguageString; keys of any other type are
			/// skipped.
			/// </summary>
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				List<MultiLanguageString> collection = new List<MultiLanguageString>();
				System.Collections.Hashtable standardValuesCollection = m_Hashtable;
				for (IDictionaryEnumerator iEnumerator = standardValuesCollection.GetEnumerator(); iEnumerator.MoveNext(); )
				{
					MultiLanguageString key = iEnumerator.Key as MultiLanguageString;
					if (key == null)
					{
						string asString = iEnumerator.Key as string;
						if (asString == null) continue;
						key = new MultiLanguageString(asString);
					}
					collection.Add(key);
				}

				if (m_SortNumerical)
				{
					collection.Sort((a, b) =>
					{
						int aInt, bInt;
						if (int.TryParse(a.ToString(), out aInt) &&
							int.TryParse(b.ToString(), out bInt))
						{
							// The sort uses the difference of the two numbers; a pair where either
							// text is not an int compares as equal, so mixed lists keep no defined
							// order.
							return aInt - bInt;
						}
						return 0;
					});
				}
				else
				{
					collection.Sort((a, b) => String.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));
				}
				return new StandardValuesCollection(collection);
			}
		}
		#endregion ColumnHashTypeConverter

		/// <summary>
		/// TypeConverter derived class for hashtable, which shows only visible grid rows
		/// </summary>
		/// <remarks>
		/// Type converter can convert a key object to a NamedValue and vice versa. Sort in Grid drop down lists (GetStandardValues) etc.
		/// </remarks>
		internal class SecGridHashTypeConverter : TypeConverter
		{
			private ItemHashtable m_Hashtable;
			private bool m_SortNumerical;
			private bool m_SortByHashtableOrder;

			public SecGridHashTypeConverter(ItemHashtable hashtable)
			{
				this.m_Hashtable = hashtable;
				this.m_SortNumerical = false;
				this.m_SortByHashtableOrder = false;
			}

			public SecGridHashTypeConverter(ItemHashtable hashtable, bool sortNumerical)
			{
				this.m_Hashtable = hashtable;
				this.m_SortNumerical = sortNumerical;
				this.m_SortByHashtableOrder = false;
			}

			public SecGridHashTypeConverter(ItemHashtable hashtable, bool sortNumerical, bool sortByHashtableOrder)
			{
				this.m_Hashtable = hashtable;
				this.m_SortNumerical = sortNumerical;
				this.m_SortByHashtableOrder = sortByHashtableOrder;
			}

			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				// only NamedValue class is allowed for conversion to custom value (old count/display pairs for example should not work)
				if (sourceType == typeof(NamedValue))
				{
					return true;
				}
				// if string is used this is the display text - problematic if text changed because the type converter handle the ConvertFrom on its own and don't know the actual context!
				if (sourceType == typeof(string))
				{
					return true;
				}
				// primarily used in cell editor when opening a property grid with a type converter for combobox/drop down lists
				if (sourceType == typeof(MultiLanguageString))
				{
					return true;
				}
				return false;
			}

			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
			{
				// NamedValue convert to custom value
				NamedValue namedValue = value as NamedValue;
				if (namedValue != null)
				{
					// A NamedValue already carries the internal key, so no lookup is needed.
					return namedValue.Value;
				}
				// display text (string or MultiLanguageString) is used - search for custom value
				if (value is string || value is MultiLanguageString)
				{
					System.Collections.Hashtable standardValuesCollection = m_Hashtable;
					for (IDictionaryEnumerator iEnumerator = standardValuesCollection.GetEnumerator(); iEnumerator.MoveNext(); )
					{
						if (iEnumerator.Value is MultiLanguageString || iEnumerator.Value is string)
						{
							// Display text is matched by Equals on the stored value, so a string
							// and a MultiLanguageString with the same text may not match each
							// other; no match gives null.
							if (iEnumerator.Value.Equals(value))
							{
								return iEnumerator.Key;
							}
						}
					}
				}
				return null;
			}

			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if (destinationType == typeof(NamedValue))
				{
					return true;
				}
				if (destinationType == typeof(string))
				{
					return true;
				}
				if (destinationType == typeof(MultiLanguageString) && CanConvertToMultiLanguageString(context))
				{
					return true;
				}
				return false;
			}

			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
			{
				NamedValue namedValue = value as NamedValue;
				string stringValue = value as string;
				MultiLanguageString mlsValue = value as MultiLanguageString;

				if (destinationType == typeof(NamedValue))
				{
					// NamedValue -> NamedValue
					if (namedValue != null)
					{
						return namedValue;
					}
					// display text (string or MultiLanguageString) is used - search for custom value
					if (stringValue != null || mlsValue != null)
					{
						// The name of the returned NamedValue is always a MultiLanguageString,
						// even when the input was a plain string.
						if (mlsValue == null) mlsValue = new MultiLanguageString(stringValue);
						System.Collections.Hashtable standardValuesCollection = m_Hashtable;
						for (IDictionaryEnumerator iEnumerator = standardValuesCollection.GetEnumerator(); iEnumerator.MoveNext(); )
						{
							if (iEnumerator.Value is MultiLanguageString || iEnumerator.Value is string)
							{
								if (iEnumerator.Value.Equals(value))
								{
									return new NamedValue(mlsValue, iEnumerator.Key);
								}
							}
						}
					}
					// custom value is used - column expect a NamedValue for custom value, cell editor may not accept input /
					// columns descriptor 'Converter' does not have a cell editor for this custom value, displayed value of visible row will be empty!
					else
					{
						return null;
					}
				}
				else if (destinationType == typeof(string))
				{
					// NamedValue -> Display text
					if (namedValue != null)
					{
						return namedValue.ToString();
					}
					// display text (string or MultiLanguageString) used - return it, to keep input text and visible display text equal! (not used 1st time, 2nd call by the first ConvertTo (GetStandardValues))
					if (stringValue != null || mlsValue != null)
					{
						return value.ToString();
					}
					// custom value is used - display text is used
					else
					{
						// Any other value is taken as an internal key and turned into its display
						// text, or an empty string when the key is unknown.
						if (value != null && m_Hashtable.ContainsKey(value))
						{
							return m_Hashtable[value]?.ToString();
						}
						return string.Empty;
					}
				}
				else if (destinationType == typeof(MultiLanguageString))
				{
					// NamedValue -> MultiLanguageString
					if (namedValue != null)
					{
						return namedValue.Name;
					}
					// display text (string or MultiLanguageString) used - return it, to keep input text and visible display text equal! (not used 1st time, 2nd call by the first ConvertTo (GetStandardValues))
					if (mlsValue != null)
					{
						return mlsValue;
					}
					if (stringValue != null)
					{
						return new MultiLanguageString(stringValue);
					}
					// custom value is used - display text is used
					else
					{
						if (value != null && m_Hashtable.ContainsKey(value))
						{
							return m_Hashtable[value];
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Is called by the property grid to decide if the value can be converted. (displayText to custom value is the problem!)
			/// </summary>
			/// <param name="context"></param>
			/// <param name="value">custom (NamedValue.Value) or display text (string or MultiLanguageString)</param>
			/// <returns>flag if the value can be assigned to the cell (and the property if nothing else intervene)</returns>
			public override bool IsValid(ITypeDescriptorContext context, object value)
			{
				bool valid = false;
				// only NamedValue class is allowed for conversion, anything else -> invalid
				if (value != null && value.GetType() == typeof(NamedValue))
				{
					valid = true;
				}
				// if string is used this is the display text - problematic if text changed because the type converter handle the ConvertFrom on its own and don't know the actual context!
				else if (value is string)
				{
					// search for custom value
					System.Collections.Hashtable standardValuesCollection = m_Hashtable;
					for (IDictionaryEnumerator iEnumerator = standardValuesCollection.GetEnumerator(); iEnumerator.MoveNext(); )
					{
						if (iEnumerator.Value is MultiLanguageString || iEnumerator.Value is string)
						{
							if (iEnumerator.Value.Equals(value))
							{
								return true;
							}
						}
					}
				}
				return valid;
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				List<NamedValue> namedValues = new List<NamedValue>();
				// Hashtable order is used only when numerical sort is off; when both flags are
				// set, the numerical sort wins.
				if (m_SortByHashtableOrder && !m_SortNumerical)
				{
					//namedValues is filled with:
					//NamedValues of hashtable
					//sorted with hashtable.ValueOrder (part of hashtable class, but not used very often)
					AddHashtableInValueOrderTo(namedValues);
				}
				else
				{
					//namedValues are filled with:
					//NamedValues of hashtable
					//sorted numerically by value or by display name
					System.Collections.Hashtable standardValuesCollection = m_Hashtable;
					for (IDictionaryEnumerator iEnumerator = standardValuesCollection.GetEnumerator(); iEnumerator.MoveNext(); )
					{
						MultiLanguageString value = iEnumerator.Value as MultiLanguageString;
						if (value == null)
						{
							// Entries whose display value is neither a MultiLanguageString nor a
							// string are left out of the dropdown.
							if (!(iEnumerator.Value is string)) continue;
							value = new MultiLanguageString(iEnumerator.Value as string);
						}
						Object key = iEnumerator.Key;
						namedValues.Add(new NamedValue(value, key));
					}


					if (m_SortNumerical)
					{
						namedValues.Sort((a, b) =>
							{
								int aInt, bInt;
								if (int.TryParse(a.Value.ToString(), out aInt) &&
									int.TryParse(b.Value.ToString(), out bInt))
								{
									// Numerical sorting parses the key, not the display text; for
									// example keys 2 and 10 give 2 before 10, where text order
									// would put "10" first.
									return aInt - bInt;
								}
								return 0;
							});
					}
					else
					{
						namedValues.Sort((a, b) => String.Compare(a.Name.ToString(), b.Name.ToString(), StringComparison.CurrentCulture));
					}
				}
				return new StandardValuesCollection(namedValues);
			}

			private void AddHashtableInValueOrderTo(List<NamedValue> collection)
			{
				if (collection == null)
				{
					return;
				}

				// ValueOrder fixes the sequence; values that are no longer in the table are
				// skipped.
				foreach (Object value in this.m_Hashtable.ValueOrder)
				{
					if (this.m_Hashtable.ContainsValue(value))
					{
						MultiLanguageString actualValue = value as MultiLanguageString;
						if (actualValue == null)
						{
							string sValue = value as string;
							if (sValue == null)
								continue;
							actualValue = new MultiLanguageString(sValue);
						}
						
						object key = null;

						var standardValuesCollection = m_Hashtable;
						// The key is found by a reverse scan, so when two keys share the same
						// display value, both list entries get whichever key the scan finds first.
						foreach (DictionaryEntry  iEnumerator in standardValuesCollection)
						{
							if (iEnumerator.Value.Equals(value))
							{
								key = iEnumerator.Key;
								break;
							}
						}
						if (key != null)
						{
							collection.Add(new NamedValue(actualValue, key));
						}
					}
				}
			}

			private static bool CanConvertToMultiLanguageString(ITypeDescriptorContext context)
			{
				// Without a property descriptor to check, conversion to MultiLanguageString is
				// allowed.
				if (context == null || context.PropertyDescriptor == null)
					return true;

				return context.PropertyDescriptor.PropertyType == typeof(NamedValue) ||
					context.PropertyDescriptor.PropertyType == typeof(MultiLanguageString);
			}
		}
	}
}
