using System.Collections.Generic;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Binds one NcmGridItem to the grid and creates its property container lazily through the
    /// controller.
    /// </summary>
    public class NcmGridRow
    {
        /// <summary>
        /// The preferred way of accessing the item of a row.
        /// </summary>
        private NcmGridItem m_Item;

        /// <summary>
        /// The Container is kept deep inside, because it should normally not 
        /// be used outside of NCMGridRow for performance reasons.
        /// </summary>
        private NcmGridPropertyContainer m_Container;

        /// <summary>The NcmGridController owning the NcmGridRow.
        /// </summary>
        private readonly NcmGridController m_Controller;

        /// <summary>
        /// Provides access to the row's index in the collection.</summary>
        /// <value>The index.</value>
        public int Index { get; set; }

        /// <summary>
        /// Reserved for extensions in future versions. 
        /// </summary>
        public object Batch { get; set; }

        /// <summary>
        /// Gets or sets the property container.
        /// If this property is called and the row is lazy, this will create the container.
        /// </summary>
        public NcmGridPropertyContainer Container
        {
            get
            {
                if (this.m_Container == null)
                {
                    // The controller is expected to assign the container back through the
                    // Container setter. If it does not, null is returned and the next read tries
                    // again.
                    this.m_Controller.SetPropertyAdapterForItem(this, this.m_Item, true);
                }

                return this.m_Container;
            }

            set
            {
                // The item is taken from the container's owner, so the row and container cannot
                // disagree. A null container also clears the item.
                this.m_Item = value != null ? value.Owner : null;
                this.m_Container = value;

                foreach (System.Collections.Generic.KeyValuePair<string, ObjectAttribute> item in this.ObjectAttributes)
                {
                    // Each attribute key must exist in the new container, otherwise the indexer
                    // throws KeyNotFoundException.
                    item.Value.PropertyAdapter = this.m_Container != null ? this.m_Container[item.Key] : null;
                }
            }
        }

        /// <summary>Managed access to the underlying item for this row.
        /// One row always bound with exact one item of type NcmGridItem.
        /// </summary>
        public NcmGridItem Item
        {
            get
            {
                return this.m_Item;
            }
            set
            {
                NcmGridItem oldItem = this.m_Item;

                this.m_Item = value;

                if (this.m_Container != null)
                {
                    // The same item refreshes in place; a different item rebinds, either by
                    // changing the owner or by creating a new container.
                    if (oldItem == this.m_Item)
                    {
                        this.m_Container.UpdateAll();
                    }
                    else
                    {
                        if (this.m_Container.CanChangeOwner)
                        {
                            this.m_Container.ChangeOwner(this.m_Item, false);
                        }
                        else
                        {
                            // The controller creates a new container here, so the UpdateAll below
                            // runs on that new container, not the old one.
                            this.m_Controller.SetPropertyAdapterForItem(this, this.m_Item, true);
                            this.m_Container.UpdateAll();
                        }
                    }
                }
            }
        }

        /// <summary>Indicates if the NcmGridRow is lazy, i.e. its property container has not been created yet.
        /// </summary>
        public bool IsLazy
        {
            get { return this.m_Container == null; }
        }

        /// <summary>Dictionary between individual columns and the attributes bound to their property adapters.
        /// </summary>
        public Dictionary<string, ObjectAttribute> ObjectAttributes { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">The grid item.</param>
        /// <param name="controller">The controller(only access to the column factory and the backend (store...)).</param>
        internal NcmGridRow(NcmGridItem item, NcmGridController controller)
        {
            this.ObjectAttributes = new Dictionary<string, ObjectAttribute>();
            // Runs before m_Controller is assigned. This is safe only because m_Container is still
            // null here, so the setter never reaches the controller.
            this.Item = item;
            this.m_Controller = controller;
            this.m_Container = null;
        }

        /// <summary>
        /// Clear the column specific columns and info.
        /// </summary>
        internal void ClearColumnSpecifics()
        {
            this.ObjectAttributes.Clear();

            // Makes the row lazy again, so the next Container read rebuilds the adapters for the
            // current columns.
            this.m_Container = null;
        }
    }
}
