using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Base class for a grid row; the virtual members default to a flat row that is not expanded,
    /// has no parent or children, sits at level 0 and may be deleted.
    /// </summary>
    public abstract class NcmGridItem
    {
        public abstract void Serialize(BlobCreator creator);

        /// <summary>
        /// NCM: #1 Adding/Removing session and port objects in or from blob.
        /// [XmlInclude] documentation (especially "best practices" paragraph) won't work
        /// anyway because we don't know how the port class will be extended.
        /// Whenever the contents of a blob change, the version must be increased,
        /// whereby the adapter must be able to handle all previous versions.
        /// </summary>
        /// <param name="creator"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public abstract bool Deserialize(BlobCreator creator, int version);

    #region ExpandCollapse

        /// <summary>
        /// Expand or collapse is available when an item has children
        /// </summary>
        public virtual bool Expanded
        {
            get { return false; }
            // The setter does nothing, so Expanded stays false unless a subclass overrides both
            // accessors.
            set { ; }
        }

        /// <summary>
        /// List of child items
        /// </summary>
        public virtual List<NcmGridItem> Children
        {
            get { return null; }
        }
    #endregion

    #region DragDrop

        /// <summary>
        /// The NcmGridController deals with a flat list instead of a tree.
        /// With this property the parent / child relationship can be read and set. (if only the propertyadapter needs this hierachy)
        /// </summary>
        public virtual NcmGridItem Parent
        {
            get { return null; }

            set { ; }
        }

        /// <summary>
        /// helper function to avoid cycles if dragging parent item to child item
        /// </summary>
        /// <param name="ancestor"></param>
        /// <returns></returns>
        public Boolean IsDescendantOf(NcmGridItem ancestor)
        {
            // The loop walks the whole parent chain even after a match and keeps going until it
            // reaches a null parent, so a cycle in Parent never ends it.
            NcmGridItem currentAncestor = this.Parent;
            bool result = false;
            while (currentAncestor != null)
            {
                // Items are compared by reference; an item is never its own descendant, because
                // the walk starts at its parent.
                if (currentAncestor == ancestor)
                    result = true;
                currentAncestor = currentAncestor.Parent;
            }
            return result;
        }

        /// <summary>
        /// This property is used for Drag&amp;Drop. The hierarchy level 'off' would be 0 and goes upwards until 1,2,3,...
        /// </summary>
        public virtual int HierarchyLevel
        {
            get { return 0; }
            set { ; }
        }
        
        /// <summary>
        /// Within drag&amp;drop the child items need an update of their hierarchy level.
        /// </summary>
        /// <param name="newLevel"></param>
        public virtual void PropagateHierarchyLevel(int newLevel)
        { ; }
    #endregion

    #region Delete
        /// <summary>
        /// Do some clean up. For example clean up previous remote interface objects.
        /// </summary>
        /// <remarks>
        /// This method is called when an entry of the grid is deleted. There could be 2 reason for deleting the entry:
        /// 1) Another entry is declared as the same, means the interface object is the same but the data will change
        /// 2) The user marked one or more entry for deleting and chose to save the changes
        /// 
        /// This method in the base class simply does nothing but must be overridden if special handling is needed.
        /// </remarks>
        /// <param name="workingContext"></param>
        /// <returns>if true, entry is deleted, else never deleted</returns>
        public virtual bool OnDelete(IWorkingContext workingContext)
        { return true; }

        /// <summary>
        /// Queried by the GUI and controller just before deletion.
        /// There could be entries that can not be deleted (for example the controller could be the default controller)
        /// </summary>
        /// <returns>Returns if this data set can be deleted</returns>
        public virtual bool DeleteAllowed()
        { return true; }
    #endregion

        /// <summary>
        /// Is the Member browsable, used in the PropertyGrid
        /// </summary>
        /// <param name="memberName"></param>
        /// <returns>true, if nothing should change</returns>
        public virtual bool GetMemberBrowsable(string memberName)
        { return false; }

        /// <summary>
        /// Is the Member ReadOnly, used in the PropertyGrid
        /// </summary>
        /// <param name="memberName"></param>
        /// <returns>true, if nothing should change</returns>
        public virtual bool GetMemberReadOnly(string memberName)
        { return false; }

        /// <summary>
        /// Is the Member enabled, used in the propertygrid
        /// </summary>
        /// <param name="memberName"></param>
        /// <returns>true, if nothing should change</returns>
        public virtual bool GetMemberEnable(string memberName)
        { return true; }
    }
}
