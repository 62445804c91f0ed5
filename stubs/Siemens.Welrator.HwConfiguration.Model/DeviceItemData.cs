// Stand-in for the host's hardware model relations of device items.
using Siemens.Automation.ObjectFrame;

namespace Siemens.Welrator.HwConfiguration.Model
{
    /// <summary>
    /// Relations of device items (modules).
    /// </summary>
    public static class DeviceItemData
    {
        /// <summary>
        /// From a module to the security elements linked to it: the module's end of relation 201
        /// (SecurityNgElementData.SecurityNgDeviceItems, from the element to the module).
        /// </summary>
        public static readonly RelationId SecurityNgElements = (RelationId)(-201);
    }
}
