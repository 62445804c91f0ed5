// Stand-in for the host's create actions: they make config objects of a type under a parent.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Meta;

namespace Siemens.Welrator.HwConfiguration.Basics.Basics.Actions
{
    /// <summary>
    /// What a create action makes.
    /// </summary>
    public interface ICreateActionData
    {
        /// <summary>Removes all items.</summary>
        void Reset();

        /// <summary>Binds the action to the context its messages go to; needed before Execute.</summary>
        void Init(IFeedbackContext feedbackContext);

        /// <summary>Adds an object of the type to make under the parent.</summary>
        ICreateActionItem AddItem(IConfigObjectTypeInfo typeInfo, IConfigObject parent);

        /// <summary>Gets the first item, or null.</summary>
        ICreateActionItem FirstItem { get; }
    }

    /// <summary>
    /// One object of a create action.
    /// </summary>
    public interface ICreateActionItem
    {
        /// <summary>Gets the object made, or null before the action ran or when it could not be made.</summary>
        IConfigObject Target { get; }
    }

    /// <summary>
    /// Executes actions.
    /// </summary>
    public interface IActionManager
    {
        /// <summary>Executes the create action; gives the number of objects made.</summary>
        int Execute(ICreateActionData data);
    }

    internal sealed class CreateActionData : ICreateActionData
    {
        private readonly List<CreateActionItem> m_Items = new List<CreateActionItem>();

        internal IFeedbackContext FeedbackContext { get; private set; }

        internal IReadOnlyList<CreateActionItem> Items
        {
            get { return m_Items; }
        }

        public ICreateActionItem FirstItem
        {
            get { return m_Items.FirstOrDefault(); }
        }

        public void Reset()
        {
            m_Items.Clear();
            FeedbackContext = null;
        }

        public void Init(IFeedbackContext feedbackContext)
        {
            FeedbackContext = feedbackContext ?? throw new ArgumentNullException(nameof(feedbackContext));
        }

        public ICreateActionItem AddItem(IConfigObjectTypeInfo typeInfo, IConfigObject parent)
        {
            var item = new CreateActionItem(typeInfo as ConfigObjectTypeInfo, parent);
            m_Items.Add(item);
            return item;
        }
    }

    internal sealed class CreateActionItem : ICreateActionItem
    {
        internal CreateActionItem(ConfigObjectTypeInfo typeInfo, IConfigObject parent)
        {
            TypeInfo = typeInfo;
            Parent = parent;
        }

        internal ConfigObjectTypeInfo TypeInfo { get; }

        internal IConfigObject Parent { get; }

        public IConfigObject Target { get; internal set; }
    }

    internal sealed class CreateActionManager : IActionManager
    {
        /// <summary>
        /// Makes each item's object under its parent, linked as a child; an item without a type or a
        /// living parent is logged as not made.
        /// </summary>
        public int Execute(ICreateActionData data)
        {
            var createData = data as CreateActionData ?? throw new ArgumentException("Not a create action.", nameof(data));
            if (createData.FeedbackContext == null)
            {
                throw new InvalidOperationException("The create action was not initialised.");
            }

            int made = 0;
            foreach (CreateActionItem item in createData.Items)
            {
                ICoreObject parent = item.Parent?.CoreObject;
                if (item.TypeInfo == null || parent == null || parent.IsDeleted)
                {
                    createData.FeedbackContext.Log("Siemens.Automation.Actions", "CreateFailed", DisplayStrategy.Output, new MessageCellParameters(item.Parent, item.TypeInfo?.ObjectType));
                    continue;
                }

                CoreContext project = CoreContext.Of(parent);
                item.Target = project.CreateObject(item.TypeInfo, string.Empty, project.UniqueValue(parent, "Name", item.TypeInfo.ObjectType, null), parent, RelationId.Children);
                made++;
            }

            return made;
        }
    }
}
