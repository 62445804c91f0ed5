	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using Siemens.Automation.Basics.DataBinding;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using Siemens.Welrator.HwConfiguration.Basics.Basics.Actions;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
	/// <summary>
	/// Cell adapter whose value is read and written through delegates on the row item, with
	/// optional validation, service lookup and per-cell conditional settings.
	/// </summary>
	public class NcmGridDelegateAdapter : NcmGridPropertyAdapter
	{
		/// <summary>
		/// The delegate to get the value.
		/// </summary>
		protected PropertyValueGetDelegate Getter { get; private set; }

		/// <summary>
		/// The delegate to set the value.
		/// </summary>
		protected PropertyValueSetDelegate Setter { get; private set; }

		/// <summary>
		/// The delegate to use as custom value validator. (set if needed)
		/// </summary>
		public PropertyValidatorDelegate ValidatorDelegate { get; set; }

		/// <summary>
		/// The delegate to implement the GetService method of an adapter.(set if needed)
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Use this in NcmGrid.")]
		public GetServiceDelegate GetServiceDelegate { get; set; }

		private PropertyValueInitConditionalsDelegate m_InitConditionals;
		/// <summary>
		/// The delegate to implement the InitConditionals method of an adapter.(set if needed)
		/// </summary>
		public PropertyValueInitConditionalsDelegate InitConditionals
		{
			get { return m_InitConditionals; }
			set { m_InitConditionals = value; }
		}

		public NcmGridDelegateAdapter(NcmGridColumnDescription columnDesc, NcmGridItem item,
									  PropertyValueGetDelegate getter, PropertyValueSetDelegate setter)
			: base(columnDesc, item)
		{
			this.Getter = getter;
			this.Setter = setter;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other"></param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public NcmGridDelegateAdapter(NcmGridDelegateAdapter other)
			: base(other)
		{
			// The base copy constructor has already run with other before this check, so the
			// ArgumentNullException only comes if the base accepts a null.
			if (other == null)
				throw new ArgumentNullException("other");
			this.Getter = other.Getter;
			this.Setter = other.Setter;
			this.GetServiceDelegate = other.GetServiceDelegate;
			this.ValidatorDelegate = other.ValidatorDelegate;
			this.InitConditionals = other.InitConditionals;
		}

		public override Object PropertyValue
		{
			get
			{
				// Getter is called without a null check; an adapter built with a null getter
				// throws here.
				Object value = this.Getter(this.Item);
				return value;
			}

			set
			{
				// The write goes through FireStoreEvent with the setter and item instead of
				// calling Setter directly.
				FireStoreEvent(this.Setter, this.Item, value);
			}
		}

		public override object GetService(Type serviceType)
		{
			// A service returned by the custom delegate takes precedence; a null result falls
			// through to the validator and then to the base lookup.
			if (this.GetServiceDelegate != null)
			{
				object service = this.GetServiceDelegate(serviceType);
				if (service != null)
				{
					return service;
				}
			}

			if (this.ValidatorDelegate != null)
			{
				if (serviceType == typeof(IPropertyValidateValue))
				{
					// A new validator is created on each request, so it always uses the current
					// ValidatorDelegate and Item.
					return new DelegatedValidator(this.ValidatorDelegate, Item);
				}
			}
			return base.GetService(serviceType);
		}


		/// <summary>
		/// Apply IsReadOnly and Browseable always from delegate
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public override void InitConditionalSettings()
		{
			if (m_InitConditionals != null)
			{
				List<NcmGridSetting> list = null;
				// Cell settings are applied only when the delegate returns true and hands back a
				// non-null list.
				if (m_InitConditionals(this.Item, ref list))
				{
					if (list != null)
					{
						ConfigureCell(list);
					}
				}
			}
		}


		#region ICloneable Members

		/// <summary>
		/// Create an exact clone of this instance.
		/// </summary>
		/// <returns>Returns a new instance.</returns>
		public override NcmGridPropertyAdapter Clone()
		{
			return new NcmGridDelegateAdapter(this);
		}

		#endregion

		internal class DelegatedValidator : IPropertyValidateValue
		{
			private PropertyValidatorDelegate m_Validator;
			private NcmGridItem m_Item;

			public DelegatedValidator(PropertyValidatorDelegate validator, NcmGridItem item)
			{
				m_Validator = validator;
				m_Item = item;
			}

			#region IPropertyValidateValue Member

			public bool ValidateValue(Object inputValue, ITypeDescriptorContext typeContext, CultureInfo cultureInfo, IErrorInfo errorInfo)
			{
				if (errorInfo != null)
				{
					// The error info is reset before the delegate runs, so a validator that
					// reports nothing leaves NoError rather than an older error.
					errorInfo.ErrorState = ErrorState.NoError;
					errorInfo.ErrorDescription = string.Empty;
				}
				return m_Validator(inputValue, typeContext, cultureInfo, errorInfo, m_Item);
			}

			#endregion
		}
	}
}
