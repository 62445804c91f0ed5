using System;
using System.Collections.Generic;
using System.ComponentModel;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.UI.Controls.Grid;
using System.Globalization;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.PropertyContainer;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Implementation of the IPropertyAdapter interface for the NCM Grid.<br></br>
    /// PropertyWrite event can be used to intercept write operations<br></br>
    /// - to handle the write operation in a special way e.g. in case of an enum attribute (Edit, Start, Stop,...)<br></br>
    /// - to implement a sanity checking for a special attribute type (also known as conditional settings)
    /// </summary>
    public class NcmGridPropertyAdapter : IPropertyAdapter, IServiceProvider
    {
        /// <summary>
        /// The local read-only flag. The ReadOnly getter also ORs in the item's per-member
        /// read-only state.
        /// </summary>
        private bool m_ReadOnly = false;

        /// <summary>
        /// The NcmGridItem of this NcmGridPropertyAdapter.
        /// </summary>
        protected NcmGridItem Item { get; private set; }
        /// <summary>
        /// The NcmGridColumnDescription of this NcmGridPropertyAdapter.
        /// </summary>
        protected NcmGridColumnDescription ColumnDesc { get; private set; }
        /// <summary>
        /// The Header Name of the defined Column of this NcmGridPropertyAdapter.
        /// </summary>
        protected string Header { get; private set; }
        /// <summary>
        /// Event handler for the PropertyWrite-Event. This event intercepts each write operation.
        /// </summary>
        public event System.EventHandler<NcmGridPropertySetEventArgs> PropertyWrite;
        /// <summary>
        /// Event handler for the UpdateCellProperties-Event.
        /// </summary>
        public event System.EventHandler<NcmGridConfigCellEventArgs> UpdateCellProperties;

        /// <summary>
        /// Constructor for the NcmGridPropertyAdapter.
        /// </summary>
        /// <param name="columnDesc">The column description of the column associated with this NcmGridPropertyAdapter.</param>
        /// <param name="adapterValue">The NcmGridItem that belongs to this column.</param>
        public NcmGridPropertyAdapter(NcmGridColumnDescription columnDesc, NcmGridItem adapterValue)
        {
            this.ColumnDesc = columnDesc;
            // Header stays null when no column description is given, and the per-member item
            // lookups then receive a null name.
            this.Header = null;

            if (columnDesc != null)
            {
                this.Header = columnDesc.Header;
            }

            // Item is not null-checked here, but the ReadOnly, Browsable and Enable getters
            // dereference it.
            this.Item = adapterValue;
        }

        /// <summary>
        /// Constructor for the NcmGridPropertyAdapter.
        /// </summary>
        /// <param name="other">The other NcmGridPropertyAdapter. Cannot be null.</param>
        public NcmGridPropertyAdapter(NcmGridPropertyAdapter other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.ColumnDesc = other.ColumnDesc;
            this.Header = other.Header;
            this.Item = other.Item;
            // PropertyValue, TypeConverter, TypeEditor, UnitText and event subscribers are not
            // copied, so a clone starts without them.
            this.m_ReadOnly = other.m_ReadOnly;
        }

        /// <summary>
        /// Default Property for the information if the Adapter is ReadOnly.
        /// </summary>
        public virtual bool ReadOnly
        {
            get
            {
                // Setting false does not make the cell writable if the item reports the member as
                // read-only.
                return this.m_ReadOnly || this.Item.GetMemberReadOnly(this.Header);
            }

            set
            {
                this.m_ReadOnly = value;
            }
        }

        /// <summary>
        /// Default Property for the information if the Adapter is Browsable.
        /// </summary>
        public virtual bool Browsable
        {
            get { return this.Item.GetMemberBrowsable(this.Header); }
        }

        /// <summary>
        /// Default Property for the information if the Adapter is Enabled.
        /// </summary>
        public virtual bool Enable
        {
            get { return this.Item.GetMemberEnable(this.Header); }
        }

        /// <summary>
        /// Default Property for the PropertyName.
        /// </summary>
        public string PropertyName
        {
            get { return this.Header; }
        }

        /// <summary>
        /// Default Property for the PropertyOwner.
        /// </summary>
        public object PropertyOwner
        {
            get { return this; }
        }

        /// <summary>
        /// Default Property for the PropertyType.
        /// </summary>
        public System.Type PropertyType
        {
            // Throws NullReferenceException if the adapter was built without a column description.
            get { return this.ColumnDesc.Type; }
        }

        /// <summary>
        /// Default Property for the PropertyValue.
        /// </summary>
        public virtual object PropertyValue { get; set; }

        /// <summary>
        /// Default Property for the TypeConverter.
        /// </summary>
        public virtual TypeConverter TypeConverter { get; set; }

        /// <summary>
        /// Default Property for the TypeEditor.
        /// </summary>
        public virtual object TypeEditor { get; set; }

        /// <summary>
        /// Default Property for the UnitText.
        /// </summary>
        public virtual MultiLanguageString UnitText { get; set; }

        /// <summary>
        /// This function is called when a service is needed. It checks, if the searched services are available.
        /// Available services are: the adapter itself and a unit text provider if a UnitText is set.
        /// </summary>
        /// <param name="serviceType">The search object.</param>
        /// <returns>Service instance, or <c>null</c> if not supported.</returns>
        public virtual object GetService(System.Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // Any interface or base type this adapter implements is served by the adapter itself.
            // This is how IPropertyValidateValue reaches a derived adapter in ReValidate.
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (this.UnitText != null && (serviceType == typeof(IUnitTextServiceProvider)))
            {
                // A new provider is created on each call, wrapping the current UnitText.
                return new UnitTextServiceProvider(this.UnitText);
            }

            return null;
        }

        /// <summary>
        /// Revalidates the value.
        /// </summary>
        public void ReValidate()
        {
            var value = this.PropertyValue;
            // Starts clean, so without a validation service the refresh below clears any earlier
            // error state.
            RolloutInfo errorInfo = new RolloutInfo(string.Empty, ErrorState.Clean);

            var validateService = (IPropertyValidateValue)this.GetService(typeof(IPropertyValidateValue));
            if (validateService != null)
            {
                // create short lived context for validation code
                var context = new PETypeDescriptorContext(null, this);

                // validate new value
                validateService.ValidateValue(value, context, CultureInfo.CurrentUICulture, errorInfo);
            }

            // Two notifications are sent in order. The first carries the validation result with a
            // visual update; the second reports ChangedByCommand without one.
            this.Refresh(PropertyChangedReason.AdapterChanged | PropertyChangedReason.AdapterValueChanged
                          | PropertyChangedReason.ChangedByOwner, true, errorInfo);
            this.Refresh(PropertyChangedReason.ChangedByCommand, false);
        }

        /// <summary>
        /// Event handler for the PropertyAdapterUpdate-Event.
        /// </summary>
        public event EventHandler<Siemens.Automation.Basics.DataBinding.PropertyAdapterUpdateEventArgs> PropertyChanged;


        /// <summary>
        /// Clones this instance for a new Item.<br></br>
        /// This is just a convinient method to clone this instance and set or replace the owner item in the result.<br></br>
        /// Changing the owner just after the cloning is inefficient. Use this method instead.
        /// </summary>
        /// <param name="item">The new owner for the clone.</param>
        /// <returns></returns>
        public NcmGridPropertyAdapter CloneFor(NcmGridItem item)
        {
            // The virtual Clone lets derived adapters copy their own state. Only the owner item is
            // swapped afterwards, with no refresh.
            NcmGridPropertyAdapter clone = Clone();
            clone.Item = item;

            return clone;
        }

        /// <summary>
        /// Method for changing the owner of an instance of this property adapter.
        /// </summary>
        /// <param name="item">The new owner of the property adapter.</param>
        /// <param name="silent">If true, no refresh call is performed after changing the owner.</param>
        public void ChangeOwner(NcmGridItem item, bool silent)
        {
            this.Item = item;

            if (!silent)
            {
                this.Refresh(PropertyChangedReason.ChangedByOwner, false);
            }
        }

        /// <summary>
        /// Refresh the contents of the GUI depending on the PropertChangedReason.
        /// </summary>
        /// <param name="reason">A mask describing the reason(s) for the change</param>
        /// <param name="updateVisualProperties">The update visual properties.</param>
        /// <param name="errorInfo">The error information corresponding to the reason.</param>
        public virtual void Refresh(PropertyChangedReason reason, bool updateVisualProperties, IErrorInfo errorInfo)
        {
            if (this.PropertyChanged != null)
            {
                // Both visual-update flags of the event args take the same value.
                this.PropertyChanged(
                    this,
                    new PropertyAdapterUpdateEventArgs(
                        errorInfo,
                        reason,
                        updateVisualProperties,
                        updateVisualProperties));
            }
        }

        /// <summary>
        /// Refresh the contents of the GUI depending on the PropertChangedReason.
        /// </summary>
        /// <param name="reason">A mask describing the reason(s) for the change</param>
        /// <param name="updateVisualProperties">The update visual properties.</param>
        public virtual void Refresh(PropertyChangedReason reason, bool updateVisualProperties)
        {
            this.Refresh(reason, updateVisualProperties, new RolloutInfo(string.Empty, ErrorState.Clean));
        }

        /// <summary>
        /// This method is used for setting the value without executing any command.
        /// </summary>
        /// <param name="value">The new value to set.</param>
        public virtual void SetValueWithoutCommand(object value)
        {
        }

        /// <summary>
        /// This method is called to initialize the conditional settings.
        /// </summary>
        public virtual void InitConditionalSettings()
        {
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public virtual NcmGridPropertyAdapter Clone()
        {
            return new NcmGridPropertyAdapter(this);
        }

        /// <summary>
        /// Fires a store event.
        /// </summary>
        /// <param name="method">Callback method</param>
        /// <param name="item">Corresponding NcmGridItem</param>
        /// <param name="value">Value to set</param>
        protected void FireStoreEvent(PropertyValueSetDelegate method, NcmGridItem item, object value)
        {
            // Without PropertyWrite subscribers the write is dropped and no notification is
            // raised.
            if (PropertyWrite != null)
            {
                NcmGridPropertySetEventArgs args = new NcmGridPropertySetEventArgs(method, item, value);
                PropertyWrite(this, args);

                // A change notification goes out only when a handler marked the write both Handled
                // and Written.
                if (args.Handled && args.Written)
                {
                    if (PropertyChanged != null)
                    {
                        var propertyAdapterArgs = new PropertyAdapterUpdateEventArgs(true, false);
                        propertyAdapterArgs.PropertyChangedReason = PropertyChangedReason.ChangedByCommand;
                        PropertyChanged(this, propertyAdapterArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the appearance of the GUI element for a property (like the background color).
        /// </summary>
        /// <param name="settings">A list of the settings, that should be updated</param>
        protected void ConfigureCell(List<NcmGridSetting> settings)
        {
            // Without subscribers the settings are discarded.
            if (UpdateCellProperties != null)
            {
                var configArgs = new NcmGridConfigCellEventArgs(settings);
                UpdateCellProperties(this, configArgs);
            }
        }

        /// <summary>
        /// Serves UnitText as a fixed text whatever the context or culture passed in.
        /// </summary>
        internal class UnitTextServiceProvider : IUnitTextServiceProvider
        {
            private MultiLanguageString m_UnitText;

            public UnitTextServiceProvider(MultiLanguageString unitText)
            {
                this.m_UnitText = unitText;
            }

            public object GetUnitText(ITypeDescriptorContext typdeDescriptorContext, CultureInfo cultureInfo)
            {
                return this.m_UnitText;
            }

            public bool IsUnitAvailable(ITypeDescriptorContext typdeDescriptorContext)
            {
                return this.m_UnitText != null;
            }
        }
    }
}
