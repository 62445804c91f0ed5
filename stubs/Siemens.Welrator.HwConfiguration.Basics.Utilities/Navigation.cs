// Stand-in for the host's navigation between core objects (containers, parents, CPUs) and facade loading.
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;

namespace Siemens.Welrator.HwConfiguration.Basics.Utilities
{
    /// <summary>
    /// Finds the device item container of an object.
    /// </summary>
    public static class NavigationUtilities
    {
        /// <summary>
        /// The full type name of CPUs: a module's CPU is the element of its container of this type.
        /// </summary>
        public const string CpuTypeName = "Siemens.Automation.DomainModel.CpuData";

        /// <summary>
        /// Gets the container of the object: itself or its nearest ancestor that has elements, or the
        /// container that has it as an element; null when there is none.
        /// </summary>
        public static ICoreObject GetContainer(ICoreObject coreObject)
        {
            for (ICoreObject current = coreObject; current != null; current = current.GetParent())
            {
                if (current.TryGetLinkedObjects(DeviceItemData.Elements, GetLinkedObjectsFlags.None).Count > 0)
                {
                    return current;
                }

                ICoreObjectCollection owners = current.TryGetLinkedObjects((RelationId)(-(int)DeviceItemData.Elements), GetLinkedObjectsFlags.None);
                if (owners.Count > 0)
                {
                    return owners[0];
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Navigation and facade access on core objects and working contexts.
    /// </summary>
    public static class CoreObjectExtensions
    {
        /// <summary>Gets the config object of the core object.</summary>
        public static IConfigObject GetConfigObject(this ICoreObject coreObject)
        {
            return coreObject as IConfigObject;
        }

        /// <summary>Gets the object the core object was made in, or null for a root object.</summary>
        public static ICoreObject GetParent(this ICoreObject coreObject)
        {
            return (coreObject as StoredObject)?.Parent;
        }

        /// <summary>Gets the CPU among the other elements of the module's container, or null.</summary>
        public static ICoreObject GetCpuOfModule(this ICoreObject module)
        {
            ICoreObject container = NavigationUtilities.GetContainer(module);
            return container?.GetLinkedObjects(DeviceItemData.Elements).FirstOrDefault(item => !ReferenceEquals(item, module) && item.IsTypeOf(NavigationUtilities.CpuTypeName));
        }

        /// <summary>Gets the device of the object: its container.</summary>
        public static ICoreObject GetDevice(this ICoreObject coreObject)
        {
            return NavigationUtilities.GetContainer(coreObject);
        }

        /// <summary>Loads the facade of the working context, one per context.</summary>
        public static IHwcnBasicsFacadeHwcn LoadHwcnBasicsFacadeDlc(this IWorkingContext workingContext)
        {
            return workingContext.DlcManager.Load(typeof(HwcnBasicsFacade).FullName) as IHwcnBasicsFacadeHwcn;
        }

        /// <summary>Loads the facade of the working context the object's project is open in.</summary>
        public static IHwcnBasicsFacadeHwcn LoadHwcnBasicsFacadeDlc(this ICoreObject coreObject)
        {
            return coreObject.GetConfigObject()?.HwcnBasicsFacade as IHwcnBasicsFacadeHwcn;
        }
    }
}
