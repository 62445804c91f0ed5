using System;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.ObjectFrame.NameService;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Basics.Actions;
using Siemens.Welrator.HwConfiguration.Basics.Meta;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities
{
    /// <summary>
    /// This class is a kind of helper for creating new config objects
    /// </summary>
    public class ItemCreator : IDisposable
    {
        /// <summary>
        /// Not read by any member of this class; kept as a named constant so other code can use the
        /// same attribute name.
        /// </summary>
        internal const string s_ProjectVersionSecurity = "ProjectVersionSecurity";
        public const string s_HwcnExpandoAttributeSet = "Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData";

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemCreator"/> class.
        /// </summary>
        /// <param name="workingContext">The working context.</param>
        public ItemCreator(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        #endregion

        /// <summary>
        /// Creates new configuration object
        /// </summary>
        /// <param name="objectType">The type of the object.</param>
        /// <param name="name">Desired name</param>
        /// <param name="targetfolder">The targetfolder.</param>
        /// <returns>Created config object</returns>
        /// <exception cref="System.ArgumentNullException">
        /// name
        /// or
        /// targetfolder
        /// or
        /// objectType
        /// </exception>
        public IConfigObject CreateConfigObject(string objectType, string name, ICoreObject targetfolder)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (targetfolder == null)
            {
                throw new ArgumentNullException("targetfolder");
            }

            if (objectType == null)
            {
                throw new ArgumentNullException("objectType");
            }

            // Every step after this is null-conditional, so a missing working context or facade
            // makes the method return null instead of throwing.
            IHwcnBasicsFacadeHwcn hwcnBasicsFacade = m_WorkingContext?.LoadHwcnBasicsFacadeDlc();

            IConfigObjectTypeInfo configObjectTypeInfo = hwcnBasicsFacade?.HwcnMetaService?.GetConfigObjectTypeInfo(objectType, new DlcVersion(1, 0, 0, 0));
            ICreateActionData actionAdd = hwcnBasicsFacade?.CreateCreateActionData();
            // The action data is reset and bound to the default feedback context before any item
            // is added, so an item is only added to a freshly initialised action.
            actionAdd?.Reset();
            actionAdd?.Init(hwcnBasicsFacade.FeedbackService.DefaultContext);

            actionAdd?.AddItem(configObjectTypeInfo, targetfolder.GetConfigObject());

            // create
            IActionManager actionManager = hwcnBasicsFacade?.CreateCreateActionManager();
            actionManager?.Execute(actionAdd);

            // A null target means the create action produced nothing, so the caller gets null
            // rather than an exception.
            IConfigObject? deviceItem = actionAdd?.FirstItem.Target;
            if (deviceItem == null)
            {
                return null;
            }

            // The object is created first and named afterwards, because the uniqueness check needs
            // the new object's own name scope.
            NameServiceResult nameServiceResult = deviceItem.AttributeAccess.GetUniqueValue("Name", name, provideName: false);
            // The name is replaced only for this return code; any other result leaves the object
            // with whatever name the create action gave it.
            if (nameServiceResult.Return.Equals(ReturnCode.CheckMakesSenseButUniquenessIsNotGuaranteed))
            {
                name = nameServiceResult.Value.ToString();
                deviceItem.AttributeAccess.SetAnyAttribute("Name", name);
            }

            return deviceItem;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the reference is dropped; the working context is owned by the caller and is
                // not disposed here.
                m_WorkingContext = null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private IWorkingContext m_WorkingContext;
    }
}
