using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Xunit;

namespace Ncm.Utilities.Tests.Grid
{
    /// <summary>
    /// The host's part of the grid tests: a config object with blob attributes, and an outside
    /// write of an attribute.
    /// </summary>
    internal static class GridTestHost
    {
        public static IConfigObject NewConfigObject(IWorkingContext workingContext, params string[] blobNames)
        {
            CoreContext project = CorePersistence.CreateProject(workingContext, "Project");
            IConfigObject configObject = project.CreateObject("Test.Firewall", string.Empty, "Firewall_1", project.EnvironmentRootObject, RelationId.None);
            foreach (string name in blobNames)
            {
                configObject.AttributeAccess.AddAnyAttribute<CoreBlob>(name, typeof(CoreBlob), null, false, true);
            }

            return configObject;
        }

        public static void WriteAttribute(IConfigObject configObject, string name, CoreBlob value)
        {
            Assert.True(configObject.AttributeAccess.SetAnyAttribute(name, value).IsOkay);
        }
    }
}
