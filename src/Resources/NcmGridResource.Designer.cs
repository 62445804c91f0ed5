using System.Globalization;
using System.Resources;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources
{
    /// <summary>
    /// Texts of the grid: the default item name and the undo texts of its commands, each of
    /// the latter with one placeholder for the item name.
    /// </summary>
    internal static class NcmGridResource
    {
        private static ResourceManager s_ResourceManager;

        /// <summary>
        /// The manager reading NcmGridResource.resx.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (s_ResourceManager == null)
                {
                    s_ResourceManager = new ResourceManager("Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources.NcmGridResource", typeof(NcmGridResource).Assembly);
                }

                return s_ResourceManager;
            }
        }

        /// <summary>
        /// Name of an item when there is no factory, e.g. "Entry".
        /// </summary>
        internal static string GridItemDefaultName
        {
            get { return ResourceManager.GetString("GridItemDefaultName", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// "{0} added".
        /// </summary>
        internal static string ItemAdded
        {
            get { return ResourceManager.GetString("ItemAdded", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// "{0} changed".
        /// </summary>
        internal static string ItemChanged
        {
            get { return ResourceManager.GetString("ItemChanged", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// "{0} deleted".
        /// </summary>
        internal static string ItemDeleted
        {
            get { return ResourceManager.GetString("ItemDeleted", CultureInfo.CurrentUICulture); }
        }
    }
}
