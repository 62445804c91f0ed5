using System;
using System.Linq;

using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.DomainModel;
using Siemens.Automation.OnlineAccess.OnlineInterface;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using CoreAttributeAccess = Siemens.Welrator.HwConfiguration.Basics.Basics.CoreAttributeAccess;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.Diagnostic.Online;


namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Diagnostic
{
    /// <summary>
    /// This class will be plugged into a Diagsdal to get the 
    /// Diag specific SDAL.
    /// Integrates with all sdals using "SDiagBLExtension" config attribute
    /// </summary>
    public class DiagnosticsIntegrationDlc :
        IDlc,
        IBasicSdalExtension
    {
        #region private fields
        /// <summary>
        /// Classname of this Dlc
        /// </summary>
        private readonly string m_ClassName = "Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Diagnostic.DiagnosticsIntegrationDlc";

        /// <summary>
        /// Our Workingcontext
        /// </summary>
        private IWorkingContext m_WorkingContext;

        /// <summary>
        /// Is our Detach-fkt called
        /// </summary>
        private bool m_DetachCalled;
        #endregion

        /// <summary>
        /// private ctor
        /// </summary>
        private DiagnosticsIntegrationDlc()
        {
        }

        #region IDlc Members
        /// <summary>
        /// Attach Dlc to WorkingContext
        /// </summary>
        /// <param name="workingContext"></param>
        /// <returns></returns>
        bool IDlc.Attach(IWorkingContext workingContext)
        {
            // Attach is refused once Detach has run, so a detached instance can never be bound to
            // a new working context.
            CheckForDetach();
            if (workingContext == null)
                throw new ArgumentNullException("workingContext");

            // remember it
            m_WorkingContext = workingContext;
            // Always reports success; Clone relies on this return value to decide whether
            // PostAttach is called on the new instance.
            return (true);
        }

        /// <summary>
        /// called after Attach
        /// </summary>
        void IDlc.PostAttach()
        {
            CheckForDetach();
        }

        /// <summary>
        /// prepare to detach Dlc from WorkingContext
        /// </summary>
        void IDlc.PreDetach()
        {
        }

        /// <summary>
        /// ask if Dlc can be detached
        /// </summary>
        PreDetachResults IDlc.CanUnload
        {
            // Detach is never vetoed; requests that are still running keep working because each
            // one loads its own target extension.
            get { return (PreDetachResults.Okay); }
        }

        /// <summary>
        /// really detach Dlc from WorkingContext
        /// now object is dead
        /// </summary>
        void IDlc.Detach()
        {
            // finish our work
            m_DetachCalled = true;
        }

        /// <summary>
        /// clone Dlc to new WorkingContext
        /// </summary>
        /// <param name="workingContext"></param>
        /// <returns></returns>
        IDlc IDlc.Clone(IWorkingContext workingContext)
        {
            CheckForDetach();
            if (workingContext == null)
                throw new ArgumentNullException("workingContext");

            // The constructor is private, so Clone is the only way shown here to create a further
            // instance; the clone starts undetached even when this one is not.
            IDlc newDlc = new DiagnosticsIntegrationDlc();
            if (newDlc.Attach(workingContext))
            {
                newDlc.PostAttach();
            }
            return (newDlc);
        }

        /// <summary>
        /// The name is returned even after Detach, unlike WorkingContext, which throws
        /// ObjectDisposedException at that point.
        /// </summary>
        string IDlc.ClassName
        {
            get { return m_ClassName; }
        }

        IWorkingContext IDlc.WorkingContext
        {
            get
            {
                // Throws ObjectDisposedException after Detach, so callers cannot use a working
                // context whose lifetime has ended.
                CheckForDetach();
                return m_WorkingContext;
            }
        }
        #endregion

        #region ISdalExtension Members
        /// <summary>
        /// Gets the attribute with name 'attributeName' async, which core object
        /// must be supported by this Sdal extension.
        /// </summary>
        /// <param name="onlineCore">The core object, which attribute is requested.</param>
        /// <param name="attributeName">The name of the attribute for which the value is requested.</param>
        /// <param name="attributeEventHandler">The event which will be called after attribute value is gotten.</param>
        public void AsyncGetAttribute(ICoreObject onlineCore, String attributeName, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            // An async request for a device whose modules name no extension throws, as the sync
            // path does, since no handler would ever be called for it.
            var real = GetRealExtension(onlineCore);
            if (real == null)
            {
                throw new NotSupportedException();
            }
            real.AsyncGetAttribute(onlineCore, attributeName, attributeEventHandler);
        }

        /// <summary>
        /// Gets the attribute with name 'attributeName' sync, which core object
        /// must be supported by this Sdal extension.
        /// This function raises an exception, if attribute name is invalid.
        /// </summary>
        /// <param name="onlineCore">The core object, which attribute is requested.</param>
        /// <param name="attributeName">The name of the attribute for which the value is requested.</param>
        /// <param name="value">The attribute value, if OnlineAccessResult is OnlineAccessResult.Ok</param>
        public OnlineAccessResult GetAttribute(ICoreObject onlineCore, String attributeName, out object value)
        {
            // The sync and async paths throw NotSupportedException when no extension is found,
            // whereas SupportsAttribute returns false.
            var real = GetRealExtension(onlineCore);
            if (real != null)
            {
                return real.GetAttribute(onlineCore, attributeName, out value);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// If the attribute with name 'attributeName' is supported by this sdal extension, the
        /// return value is true otherwise, return value is false.
        /// </summary>
        public bool SupportsAttribute(ICoreObject onlineCore, String attributeName)
        {
            // Returning false here lets callers test support before calling GetAttribute or
            // BeginSequence, which throw in the same case.
            var real = GetRealExtension(onlineCore);
            if (real != null)
            {
               return real.SupportsAttribute(onlineCore, attributeName);
            }

            return false;
        }

        #endregion

        #region ISdalExtensionBasic  Members

        /// <summary>
        /// Tells the Ac to start a sequence for this OnlineCore and AttributeName
        /// After this call multiple calls of GetAttribute and SetAttribute are done
        /// At the end of a sequence you have to call EndSequence
        /// The sequence makes it possible to e.g.
        /// first set an attribute value and than read it.
        /// <param name="onlineCore">The core object, which attribute is requested.</param>
        /// <param name="attributeName">The name of the attribute for which the value is requested.</param>
        /// </summary>
        public void BeginSequence(ICoreObject onlineCore, String attributeName)
        {
            // Begin and End resolve the extension separately, so they only reach the same target
            // while the device's modules and their SDiagBLExtension values stay unchanged between
            // the two calls.
            var real = GetRealExtension(onlineCore);
            if (real != null)
            {
                real.BeginSequence(onlineCore,attributeName);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Tells the Ac to finish a sequence for this OnlineCore and AttributeName
        /// After this call multiple calls of GetAttribute and SetAttribute are done
        /// At the end of a sequence you have to call EndSequence
        /// The sequence makes it possible to e.g.
        /// first set an attribute value and than read it.
        /// <param name="onlineCore">The core object, which attribute is requested.</param>
        /// <param name="attributeName">The name of the attribute for which the value is requested.</param>
        /// </summary>
        public void EndSequence(ICoreObject onlineCore, String attributeName)
        {
            var real = GetRealExtension(onlineCore);
            if (real != null)
            {
                real.EndSequence(onlineCore, attributeName);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Gets the real extension.
        /// </summary>
        /// <param name="onlineCore">The online core.</param>
        /// <returns></returns>
        private IBasicSdalExtension GetRealExtension(ICoreObject onlineCore)
        {
            // The extension is looked up again on every call, so changes to the device's modules
            // take effect at once, at the cost of walking the modules and loading through
            // DlcManager each time.
            var container = NavigationUtilities.GetContainer(onlineCore);
            // InterruptOnError stops the collection at the first linked object that fails, so
            // modules after it are never checked.
            var modules = container.GetLinkedObjects(Siemens.Automation.DomainModel.DeviceItemData.Elements, GetLinkedObjectsFlags.InterruptOnError);
            string name = null;
            foreach (ICoreObject coreObject in  modules)
            {
                string subtype;
                // Get subtype attribute value
                if (CoreAttributeAccess.GetAttribute(coreObject, "Subtype", typeof(ICoreAttributes).FullName, out subtype, string.Empty, checkDerivation: true) == (CoreAttributeAccess.AccessCode.Ok) &&
                    subtype != "SCALANCE.Module")
                {
                    var attrAccessCode = new AttributeAccessCode();
                    // The first module whose attribute read succeeds wins, even if its value is
                    // empty or not a string; in that case name stays null and no extension is
                    // returned.
                    name = coreObject.GetConfigObject().AttributeAccess.GetAnyAttribute("SDiagBLExtension", attrAccessCode, string.Empty) as string;
                    if (attrAccessCode.IsOkay)
                        break;
                }
            }
            // Null covers three cases: no matching module, an empty attribute, and a non-string
            // attribute value.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // m_WorkingContext is set only by Attach, so this lookup needs Attach to have run
            // first. A DLC that loads but does not implement IBasicSdalExtension also comes back
            // as null here.
            var obj = m_WorkingContext.DlcManager.Load(name) as IBasicSdalExtension;
            return obj;
        }

        /// <summary>
        /// Checks whether the part was detached already
        /// </summary>
        private void CheckForDetach()
        {
            // The message names a different class than this one; it is only the text carried by
            // the exception.
            if (m_DetachCalled)
                throw new ObjectDisposedException("Class DiagnosticsSdalPluginDlc", "Detach already called");
        }

        #endregion
    }
}
