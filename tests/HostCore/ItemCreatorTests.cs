/*
 * Tests ItemCreator.CreateConfigObject, which makes an object of a registered type inside a target
 * folder. The constructor registers "NCM\SecurityCertificate" with the data type
 * "Test.CertificateData" and creates a certificate folder for each test. The tests expect a second
 * object under the same name to get the suffix "_1", an unregistered type to give null and leave
 * the folder empty, and each null argument to raise ArgumentNullException naming that parameter.
 */
using System;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities;
using Xunit;

namespace Ncm.Utilities.Tests.HostCore
{
    public class ItemCreatorTests
    {
        private const string s_CertificateType = "NCM\\SecurityCertificate";
        private readonly WorkingContext m_Context = new WorkingContext();
        private readonly CoreContext m_Project;
        private readonly ICoreObject m_Folder;

        public ItemCreatorTests()
        {
            m_Project = CorePersistence.CreateProject(m_Context, "P");
            // The created objects are expected to be of the data type registered here, as the
            // IsTypeOf check below shows.
            m_Project.RegisterType(s_CertificateType, "Test.CertificateData", 7);
            m_Folder = m_Project.CreateObject("Folder", "NcmSec.CertificateFolder", "Certificates", m_Project.EnvironmentRootObject, RelationId.Children).CoreObject;
        }

        [Fact]
        public void J6_ObjectsWantedUnderOneNameGetDifferentNamesInTheFolder()
        {
            using (var creator = new ItemCreator(m_Context))
            {
                IConfigObject first = creator.CreateConfigObject(s_CertificateType, "X.509 Certificate", m_Folder);
                IConfigObject second = creator.CreateConfigObject(s_CertificateType, "X.509 Certificate", m_Folder);

                Assert.Equal("X.509 Certificate", Name(first));
                // The same wanted name, used twice in one folder, becomes "X.509 Certificate" and
                // then "X.509 Certificate_1".
                Assert.Equal("X.509 Certificate_1", Name(second));
                Assert.True(second.CoreObject.IsTypeOf("Test.CertificateData"));
                // Both objects become Children of the folder, in creation order.
                Assert.Equal(new[] { first.CoreObject, second.CoreObject }, m_Folder.GetLinkedObjects(RelationId.Children).ToArray());
            }
        }

        [Fact]
        public void J6_AnUnknownTypeGivesNoObject()
        {
            using (var creator = new ItemCreator(m_Context))
            {
                Assert.Null(creator.CreateConfigObject("NCM\\Unknown", "X", m_Folder));
                // A failed create adds nothing to the folder.
                Assert.Empty(m_Folder.GetLinkedObjects(RelationId.Children));
            }
        }

        [Theory]
        [InlineData(null, "X", true, "objectType")]
        [InlineData(s_CertificateType, null, true, "name")]
        [InlineData(s_CertificateType, "X", false, "targetfolder")]
        public void J6_NullArgumentsThrow(string? type, string? name, bool withFolder, string parameter)
        {
            var creator = new ItemCreator(m_Context);
            // ParamName must match exactly, including the lowercase "targetfolder".
            var error = Assert.Throws<ArgumentNullException>(() => creator.CreateConfigObject(type, name, withFolder ? m_Folder : null));
            Assert.Equal(parameter, error.ParamName);
        }

        private static string Name(IConfigObject item)
        {
            // Reads the name through the ICoreAttributes set of the core object.
            return ((ICoreAttributes)item.CoreObject.GetAttributeSet(typeof(ICoreAttributes), false)).Name;
        }
    }
}
