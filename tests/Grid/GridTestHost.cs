using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;

namespace Ncm.Utilities.Tests.Grid
{
    /// <summary>
    /// The host's part of the grid tests: a config object and an outside write of an attribute.
    /// </summary>
    internal static class GridTestHost
    {
        public static IConfigObject NewConfigObject()
        {
            return new CfgObj();
        }

        public static void WriteAttribute(IConfigObject configObject, string name, CoreBlob value)
        {
            ((CfgObj)configObject).Set(name, value);
        }
    }
}
