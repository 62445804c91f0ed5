using Siemens.Automation.ObjectFrame;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Base class for grid item factories (controller plugins). Derived classes may override CreateColumnDescriptions
    /// for creating their column descriptions. GetPropertyContainer provides the property container for a given
    /// NcmGridItem, the HasGridBorder method defines if the grid has a border.
    ///
    /// The following methods can be overridden by derived classes:<br></br>
    /// - IsRemoveAllowed
    /// - ShowResizeHelpColumn
    /// - IsColumnReorderAllowed
    /// </summary>
    public abstract class NcmGridItemFactory : IDisposable
    {
        /// <summary>
        /// Built lazily by CreateColumns and rebuilt whenever it is null, RefreshColumnDescription
        /// is true or a rebuild is forced; null again after Dispose.
        /// </summary>
        private List<NcmGridColumnDescription> m_ColumnDescs;
        /// <summary>
        /// Lookup cache keyed by column header. It is filled after each rebuild and on hits found
        /// by SearchList, and cleared whenever the list is rebuilt so no stale description
        /// survives.
        /// </summary>
        private Dictionary<string, NcmGridColumnDescription> m_NamedColumnDescs;

        /// <summary>
        /// Set once through the Container property and disposed with the factory, so the factory
        /// owns it.
        /// </summary>
        private NcmGridContainer m_Container;

        /// <summary>
        /// Guards Dispose(bool) so a second call does nothing.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// Default constructor
        /// </summary>
        protected NcmGridItemFactory()
        {
            // Created here so CreateColumns and Column(string) can use it before any column list
            // exists.
            this.m_NamedColumnDescs = new Dictionary<string, NcmGridColumnDescription>();
        }

        #region Virtual Methods
        /// <summary>
        /// method to provide textual column descriptions. derived classes implement this method for setting their specific columns.
        /// </summary>
        protected abstract void CreateColumnDescriptions();

        /// <summary>
        /// virtual method provides hierarchical support. if true, grid with offer a hierarchical representation of its items.
        /// default is false, so hierarchical is switched off.
        /// </summary>
        /// <returns>True if hierarchy is supported.</returns>
        public virtual bool HierarchySupported()
        {
            return false;
        }

        /// <summary>
        /// Allow only storing complete rows and columns in clipboard
        /// </summary>
        /// <returns></returns>
        public virtual bool BlockChildrenSelection()
        {
            return true;
        }

        /// <summary>
        /// virtual method to query if multiple selection should be enabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool EnableMultipleSelection()
        {
            return true;
        }

        /// <summary>
        /// virtual method to give the HierarchyArrowPosition.
        /// if not overriden in derived classes, the header of the first column defined is used.
        /// </summary>
        /// <returns>HierarchyArrowPosition</returns>
        public virtual string HierarchyArrowPosition()
        {
            // ColumnDescs runs CreateColumns first, so the list is only null once the factory is
            // disposed. An empty list is not checked, and index 0 would then throw
            // ArgumentOutOfRangeException.
            if (ColumnDescs != null)
            {
                return ColumnDescs[0].Header;
            }
            return  "";
        }

        /// <summary>
        /// Virtual method to allow server-side stuff to be done before storing. Can do transparent fixups before the data is stored, such as filling hidden columns.<br></br>
        ///
        /// in some cases there is stuff to be done to the items before they can be stored to the server:
        /// grids may have data in blobreferences, which can only be stored using a Blobcreator->StoreBlob. This method allows this to happen
        /// transparently before storing the items to the server.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="creator"></param>
        public virtual void PreStoreActions(List<NcmGridItem> items, BlobCreator creator)
        {
        }

        /// <summary>
        /// virtual preloadAction allow transparent fixup before storing the data in the item.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="creator"></param>
        public virtual void PreLoadActions(List<NcmGridItem> items, BlobCreator creator)
        {
        }

        /// <summary>
        /// Post-Load - Actions. Used to fill in/preprocess additional items.
        /// </summary>
        /// <param name="items">List of the loaded items</param>
        /// <param name="version">Version number of the loaded items</param>
        public virtual void PostLoadActions(List<NcmGridItem> items, int version)
        {
        }

        /// <summary>
        /// virtual creation method - can be used to initialize special controls.
        /// </summary>
        /// <param name="creator">The blob creator.</param>
        /// <returns>The created row.</returns>
        public virtual NcmGridItem Default(BlobCreator creator)
        {
            // This overload and the next one chain down to the abstract Default(), so a derived
            // class needs to override only the level it cares about.
            return Default();
        }

        /// <summary>
        /// virtual creation method
        /// </summary>
        /// <param name="creator">The blob creator.</param>
        /// <param name="version">The grid version.</param>
        /// <returns>The created row.</returns>
        public virtual NcmGridItem Default(BlobCreator creator, int version)
        {
            return Default(creator);
        }

        /// <summary>
        /// optional virtual method for custom implementations
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="args">arguments</param>
        /// <param name="item">row where button was clicked</param>
        /// <returns>returns if button was handled</returns>
        public virtual bool OnButtonClicked(object sender, EditorEventArgs args, NcmGridItem item)
        {
            return false;
        }

        /// <summary>
        /// Edit the context menu to be shown to the user.
        /// </summary>
        /// <param name="contextMenu">Context menu.</param>
        /// <param name="item">Item for which the menu will be shown. Null if the menu is for an empty row.</param>
        public virtual void EditRowHeaderContextMenu(IContextMenu contextMenu, NcmGridItem item)
        {
        }

        /// <summary>
        ///  Edit the context column header menu to be shown to the user.
        /// </summary>
        /// <param name="contextMenu">Context menu.</param>
        /// <param name="columnIdentifier">Identifies the column that the menu appears for.</param>
        public virtual void EditColumnHeaderContextMenu(IContextMenu contextMenu, string columnIdentifier)
        {
        }

        /// <summary>
        /// Edit the context menu to be shown to the user.
        /// </summary>
        /// <param name="contextMenu">Context menu.</param>
        /// <param name="item">Item for which the menu will be shown. Null if the menu is for an empty row.</param>
        /// <param name="columnIdentifier">Identifies the column that the menu appears for.</param>
        public virtual void EditContextMenu(IContextMenu contextMenu, NcmGridItem item, string columnIdentifier)
        {
        }

        /// <summary>
        /// Defines whether the hidden dummy column, which fills the remaining space when the other columns are not wide enough, is shown.
        /// </summary>
        /// <returns>Will return true by default</returns>
        public virtual bool ShowResizeHelpColumn()
        {
            return true;
        }

        /// <summary>
        /// Provide the information whether the grid should have a boarder.
        /// Default: true
        /// </summary>
        /// <returns>true if the grid should have boarders, false otherwise.</returns>
        public virtual bool HasGridBorder()
        {
            return true;
        }

        /// <summary>
        /// Provide the information whether the grid should be enabled.
        /// </summary>
        /// <returns>True if the grid should be enabled.</returns>
        public virtual bool IsGridEnabled()
        {
            return true;
        }

        /// <summary>
        /// virtual method, returns whether items from this grid model can be deleted - this disables the remove action and the menu entry
        /// </summary>
        /// <param name="itemList">A list of invidividual items.</param>
        /// <returns>If remove is allowed.</returns>
        public virtual bool IsRemoveAllowed(List<NcmGridItem> itemList)
        {
            return true;
        }

        /// <summary>
        /// Provide the information whether the specialized input row should get filled with the result of the Default() - method. Default is true.
        /// </summary>
        /// <returns>True if to use the default input row.</returns>
        public virtual bool UsesDefaultInputRow()
        {
            return true;
        }

        /// <summary>
        /// Provide the information whether rows or columns of the grid are the primary axis. Default is true (rows primary).
        /// In default mode the grid is configured as being row-oriented. Each Item is represented as a row with multiple columns.
        /// If alternatively the virtual method is overridden and returns false, the grid is not row-, but column-oriented. Then each column is representing an item,
        /// and each NcmGridColumnDescription defines an attribute for each item.
        /// </summary>
        /// <returns>if false is returned, grid is column oriented, each column is representing an item with its attributes.</returns>
        public virtual bool IsRowOriented()
        {
            return true;
        }

        /// <summary>
        ///   Provide the information whether the drag and drop of columns is allowed.
        /// </summary>
        /// <returns>True if a column can be dragged to change the order of the columns.</returns>
        public virtual bool IsColumnReorderAllowed()
        {
            return false;
        }

        /// <summary>
        ///  If false the column header will be hidden.<br></br>
        ///  If true, the column header will be displayed which is the default, but can make obstacles for specific purposes.
        ///  Example: For column oriented grids, the column header can be misleading, because its text is not assigned to the column data.
        ///  </summary>
        ///  <returns>true if the column header should be visible.</returns>
        public virtual bool ShowColumnHeader()
        {
            return true;
        }


        /// <summary>
        ///  If false the row header will be hidden.<br></br>
        ///  If true, the row header will be displayed which is the default, but can make obstacles for specific purposes.
        ///  </summary>
        ///  <returns>True if the row header should be visible.</returns>
        public virtual bool ShowRowHeader()
        {
            return true;
        }

        /// <summary>
        /// Callback for starting selection.
        /// </summary>
        /// <param name="args">Probably contains some information that may help to decide</param>
        /// <param name="source">Source is an enumeration and may be NcmGridRow, NcmGridAdapter, ...</param>
        public virtual void OnStartSelection(SelectEventArgs args, SelectionSource source)
        {
        }

        /// <summary>
        /// Method is called when one cell in an adapter is selected.
        /// </summary>
        /// <param name="args">Should contain the selected rows, cells</param>
        /// <param name="source"> Source is an enumeration and may be NcmGridRow, NcmGridAdapter, ...</param>
        public virtual void OnSelection(SelectEventArgs args, SelectionSource source)
        {
        }

        /// <summary>
        /// For own handling of selection override the virtual method select.
        /// </summary>
        /// <returns>The selection query arguments filled by the subscribers of SelectionQuery.</returns>
        public virtual NcmGridSelectionQueryArgs Select()
        {
            // A fresh args object each call, so no subscriber sees the selection left behind by an
            // earlier query. With no subscribers the result has an empty SelectedItems list and
            // Handled false.
            NcmGridSelectionQueryArgs res = new NcmGridSelectionQueryArgs();

            if (SelectionQuery != null)
            {
                SelectionQuery(this, res);
            }

            return res;
        }

        /// <summary>
        /// virtual method to query for an maximum number of rows. This is suitable for limited sized grid models and leads to a fixed number of rows displayed.
        /// </summary>
        /// <returns>the maximum number of rows</returns>
        public virtual int MaxRowCount
        {
            get
            {
                // Zero is the base value and stands for no row limit from this factory.
                return 0;
            }
        }

        /// <summary>
        /// virtual method to query for refreshing the column descriptions
        /// Derived classes should return true when they need a refresh for their columns after refresh of grid
        /// </summary>
        public virtual bool RefreshColumnDescription
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// virtual method to query for disabling the property container reuse
        /// if you need to replace for example the column type of a specific attribute
        /// or you need more specific context menus,
        /// disable reusing the property container.
        /// </summary>
        /// <returns>whether property container of grid should be disabled for reuse</returns>
        public virtual bool DisablePropertyContainerReuse
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// virtual method to avoid the execution of attributes set by commands.
        /// </summary>
        /// <returns>True if the execution of attributes set by commands should be avoided.</returns>
        public virtual bool SetOutsideCommand
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// is called when a blob is about to be read from CoreObj. Implementor may derive a new blob from
        /// given blob with new blob type. base implementation returns blob without further actions
        /// </summary>
        /// <param name="blob">original blob</param>
        /// <returns>derived blob</returns>
        public virtual CoreBlob PrepareBlobToRead(CoreBlob blob)
        {
            return blob;
        }

        /// <summary>
        /// is called when a blob is about to be written into CoreObj. Implementor may derive a new blob from
        /// given blob with new blob type. base implementation returns blob without further actions
        /// </summary>
        /// <param name="blob">original blob</param>
        /// <returns>derived  blob </returns>
        public virtual CoreBlob PrepareBlobToWrite(CoreBlob blob)
        {
            return blob;
        }

        /// <summary>
        /// Provide a tooltip for a row.
        /// </summary>
        /// <param name="item">Row.</param>
        /// <param name="args">ToolTipInfoEvent.</param>
        public virtual void ProvideRowTooltip(NcmGridItem item, ToolTipInfoEventArgs args)
        {
        }

        /// <summary>
        /// virtual function which is called in order to have an special implemented itemhash.
        /// If the function returns null the normal itemhash will be used.
        /// </summary>
        /// <param name="columnIdentifier">The column that the itemhash is needed for.</param>
        /// <param name="owner">Provides the relation of the items.</param>
        /// <returns>Returns a customized itemhash of the column.</returns>
        public virtual ItemHashtable GetItemHash(string columnIdentifier, NcmGridItem owner)
        {
            return null;
        }

        /// <summary>
        /// Method is called after items are deleted.
        /// </summary>
        /// <param name="deletedItems">A list of the deleted items.</param>
        public virtual void OnPostDelete(ICollection<NcmGridItem> deletedItems)
        {
        }

        /// <summary>
        /// Hook is called after grid is rebuilt.
        /// </summary>
        public virtual void OnGridRebuild()
        {
        }

        /// <summary>
        /// virtual method to query if grid has to be refresh/rebuild after Delete of Item.
        /// default is to return false.
        /// </summary>
        /// <returns>If Refresh is needed after delete.</returns>
        public virtual bool RefreshGridAfterDelete()
        {
            return false;
        }

        /// <summary>
        /// virtual method to allow/implement filtering new items to be added to a grid
        /// </summary>
        /// <returns>List of Funcs which take a NcmGridItem and returns a bool </returns>
        public virtual List<Func<NcmGridItem, bool>> FilterList()
        {
            // An empty list means no filter is applied to new items.
            return new List<Func<NcmGridItem, bool>>();
        }

        /// <summary>
        /// virtual method to query for GridEngine support of drag and drop
        /// </summary>
        /// <returns>whether grid supports drag and drop</returns>
        public virtual bool SupportsDragAndDrop()
        {
            return false;
        }

        /// <summary>
        /// virtual method to query for allowing begin of drag and drop operation
        /// </summary>
        /// <param name="args">the begin drag args</param>
        /// <param name="selectedRows">list of currently selected rows</param>
        /// <returns>whether to allow drag and drop at all (mouse gets static icon)</returns>
        public virtual bool OnDragBegin(BeginDragEventArgs args, List<NcmGridItem> selectedRows)
        {
            return false;
        }

        /// <summary>
        /// virtual callback for drag and drop over event
        /// </summary>
        /// <param name="args">drag and drop arguments</param>
        /// <param name="targetRow">row under the mouse pointer - can be null</param>
        /// <param name="targetColumn">column under the mouse pointer - can be null</param>
        /// <param name="fromThisGrid">source is this grid</param>
        public virtual void OnDragOver(DragEventArgs args, NcmGridItem targetRow, string targetColumn,
            bool fromThisGrid)
        {
        }

        /// <summary>
        /// virtual callback to determine the effect of the drop event
        /// </summary>
        /// <param name="args">drag and drop arguments</param>
        /// <param name="targetRow">row under the mouse pointer - can be null</param>
        /// <param name="targetColumn">column under the mouse pointer - can be null</param>
        /// <param name="fromThisGrid">source is this grid</param>
        public virtual void OnDragDrop(DragEventArgs args, NcmGridItem targetRow, string targetColumn,
            bool fromThisGrid)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Provides public access to container with storage information for the grid.<br></br>
        /// The container can only be set once; further assignments are ignored.
        /// </summary>
        public NcmGridContainer Container
        {
            get
            {
                return this.m_Container;
            }

            // Assignments after the first non-null value are ignored without notice. Assigning
            // null while still unset leaves the property open for a later value.
            set
            {
                if (this.m_Container == null)
                {
                    this.m_Container = value;
                }
            }
        }

        /// <summary>
        /// Provides access to the column descriptions.
        /// </summary>
        public List<NcmGridColumnDescription> ColumnDescs
        {
            get
            {
                // Every read may rebuild the columns. If RefreshColumnDescription is true, each
                // access creates new description objects, so references held from an earlier read
                // can go stale.
                this.CreateColumns();
                return this.m_ColumnDescs;
            }
        }
        #endregion

        #region Public Events

        /// <summary>
        /// Event to subscribe to the selection methods query.
        /// </summary>
        public event EventHandler<NcmGridSelectionQueryArgs> SelectionQuery;

        #endregion

        #region Public Methods

        /// <summary>
        /// Provides the version of the grid items.
        /// </summary>
        /// <returns>The version number.</returns>
        public abstract int Version();

        /// <summary>
        /// Provides a property container for a given grid item.
        /// </summary>
        /// <param name="item">The grid item.</param>
        /// <param name="handler">The event handler.</param>
        /// <returns>The property container for the item.</returns>
        public abstract NcmGridPropertyContainer GetPropertyContainer(
            NcmGridItem item, EventHandler<NcmGridPropertySetEventArgs> handler);

        /// <summary>
        /// Default creation method. Can initialize the contained columns and propose a default row content for the input row.
        /// </summary>
        /// <returns>An instance of the grid item type that this factory is specific for.</returns>
        public abstract NcmGridItem Default();

        /// <summary>
        /// Provides the grid item factory name which is used to specify a property container.
        /// </summary>
        /// <value>The item name.</value>
        public abstract string ItemName { get; }

        /// <summary>
        /// provides access to textual column descriptions.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <returns>Specified column.</returns>
        public NcmGridColumnDescription Column(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..Count-1. There is no null
            // check like the one in the name lookup.
            return this.ColumnDescs[index];
        }

        /// <summary>
        /// provides access to textual column descriptions.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns>Specified column.</returns>
        public NcmGridColumnDescription Column(string columnName)
        {
            this.CreateColumns();
            NcmGridColumnDescription res;

            // A miss in the cache falls back to a linear scan that also adds the hit to the cache.
            // The result is null if no header matches.
            if (!m_NamedColumnDescs.TryGetValue(columnName, out res))
            {
                return SearchList(columnName, true);
            }
            else
            {
                return res;
            }
        }

        /// <summary>
        /// Initially create the columns, if needed.
        /// </summary>
        /// <param name="force">If the columns should be forcefully created.</param>
        public void CreateColumns(bool force = false)
        {
            // The non-short-circuit | still evaluates force, which is harmless because it is a
            // plain bool. RefreshColumnDescription is only read while m_ColumnDescs is non-null.
            if ((this.m_ColumnDescs == null || this.RefreshColumnDescription) | force)
            {
                // The list is replaced before CreateColumnDescriptions runs, so the derived
                // implementation adds its columns to a fresh empty list.
                this.m_ColumnDescs = new List<NcmGridColumnDescription>();
                // The dictionary is null only after Dispose.
                if (this.m_NamedColumnDescs != null)
                {
                    this.m_NamedColumnDescs.Clear();
                }

                this.CreateColumnDescriptions();

                // Must come after CreateColumnDescriptions, because the cache is built from the
                // list that method has just filled.
                this.UpdateNamedCollection();
            }
        }

        #endregion


        #region IDisposable Member

        /// <summary>
        /// Public accessor for Dispose()
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization even though no finalizer is declared here, which keeps the
            // standard pattern for derived classes.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Actual work Dispose method, while bool 'disposing' indicates if 
        /// the call comes from Dispose()
        /// </summary>
        /// <param name="disposing">If the dispose is called from the Dispose Method</param>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing is released on the finalizer path (disposing false); all cleanup is managed
            // objects.
            if (disposing && !this.m_IsDisposed)
            {
                if (this.m_ColumnDescs != null)
                {
                    this.m_ColumnDescs.Clear();
                    this.m_ColumnDescs = null;
                }

                if (this.m_NamedColumnDescs != null)
                {
                    this.m_NamedColumnDescs.Clear(); this.m_NamedColumnDescs = null;
                }

                this.m_IsDisposed = true;

                // The container is released last, after the flag is set, so a re-entrant Dispose
                // from the container returns at once.
                if (this.m_Container != null)
                {
                    this.m_Container.Dispose();
                    this.m_Container = null;
                }
            }
        }

        #endregion

        private void UpdateNamedCollection()
        {
            if (this.m_ColumnDescs == null)
            {
                return;
            }

            foreach (NcmGridColumnDescription desc in this.m_ColumnDescs)
            {
                string name = desc.Header;

                // When two columns share a header, only the first is reachable by name; later
                // duplicates stay in the list but get no cache entry.
                if (!this.m_NamedColumnDescs.ContainsKey(name))
                {
                    this.m_NamedColumnDescs.Add(name, desc);
                }
            }
        }

        /// <summary>
        /// The update parameter controls whether a hit is added to the name cache. Headers are
        /// compared with ordinal Equals, case-sensitive.
        /// </summary>
        private NcmGridColumnDescription SearchList(string columnName, bool update)
        {
            if (this.m_ColumnDescs != null)
            {
                foreach (NcmGridColumnDescription desc in this.m_ColumnDescs)
                {
                    // A null Header on a listed description throws NullReferenceException here.
                    if (desc.Header.Equals(columnName))
                    {
                        if (update && !this.m_NamedColumnDescs.ContainsKey(columnName))
                        {
                            this.m_NamedColumnDescs.Add(columnName, desc);
                        }

                        return desc;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Event or model update indication.
    /// This can be caused by property set events or changed model contents (including deletions).
    /// </summary>
    public class NcmGridModelUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as given, not copied, so the sender and every handler share the same list.
        /// </summary>
        private List<NcmGridItem> m_ItemList;
        private bool m_ItemsDeleted;

        /// <summary>
        /// Provides the list of changed items.
        /// </summary>
        public List<NcmGridItem> ItemList
        {
            get { return this.m_ItemList; }
        }

        /// <summary>
        /// Information if Items where deleted.
        /// </summary>
        public bool ItemsDeleted
        {
            get { return this.m_ItemsDeleted; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="items">List of changed items.</param>
        /// <param name="itemsDeleted">If items are deleted.</param>
        public NcmGridModelUpdateEventArgs(List<NcmGridItem> items, bool itemsDeleted)
        {
            this.m_ItemList = items;
            this.m_ItemsDeleted = itemsDeleted;
        }
    }
}
