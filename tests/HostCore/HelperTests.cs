/*
 * Tests static Helper methods: enum text from a Description attribute, hex text to printable
 * ASCII, a module's display name with its CPU or parent station, and writing and reading a
 * CoreBlob attribute. The last two tests each build their own small project in a fresh
 * WorkingContext.
 */
using System.ComponentModel;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities;
using Xunit;

namespace Ncm.Utilities.Tests.HostCore
{
    public class HelperTests
    {
        /// <summary>
        /// Tunnel carries a Description and Transport does not, so both the described and the
        /// fallback branches are covered.
        /// </summary>
        public enum Mode
        {
            [Description("Tunnel mode")]
            Tunnel,
            Transport
        }

        [Theory]
        [InlineData(Mode.Tunnel, "Tunnel mode")]
        [InlineData(Mode.Transport, "Transport")]
        [InlineData(null, "")]
        public void J5_EnumTextIsTheDescriptionElseTheMemberName(Mode? mode, string expected)
        {
            Assert.Equal(expected, Helper.GetDescriptionStringOfEnum(mode));
        }

        [Theory]
        [InlineData("414243", "ABC")]
        [InlineData("41G3", "")]
        [InlineData("4120", "")]
        public void J5_HexTextBecomesPrintableAsciiOrNothing(string hex, string expected)
        {
            Assert.Equal(expected, Helper.ConvertHexStringToAscii(hex));
        }

        [Fact]
        public void J5_ModuleStationNameNamesTheCpuElseTheParent()
        {
            CoreContext project = CorePersistence.CreateProject(new WorkingContext(), "P");
            IConfigObject station = project.CreateObject("Station", "", "Station 1", project.EnvironmentRootObject, RelationId.Children);
            // The CPU is created with NavigationUtilities.CpuTypeName beside the CP under the same
            // station, which is the case where its name goes into brackets.
            project.CreateObject(NavigationUtilities.CpuTypeName, "", "CPU 1", station.CoreObject, DeviceItemData.Elements);
            IConfigObject cp = project.CreateObject("Module", "", "CP 1", station.CoreObject, DeviceItemData.Elements);
            IConfigObject loneStation = project.CreateObject("Station", "", "Station 2", project.EnvironmentRootObject, RelationId.Children);
            // Station 2 has no CPU and its CP hangs by Children, so the expected name falls back
            // to the parent station.
            IConfigObject loneCp = project.CreateObject("Module", "", "CP 2", loneStation.CoreObject, RelationId.Children);

            // Expected format is "module (owner)".
            Assert.Equal("CP 1 (CPU 1)", Helper.GetModuleStationName(cp.CoreObject));
            Assert.Equal("CP 2 (Station 2)", Helper.GetModuleStationName(loneCp.CoreObject));
        }

        [Fact]
        public void J5_BlobAttributeIsWrittenAndReadBackOnlyWhereItExists()
        {
            CoreContext project = CorePersistence.CreateProject(new WorkingContext(), "P");
            IConfigObject item = project.CreateObject("Item", "", "Item", project.EnvironmentRootObject, RelationId.Children);
            // Creates an empty "Rows" attribute first, because Set is expected to succeed only on
            // an attribute that already exists.
            item.AttributeAccess.AddAnyAttribute<CoreBlob>("Rows", null, null, false, true);

            Assert.True(Helper.SetCoreBlobAttrOfCfgObj(item, "Rows", new CoreBlob(new byte[] { 1, 2, 3 })));
            Assert.Equal(new byte[] { 1, 2, 3 }, Helper.GetCoreBlobAttrFromCfgObj(item, "Rows").ReadToArray());

            // A missing attribute gives false on write and null on read, with no exception.
            Assert.False(Helper.SetCoreBlobAttrOfCfgObj(item, "Missing", new CoreBlob()));
            Assert.Null(Helper.GetCoreBlobAttrFromCfgObj(item, "Missing"));
            item.CoreObject.Delete();
            // Once the object is deleted, reading the attribute that existed before also gives
            // null.
            Assert.Null(Helper.GetCoreBlobAttrFromCfgObj(item, "Rows"));
        }
    }
}
