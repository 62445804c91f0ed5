// Stand-in for the host's basics facade of a working context: meta service, create actions, feedback.
using System;
using System.Collections;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics.Actions;
using Siemens.Welrator.HwConfiguration.Basics.Meta;

namespace Siemens.Welrator.HwConfiguration.Basics.Basics
{
    /// <summary>
    /// The facade of a working context.
    /// </summary>
    public interface IHwcnBasicsFacade
    {
        /// <summary>Gets the working context.</summary>
        IWorkingContext WorkingContext { get; }

        /// <summary>Gets the feedback service.</summary>
        IFeedbackService FeedbackService { get; }

        /// <summary>Gets the state of the engineering system.</summary>
        EngineeringSystemStates EngineeringSystemState { get; }

        /// <summary>Makes an empty collection of config objects.</summary>
        object CreateConfigObjectCollection(object owner, bool unique);
    }

    /// <summary>
    /// The facade with meta data and create actions.
    /// </summary>
    public interface IHwcnBasicsFacadeHwcn : IHwcnBasicsFacade
    {
        /// <summary>Gets the meta service.</summary>
        IHwcnMetaService HwcnMetaService { get; }

        /// <summary>Makes the data of a create action.</summary>
        ICreateActionData CreateCreateActionData();

        /// <summary>Makes the manager that executes create actions.</summary>
        IActionManager CreateCreateActionManager();
    }

    /// <summary>
    /// The facade of a working context, loaded once per context by this class name.
    /// </summary>
    public sealed class HwcnBasicsFacade : DlcBase, IHwcnBasicsFacadeHwcn, IHwcnMetaService
    {
        private readonly FeedbackService m_FeedbackService = new FeedbackService();

        /// <inheritdoc/>
        public IFeedbackService FeedbackService
        {
            get { return m_FeedbackService; }
        }

        /// <summary>
        /// Gets or sets the state of the engineering system.
        /// </summary>
        public EngineeringSystemStates EngineeringSystemState { get; set; }

        /// <inheritdoc/>
        public IHwcnMetaService HwcnMetaService
        {
            get { return this; }
        }

        /// <summary>
        /// Gets the type registered under the name in the project of this context, or null.
        /// </summary>
        public IConfigObjectTypeInfo GetConfigObjectTypeInfo(string objectType, DlcVersion version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            CoreContext project = CorePersistence.GetProject(WorkingContext);
            return project?.FindType(objectType);
        }

        /// <inheritdoc/>
        public ICreateActionData CreateCreateActionData()
        {
            return new CreateActionData();
        }

        /// <inheritdoc/>
        public IActionManager CreateCreateActionManager()
        {
            return new CreateActionManager();
        }

        /// <summary>
        /// Makes an empty list of config objects; with <paramref name="unique"/> an object is added once only.
        /// </summary>
        public object CreateConfigObjectCollection(object owner, bool unique)
        {
            return new ConfigObjectCollection(unique);
        }

        private sealed class ConfigObjectCollection : IConfigObjectCollection
        {
            private readonly List<IConfigObject> m_Items = new List<IConfigObject>();
            private readonly bool m_Unique;

            public ConfigObjectCollection(bool unique)
            {
                m_Unique = unique;
            }

            public void Add(IConfigObject item)
            {
                if (!m_Unique || !m_Items.Contains(item))
                {
                    m_Items.Add(item);
                }
            }

            public IEnumerator GetEnumerator()
            {
                return m_Items.GetEnumerator();
            }
        }
    }
}
