using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// The property container for an NCM Grid item.
    /// </summary>
    public class NcmGridPropertyContainer
    {
        private NcmGridItem m_Owner;
        /// <summary>
        /// Keyed by each adapter's PropertyName, which is the column header.
        /// </summary>
        private Dictionary<string, NcmGridPropertyAdapter> m_Props;

        #region Public Events
        /// <summary>
        /// Event handler for the PropertyChanged-Event.
        /// </summary>
        public event System.EventHandler<NcmGridPropertySetEventArgs> PropertyChanged;

        /// <summary>
        /// Event handler for the UpdateCellProperties-Event.
        /// </summary>
        public event System.EventHandler<NcmGridConfigCellEventArgs> UpdateCellProperties;
        #endregion
        /// <summary>Create the container and associate it with owner.</summary>
        /// <param name="owner">The Owner object.</param>
        /// <param name="canChangeOwner">true to allow a change to the owner.</param>
        public NcmGridPropertyContainer(NcmGridItem owner, bool canChangeOwner = false)
        {
            this.m_Props = new Dictionary<string, NcmGridPropertyAdapter>();
            this.m_Owner = owner;
            this.CanChangeOwner = canChangeOwner;
        }

        /// <summary>
        /// Get the adapter via its name (property).
        /// </summary>
        public NcmGridPropertyAdapter this[string propertyName]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown name; use Contains to test first.
                return this.m_Props[propertyName];
            }
        }

        /// <summary>
        /// Gets the Owner.
        /// </summary>
        public NcmGridItem Owner
        {
            get
            {
                return this.m_Owner;
            }
        }

        /// <summary>
        /// indicate if it's possible to change the row associated with this property container
        /// </summary>
        public bool CanChangeOwner { get; }

        /// <summary>
        /// Duplicate container for new row
        /// </summary>
        /// <param name="item">the new owner for the cloned container</param>
        /// <returns>the new property container</returns>
        public NcmGridPropertyContainer CloneFor(NcmGridItem item)
        {
            // The clone keeps the CanChangeOwner setting but gets new adapters bound to the new
            // item. Event subscribers of this container are not carried over.
            var clone = new NcmGridPropertyContainer(item, this.CanChangeOwner);

            foreach (var kvp in m_Props)
            {
                // Goes through Add, so the container subscribes to each cloned adapter's events.
                clone.Add(kvp.Value.CloneFor(item));
            }

            return clone;
        }

        /// <summary>
        /// checks if the container contains an certain member
        /// </summary>
        /// <param name="member">The name of the member</param>
        /// <returns>true if the container contains the member</returns>
        public bool Contains(string member)
        {
            return this.m_Props.ContainsKey(member);
        }

        /// <summary>
        /// adds a property adapter to the container
        /// </summary>
        /// <param name="propertyAdapter">The property adapter to add.</param>
        public void Add(NcmGridPropertyAdapter propertyAdapter)
        {
            if (propertyAdapter != null)
            {
                propertyAdapter.PropertyWrite += this.OnPropertySet;
                propertyAdapter.UpdateCellProperties += this.OnCellUpdate;
                // A duplicate PropertyName throws ArgumentException. At that point the event
                // handlers are already attached to the rejected adapter.
                this.m_Props.Add(propertyAdapter.PropertyName, propertyAdapter);
            }
        }

        /// <summary>
        /// calls initConditionalSettings for all properties of the container
        /// </summary>
        public void InitPropertyAdapterConditionals()
        {
            foreach (KeyValuePair<string, NcmGridPropertyAdapter> item in this.m_Props)
            {
                item.Value.InitConditionalSettings();
            }
        }

        /// <summary>
        /// change owner of the properties if the container is able to switch owner. method is only a
        /// small and efficient helper for changing owner without removing and adding properties.
        /// </summary>
        /// <param name="newOwner">the new owner</param>
        /// <param name="silent">true = do not call refresh</param>
        public void ChangeOwner(NcmGridItem newOwner, bool silent)
        {
            // When owner change is not allowed, the call is ignored without notice. The owner
            // stored in this container is never updated, even when it is allowed.
            if (this.CanChangeOwner)
            {
                foreach (KeyValuePair<string, NcmGridPropertyAdapter> item in this.m_Props)
                {
                    item.Value.ChangeOwner(newOwner, silent);
                }
            }
        }

        /// <summary>
        /// Calls the revalidation of all its properties.
        /// </summary>
        public void UpdateAll()
        {
            foreach (KeyValuePair<string, NcmGridPropertyAdapter> item in this.m_Props)
            {
                item.Value.ReValidate();
            }
        }

        /// <summary>
        /// Calls the revalidation of all its properties, apart of the given one.
        /// </summary>
        /// <param name="attributeName">The Name of the attribute which does not need a revalidation.</param>
        public void UpdateAllExcept(string attributeName)
        {
            if (this.m_Props == null)
            {
                return;
            }

            foreach (KeyValuePair<string, NcmGridPropertyAdapter> item in this.m_Props)
            {
                // A null or empty name skips nothing, so every adapter is revalidated.
                if (!string.IsNullOrEmpty(attributeName) && attributeName.Equals(item.Key))
                {
                    continue;
                }

                item.Value.ReValidate();
            }
        }

        private void OnCellUpdate(object sender, NcmGridConfigCellEventArgs e)
        {
            if (this.UpdateCellProperties != null)
            {
                this.UpdateCellProperties(this, e);
            }
        }

        private void OnPropertySet(object sender, NcmGridPropertySetEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                // Forwards the adapter's args object, so Handled and Written set by these
                // subscribers reach the adapter that raised the write.
                this.PropertyChanged(this, e);
            }
        }
    }
}
