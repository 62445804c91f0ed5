/*
 * Checks that a DiagnosticsIntegrationDlc, loaded by class name from the context's DlcManager,
 * forwards attribute reads, support queries and sequence calls to an extension. Each test puts one
 * station device in a new project and adds modules under it. Each module's SDiagBLExtension
 * attribute may hold the full class name of an extension. The first test expects every call to
 * reach the extension named on the "CP" module and none to reach the one on the "SCALANCE.Module"
 * module. The second expects refusals when the CP module names no extension. RecordingExtension
 * logs each call as text, so both which extension was called and the call order can be checked.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.OnlineAccess.OnlineInterface;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Diagnostic;
using Siemens.Welrator.HwConfiguration.Diagnostic.Online;
using Xunit;

namespace Ncm.Utilities.Tests.HostCore
{
    public class DiagnosticsIntegrationDlcTests
    {
        /// <summary>
        /// The dlc and the extensions are loaded through this one context. The assertions rely on a
        /// later Load of an extension's name returning the instance the dlc called, so that its
        /// recorded Calls are visible.
        /// </summary>
        private readonly WorkingContext m_Context = new WorkingContext();
        private readonly CoreContext m_Project;
        private readonly ICoreObject m_Device;

        public DiagnosticsIntegrationDlcTests()
        {
            m_Project = CorePersistence.CreateProject(m_Context, "P");
            // The station's name "Station" is what RecordingExtension.GetAttribute appends, giving
            // the expected "Mode@Station".
            m_Device = m_Project.CreateObject("Device", "", "Station", m_Project.EnvironmentRootObject, RelationId.Children).CoreObject;
        }

        [Fact]
        public void J9_CallsGoToTheExtensionNamedByTheFirstModuleOfAnIncludedSubtype()
        {
            AddModule("SCALANCE.Module", typeof(SkippedExtension).FullName);
            AddModule("CP", typeof(RecordingExtension).FullName);
            var dlc = (IBasicSdalExtension)LoadByClassName();
            // Loaded after the dlc has been set up, so the test reads the calls recorded on the
            // instance the dlc forwards to.
            var extension = (RecordingExtension)m_Context.DlcManager.Load(typeof(RecordingExtension).FullName);

            // Traced through RecordingExtension.GetAttribute: "Mode" + "@" + the device's Name
            // "Station" gives "Mode@Station", with result Ok.
            Assert.Equal(OnlineAccessResult.Ok, dlc.GetAttribute(m_Device, "Mode", out object value));
            Assert.Equal("Mode@Station", value);
            Assert.True(dlc.SupportsAttribute(m_Device, "Mode"));
            dlc.BeginSequence(m_Device, "Mode");
            dlc.EndSequence(m_Device, "Mode");

            // Exactly one entry per call, in the same order as the four calls above.
            Assert.Equal(new[] { "Get Mode", "Supports Mode", "Begin Mode", "End Mode" }, extension.Calls);
            // SkippedExtension records like its base, so an empty list shows that nothing went to
            // the extension named on the SCALANCE module.
            Assert.Empty(((SkippedExtension)m_Context.DlcManager.Load(typeof(SkippedExtension).FullName)).Calls);
        }

        [Fact]
        public void J9_WithoutAnExtensionReadsAreNotSupported()
        {
            AddModule("SCALANCE.Module", typeof(SkippedExtension).FullName);
            // A null extension makes AddModule skip the attribute, so the CP module names no
            // extension at all.
            AddModule("CP", null);
            var dlc = (IBasicSdalExtension)LoadByClassName();

            // With no extension to forward to, get and begin are expected to throw
            // NotSupportedException, while SupportsAttribute returns false instead of throwing.
            Assert.Throws<NotSupportedException>(() => dlc.GetAttribute(m_Device, "Mode", out object value));
            Assert.False(dlc.SupportsAttribute(m_Device, "Mode"));
            Assert.Throws<NotSupportedException>(() => dlc.BeginSequence(m_Device, "Mode"));
        }

        /// <summary>
        /// Loads the dlc by the full name of DiagnosticsIntegrationDlc and checks that its
        /// ClassName echoes that name and that it is bound to this test's context. It returns
        /// object so that each caller casts to the interface it exercises.
        /// </summary>
        private object LoadByClassName()
        {
            string name = typeof(DiagnosticsIntegrationDlc).FullName;
            var dlc = (IDlc)m_Context.DlcManager.Load(name);
            Assert.Equal(name, dlc.ClassName);
            Assert.Same(m_Context, dlc.WorkingContext);
            return dlc;
        }

        private void AddModule(string subtype, string extension)
        {
            // The subtype string is used as both subtype and name, and the module hangs under the
            // device by DeviceItemData.Elements.
            IConfigObject module = m_Project.CreateObject("Module", subtype, subtype, m_Device, DeviceItemData.Elements);
            if (extension != null)
            {
                // The attribute's value is the extension's full class name, which is the key the
                // DlcManager later loads it by.
                module.AttributeAccess.AddAnyAttribute("SDiagBLExtension", null, extension, true, true);
            }
        }
    }

    /// <summary>
    /// Implements every IBasicSdalExtension member by appending "&lt;verb&gt;
    /// &lt;attributeName&gt;" to Calls, so one list shows both which calls arrived and their order.
    /// </summary>
    internal class RecordingExtension : IBasicSdalExtension
    {
        public List<string> Calls { get; } = new List<string>();

        public void AsyncGetAttribute(ICoreObject onlineCore, string attributeName, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            Calls.Add("Async " + attributeName);
        }

        public OnlineAccessResult GetAttribute(ICoreObject onlineCore, string attributeName, out object value)
        {
            Calls.Add("Get " + attributeName);
            // The value is built from the Name in the ICoreAttributes of the object passed in, so
            // the result shows which object the dlc forwarded.
            value = attributeName + "@" + ((ICoreAttributes)onlineCore.GetAttributeSet(typeof(ICoreAttributes), false)).Name;
            return OnlineAccessResult.Ok;
        }

        public bool SupportsAttribute(ICoreObject onlineCore, string attributeName)
        {
            Calls.Add("Supports " + attributeName);
            // Always true, so a false from the dlc cannot come from this extension.
            return true;
        }

        public void BeginSequence(ICoreObject onlineCore, string attributeName)
        {
            Calls.Add("Begin " + attributeName);
        }

        public void EndSequence(ICoreObject onlineCore, string attributeName)
        {
            Calls.Add("End " + attributeName);
        }
    }

    /// <summary>
    /// A separate type with the same recording, so the tests can tell the bypassed module's
    /// extension apart from the called one.
    /// </summary>
    internal sealed class SkippedExtension : RecordingExtension
    {
    }
}
