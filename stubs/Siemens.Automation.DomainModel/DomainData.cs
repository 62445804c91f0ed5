// Stand-in for the host's domain model relations of projects and devices.
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.DomainModel
{
    /// <summary>
    /// Relations of the project object.
    /// </summary>
    public static class ProjectData
    {
        /// <summary>From the project to its root folders.</summary>
        public static readonly RelationId Folders = (RelationId)101;
    }

    /// <summary>
    /// Relations of devices and device items.
    /// </summary>
    public static class DeviceItemData
    {
        /// <summary>From a device item container (a device) to its modules.</summary>
        public static readonly RelationId Elements = (RelationId)102;
    }
}
