// Stand-in for the host's device data attribute set of a device.
namespace Siemens.Welrator.HwConfiguration.Model
{
    /// <summary>
    /// Data of a device.
    /// </summary>
    public interface IDeviceData
    {
        /// <summary>
        /// Gets the type name of the device, the same in every UI language.
        /// </summary>
        string InvariantTypeName { get; }
    }

    /// <summary>
    /// Device data holding the type name it is given.
    /// </summary>
    public class DeviceData : IDeviceData
    {
        /// <summary>
        /// Initializes a new instance with the device's type name.
        /// </summary>
        public DeviceData(string invariantTypeName)
        {
            m_InvariantTypeName = invariantTypeName;
        }

        /// <inheritdoc />
        public string InvariantTypeName
        {
            get { return m_InvariantTypeName; }
        }

        private readonly string m_InvariantTypeName;
    }
}
