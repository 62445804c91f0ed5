// Stand-in for the host's data-binding contracts between a grid cell and the object behind it.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Siemens.Automation.Basics.DataBinding
{
    /// <summary>
    /// Error state of a bound value.
    /// </summary>
    public enum ErrorState
    {
        NoError,
        Clean,
        Error
    }

    /// <summary>
    /// Carries a validation result.
    /// </summary>
    public interface IErrorInfo
    {
        /// <summary>
        /// The state the validation left.
        /// </summary>
        ErrorState ErrorState { get; set; }

        /// <summary>
        /// Text telling what is wrong.
        /// </summary>
        string ErrorDescription { get; set; }
    }

    /// <summary>
    /// A plain validation result.
    /// </summary>
    public class RolloutInfo : IErrorInfo
    {
        /// <summary>
        /// Creates a result with the given text and state.
        /// </summary>
        public RolloutInfo(string description, ErrorState state)
        {
            this.ErrorDescription = description;
            this.ErrorState = state;
        }

        /// <inheritdoc/>
        public ErrorState ErrorState { get; set; }

        /// <inheritdoc/>
        public string ErrorDescription { get; set; }
    }

    /// <summary>
    /// Validates a value before it is written to the adapter.
    /// </summary>
    public interface IPropertyValidateValue
    {
        /// <summary>
        /// Returns true if the value is valid; fills the error info otherwise.
        /// </summary>
        bool ValidateValue(object inputValue, ITypeDescriptorContext typeContext, CultureInfo cultureInfo, IErrorInfo errorInfo);
    }

    /// <summary>
    /// Gives the unit text shown beside a value.
    /// </summary>
    public interface IUnitTextServiceProvider
    {
    }

    /// <summary>
    /// Tells the grid that a bound value or its state changed.
    /// </summary>
    public class PropertyAdapterUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments with a validation result.
        /// </summary>
        public PropertyAdapterUpdateEventArgs(IErrorInfo errorInfo, PropertyChangedReason reason, bool updateVisualProperties, bool updateValue)
        {
            this.ErrorInfo = errorInfo;
            this.PropertyChangedReason = reason;
            this.UpdateVisualProperties = updateVisualProperties;
            this.UpdateValue = updateValue;
        }

        /// <summary>
        /// Creates the arguments without a validation result.
        /// </summary>
        public PropertyAdapterUpdateEventArgs(bool updateVisualProperties, bool updateValue)
            : this(null, default(PropertyChangedReason), updateVisualProperties, updateValue)
        {
        }

        /// <summary>
        /// The validation result, or null.
        /// </summary>
        public IErrorInfo ErrorInfo { get; }

        /// <summary>
        /// Why the value changed.
        /// </summary>
        public PropertyChangedReason PropertyChangedReason { get; set; }

        /// <summary>
        /// True if the cell's look must be updated.
        /// </summary>
        public bool UpdateVisualProperties { get; }

        /// <summary>
        /// True if the cell's value must be read again.
        /// </summary>
        public bool UpdateValue { get; }
    }

    /// <summary>
    /// The link between a grid cell and one property of an object.
    /// </summary>
    public interface IPropertyAdapter
    {
        /// <summary>
        /// True if the cell may not be edited.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// The value shown in the cell; setting it writes the property.
        /// </summary>
        object PropertyValue { get; set; }

        /// <summary>
        /// Converts between the value and its text.
        /// </summary>
        TypeConverter TypeConverter { get; }

        /// <summary>
        /// Raised when the value or its state changed.
        /// </summary>
        event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged;

        /// <summary>
        /// Gives services such as the validator.
        /// </summary>
        object GetService(Type serviceType);
    }
}
