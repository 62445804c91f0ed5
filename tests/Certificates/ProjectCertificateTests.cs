using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Sec.UserManagement;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.UserManagement;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources;
using Siemens.Welrator.HwConfiguration.SecurityNg.Model;
using Xunit;

namespace Ncm.Utilities.Tests.Certificates
{
    /// <summary>
    /// Certificates kept in a stand-in project with a station and its module, through the manager loaded by class name.
    /// </summary>
    public class ProjectCertificateTests
    {
        private readonly WorkingContext m_Context = new WorkingContext();
        private readonly CoreContext m_Project;
        private readonly ICoreObject m_CertificateFolder;
        private readonly ICoreObject m_Module;
        private readonly IOpenSslManager m_Manager;
        private readonly UmService m_UserManagement;

        public ProjectCertificateTests()
        {
            m_Project = CorePersistence.CreateProject(m_Context, "Project");
            m_Project.RegisterType("NCM\\SecurityCertificate", SecurityNgCertificateData.FullName, SecurityNgCertificateData.TypeId);
            IConfigObject security = m_Project.CreateObject("Folder", "SecurityNgFolder", "Security", m_Project.EnvironmentRootObject, ProjectData.Folders);
            IConfigObject folder = m_Project.CreateObject("Folder", "NcmSec.CertificateFolder", "Certificates", security.CoreObject, SecurityNgElementData.Children);
            folder.AttributeAccess.AddAnyAttribute<uint>("CertificateCurrentID", null, 0u, false, true);
            folder.AttributeAccess.AddAnyAttribute<int>("ProjectVersionSecurity", null, 1, false, true);
            m_CertificateFolder = folder.CoreObject;
            IConfigObject station = m_Project.CreateObject("Station", "", "Station 1", m_Project.EnvironmentRootObject, RelationId.Children);
            IConfigObject module = m_Project.CreateObject("Module", "", "CP 1", station.CoreObject, DeviceItemData.Elements);
            module.AttributeAccess.AddAnyAttribute<string>("TrustedClientCertificatesIds", null, string.Empty, false, true);
            m_Module = module.CoreObject;
            m_UserManagement = (UmService)m_Context.DlcManager.Load(typeof(UmService).FullName);
            m_Manager = (IOpenSslManager)m_Context.DlcManager.Load(CertificateTestHost.s_ManagerClass);
        }

        [Fact]
        public void J15_AddedCertificatesAreReadBackByIdAndFeatures()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            ca.CertificateFeatures = (CertificateFeatures)2;
            device.CertificateFeatures = (CertificateFeatures)1;

            Assert.True(m_Manager.AddCertificates(new[] { ca, device }, out IList<IErrorAndWarning> messages));

            Assert.Equal(new[] { Message(nameof(ErrorMessageResource.CaCertificateAdded), ca.CommonName), Message(nameof(ErrorMessageResource.CertificateAdded), device.CommonName) },
                messages.Select(message => message.Text));
            Assert.Equal(new[] { 1u, 2u }, new[] { ca.CertificateId, device.CertificateId });
            Assert.Equal(3u, m_Manager.NextId);
            ICertificate storedDevice = m_Manager.GetCertificateById(2);
            Assert.Equal("CN=device-1", storedDevice.SubjectName);
            Assert.Equal(device.PublicCertificate, storedDevice.PublicCertificate);
            Assert.Equal(device.PrivateKey, storedDevice.PrivateKey);
            Assert.Equal(CertificateCategory.DeviceCertificate, storedDevice.CertificateCategory);
            Assert.Equal(new[] { 2u }, m_Manager.GetCertificates((CertificateFeatures)1).Select(certificate => certificate.CertificateId));
            Assert.Equal(new[] { 1u, 2u }, m_Manager.GetCertificates(CertificateFeatures.All).Select(certificate => certificate.CertificateId));
            Assert.Null(m_Manager.GetCertificateById(3));
        }

        [Fact]
        public void J15_TheSameCertificateAgainIsReportedAndNotStored()
        {
            (ICertificate ca, _) = NewPair();
            m_Manager.AddCertificates(new[] { ca }, out _);

            m_Manager.AddCertificates(new[] { Copy(ca, true) }, out IList<IErrorAndWarning> messages);

            Assert.Equal(Message(nameof(ErrorMessageResource.CertificateAlreadyExist), ca.SubjectName), Assert.Single(messages).Text);
            Assert.Single(m_Manager.GetCertificates(CertificateFeatures.All));
            Assert.Equal(2u, m_Manager.NextId);
        }

        [Fact]
        public void J15_APrivateKeyAddedLaterIsStoredWithTheCertificate()
        {
            (ICertificate ca, _) = NewPair();
            m_Manager.AddCertificates(new[] { Copy(ca, false) }, out _);
            Assert.False(m_Manager.GetCertificateById(1).HasPrivateKey());

            ICertificate withKey = Copy(ca, true);
            m_Manager.AddCertificates(new[] { withKey }, out IList<IErrorAndWarning> messages);

            Assert.Contains(Message(nameof(ErrorMessageResource.AddedPrivateKeyToCertificate), ca.SubjectName), messages.Select(message => message.Text));
            ICertificate stored = Assert.Single(m_Manager.GetCertificates(CertificateFeatures.All));
            Assert.Equal(1u, stored.CertificateId);
            Assert.Equal(withKey.PrivateKey, stored.PrivateKey);
        }

        [Fact]
        public void J15_AFeaturesValueStoredUnencryptedReadsAsNoFeatures()
        {
            (ICertificate ca, _) = NewPair();
            ca.CertificateFeatures = (CertificateFeatures)2;
            m_Manager.AddCertificates(new[] { ca }, out _);
            // the plain default, as a certificate object holds it when it was saved with no user signed in
            CertificateObject(1).GetConfigObject().AttributeAccess.SetAnyAttribute<string>("CertificateFeatures", "0");

            Assert.Equal(CertificateFeatures.None, m_Manager.GetCertificateById(1).CertificateFeatures);
            Assert.Single(m_Manager.GetCertificates(CertificateFeatures.All));
        }

        [Fact]
        public void J15_AProjectWithoutCertificateFolderHasNoCertificates()
        {
            var context = new WorkingContext();
            CorePersistence.CreateProject(context, "Empty");
            var manager = (IOpenSslManager)context.DlcManager.Load(CertificateTestHost.s_ManagerClass);

            Assert.Empty(manager.GetCertificates(CertificateFeatures.All));
            Assert.Null(manager.GetCertificateById(1));
        }

        [Fact]
        public void J15_WithoutTheRightToManageNothingIsStored()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            m_UserManagement.AllowedRights.Remove(FunctionRight.ManageEngineeringData);

            Assert.False(m_Manager.AddCertificates(new[] { ca }, out IList<IErrorAndWarning> messages));
            Assert.False(m_Manager.AddModuleCertificates(m_Module, new[] { device }, out _, 0));

            Assert.Empty(messages);
            Assert.Empty(m_CertificateFolder.GetLinkedObjects(SecurityNgElementData.Children));
        }

        [Fact]
        public void J15_LastModifiedTimeFollowsTheLastChange()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            DateTime before = DateTime.UtcNow;
            m_Manager.AddCertificates(new[] { ca }, out _);
            DateTime added = m_Manager.LastModifiedTime;
            Assert.InRange(added, before, DateTime.UtcNow);

            System.Threading.Thread.Sleep(20);
            Assert.True(m_Manager.ReplaceCertificate(1, device, 0));

            Assert.True(m_Manager.LastModifiedTime > added);
        }

        [Fact]
        public void J16_DeviceCertificateLinkedWithItsCaBelongsToTheModule()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            m_Manager.AddCertificates(new[] { ca }, out _);

            m_Manager.AddModuleCertificates(m_Module, new[] { device }, out _, ca.CertificateId);

            Assert.Equal(new[] { device.PublicCertificate }, m_Manager.GetModuleCertificates(m_Module).Select(certificate => certificate.PublicCertificate));
            Assert.Equal(new[] { m_Module }, m_Manager.GetAssignedModules(device));
            ICoreObject deviceObject = CertificateObject(device.CertificateId);
            Assert.Equal(new[] { CertificateObject(ca.CertificateId) }, deviceObject.GetLinkedObjects(SecurityNgCertificateData.RootCertificate));
            Assert.Equal(new[] { deviceObject }, CertificateObject(ca.CertificateId).GetLinkedObjects(SecurityNgCertificateData.ClientCertificates));

            Assert.True(m_Manager.RemoveModuleCertificates(m_Module, new[] { device }));

            Assert.Empty(m_Manager.GetModuleCertificates(m_Module));
            Assert.Empty(m_Manager.GetAssignedModules(device));
            Assert.NotNull(m_Manager.GetCertificateById(device.CertificateId));
        }

        [Theory]
        [InlineData(CertificateCategory.DeviceCertificate, true)]
        [InlineData(CertificateCategory.None, false)]
        public void J16_LinkingStoredCertificatesLinksTheCaOnlyForDeviceCertificates(CertificateCategory category, bool caLinked)
        {
            (ICertificate ca, ICertificate device) = NewPair();
            device.CertificateCategory = category;
            m_Manager.AddCertificates(new[] { ca }, out _);
            m_Manager.AddCertificates(new[] { device }, out _);
            CertificateObject(device.CertificateId).RemoveLink(SecurityNgCertificateData.RootCertificate, CertificateObject(ca.CertificateId));
            ICertificate unknown = Copy(ca, false);
            unknown.CertificateId = 9;

            Assert.True(m_Manager.LinkModuleCertificates(m_Module, new[] { device, unknown }, out IList<IErrorAndWarning> messages, ca.CertificateId));

            Assert.Equal(Severity.Warning, Assert.Single(messages).Severity);
            Assert.Equal(new[] { device.CertificateId }, m_Manager.GetModuleCertificates(m_Module).Select(certificate => certificate.CertificateId));
            Assert.Equal(caLinked, CertificateObject(device.CertificateId).GetLinkedObjects(SecurityNgCertificateData.RootCertificate).Count == 1);
        }

        [Fact]
        public void J17_TrustedCertificatesShareOneContainerAndTheIdsAttribute()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            m_Manager.AddCertificates(new[] { ca, device }, out _);

            m_Manager.LinkModuleTrustedCertificates(m_Module, new[] { ca }, out _);
            m_Manager.LinkModuleTrustedCertificates(m_Module, new[] { device }, out _);

            ICoreObject container = Assert.Single(m_Module.GetLinkedObjects(SecurityNgElementData.Children));
            Assert.Equal("NcmSec.Certificate.TrustedContainer", ((ICoreAttributes)container.GetAttributeSet(typeof(ICoreAttributes), false)).Subtype);
            Assert.Equal("1;2", TrustedIds());
            Assert.Equal(new[] { 1u, 2u }, m_Manager.GetModuleTrustedCertificates(m_Module).Select(certificate => certificate.CertificateId));
            Assert.Equal(new[] { 1u, 2u }, m_Manager.GetModuleCertificates(m_Module, true).Select(certificate => certificate.CertificateId));
            Assert.Empty(m_Manager.GetModuleCertificates(m_Module, false));

            Assert.True(m_Manager.RemoveModuleTrustedCertificates(m_Module, new[] { ca }));

            Assert.Equal("2", TrustedIds());
            Assert.Equal(new[] { 2u }, m_Manager.GetModuleTrustedCertificates(m_Module).Select(certificate => certificate.CertificateId));
        }

        [Fact]
        public void J18_TheChainOfADeviceCertificateListsItsCa()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            ICertificate other = CertificateTestHost.NewCa(m_Manager, CryptoKeyType.EC);
            m_Manager.AddCertificates(new[] { other, ca, device }, out _);

            List<ICertificate> chain = m_Manager.GetCertificateChain(device);

            Assert.Equal(new[] { ca.PublicCertificate }, chain.Select(certificate => certificate.PublicCertificate));
            Assert.Empty(m_Manager.GetCertificateChain(ca));
            Assert.Equal(new[] { CertificateObject(ca.CertificateId) }, CertificateObject(device.CertificateId).GetLinkedObjects(SecurityNgCertificateData.RootCertificate));
        }

        [Fact]
        public void J19_ACertificateOfMoreThanOneModuleIsKeptOnDelete()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            m_Manager.AddCertificates(new[] { ca, device }, out _);
            ICoreObject second = m_Project.CreateObject("Module", "", "CP 2", m_Module.GetParent(), DeviceItemData.Elements).CoreObject;
            m_Manager.LinkModuleCertificates(m_Module, new[] { device }, out _);
            m_Manager.LinkModuleCertificates(second, new[] { device }, out _);

            Assert.True(m_Manager.DeleteCertificate(device.CertificateId));
            Assert.True(m_Manager.DeleteCertificate(ca.CertificateId));

            Assert.Equal(new[] { device.CertificateId }, m_Manager.GetCertificates(CertificateFeatures.All).Select(certificate => certificate.CertificateId));
            Assert.False(m_Manager.DeleteCertificate(ca.CertificateId));
        }

        [Fact]
        public void J19_ReplaceKeepsTheIdAndUpdateWithNewIdGivesOne()
        {
            (ICertificate ca, ICertificate device) = NewPair();
            m_Manager.AddCertificates(new[] { ca, device }, out _);
            ICertificate newCa = CertificateTestHost.NewCa(m_Manager, CryptoKeyType.EC);
            ICertificate newDevice = CertificateTestHost.NewDevice(m_Manager, ca, CryptoKeyType.EC);

            Assert.True(m_Manager.ReplaceCertificate(1, newCa, 0));
            Assert.True(m_Manager.ReplaceCertificate(2, newDevice, 0));

            Assert.Equal(new[] { 1u, 2u }, new[] { newCa.CertificateId, newDevice.CertificateId });
            Assert.Equal(newCa.PublicCertificate, m_Manager.GetCertificateById(1).PublicCertificate);
            Assert.Empty(CertificateObject(2).GetLinkedObjects(SecurityNgCertificateData.RootCertificate));
            Assert.Equal(3u, m_Manager.NextId);

            Assert.True(m_Manager.UpdateCertificateWithNewId(CertificateObject(1), newCa));

            Assert.Equal(3u, newCa.CertificateId);
            Assert.Equal(newCa.PublicCertificate, m_Manager.GetCertificateById(3).PublicCertificate);
            Assert.Null(m_Manager.GetCertificateById(1));
        }

        private (ICertificate Ca, ICertificate Device) NewPair()
        {
            ICertificate ca = CertificateTestHost.NewCa(m_Manager, CryptoKeyType.EC);
            ca.CertificateCategory = CertificateCategory.CaCertificate;
            ICertificate device = CertificateTestHost.NewDevice(m_Manager, ca, CryptoKeyType.EC);
            device.CertificateCategory = CertificateCategory.DeviceCertificate;
            return (ca, device);
        }

        private ICertificate Copy(ICertificate certificate, bool withKey)
        {
            string pem = Encoding.UTF8.GetString(certificate.PublicCertificate) + (withKey ? Encoding.UTF8.GetString(certificate.PrivateKey) : string.Empty);
            ICertificate copy = m_Manager.CreateCertificates(Encoding.UTF8.GetBytes(pem), null).Single();
            copy.CertificateCategory = certificate.CertificateCategory;
            return copy;
        }

        private static MultiLanguageString Message(string id, string argument)
        {
            return new MultiLanguageString(id, typeof(ErrorMessageResource), new object[] { argument });
        }

        private ICoreObject CertificateObject(uint id)
        {
            return m_CertificateFolder.GetLinkedObjects(SecurityNgElementData.Children)
                .Single(item => item.GetConfigObject().AttributeAccess.GetAnyAttribute<uint>("CertificateID", null, 0u) == id);
        }

        private string TrustedIds()
        {
            return m_Module.GetConfigObject().AttributeAccess.GetAnyAttribute<string>("TrustedClientCertificatesIds", null, null);
        }
    }
}
