using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Siemens.Automation.Basics;
using Siemens.Automation.UI;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.SettingsService;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AnchorMapper;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources;
using Siemens.Welrator.HwConfiguration.Basics;
using Siemens.Welrator.HwConfiguration.Basics.DlcManager;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    using Grid = Siemens.Automation.UI.Controls.Grid.Grid;
    using SelectionMode = Siemens.Automation.UI.Controls.Grid.SelectionMode;

    /// <summary>
    /// This class helps standard dialogs to handle a table within the dialog.
    /// NcmGridController compiles and starts an NcmGridController and wires it all together.
    /// This is the only class of the NcmGridController group which can be used from the outside via interface.
    /// </summary>
    internal class NcmGridController : IGridController, IControlProvider, IDisposable
    {
        #region members

        /// <summary>
        /// setting id of the current ui language
        /// </summary>
        private const string UILanguageSettingId = "_PREDEFINED/LANGUAGE/CURRENT_GUI_LANGUAGE";

        /// <summary>
        /// flags to store the current state
        /// </summary>
        [Flags]
        private enum State
        {
            /// <summary>
            ///  Idle is set after the construction of a new instance of NcmGridController.
            /// </summary>
            Idle = 0,

            /// <summary>
            ///  Init is the state during the construction of an instance of NcmGridController /// </summary>
            Init = 1,

            /// <summary>
            /// UpdatingUI is set as long as ui data is updated after a change of the ui language /// </summary>
            UpdatingUI = 2,

            /// <summary>
            /// Storing /// </summary>
            Storing = 4,

            /// <summary>
            /// ReloadBlocked is set while the view is refreshed after a commit and is used to avoid reloading the data /// </summary>
            ReloadBlocked = 8
        }

        /// <summary>
        /// Combination of State flags; Init and Idle bracket the constructor, UpdatingUI brackets a
        /// language refresh, Storing brackets Store, and ReloadBlocked brackets the refresh inside
        /// OnCommit.
        /// </summary>
        private State m_State;

        /// <summary>
        /// mFactory is a reference delegated by mContainer only for faster access. /// </summary>
        private NcmGridItemFactory m_Factory;

        /// <summary>
        /// mContainer fills and handles the data as well as mFactory does. /// </summary>
        protected NcmGridContainer m_Container;

        /// <summary>
        /// workingCtxProvider is necessary to create the Serviceprovider for the SingleView passed to the FactoryFunction /// </summary>
        private IServiceProvider m_WorkingCtxProvider;

        /// <summary>
        /// mWorkingContext is a reference to the working context which is kept during the lifetime of the working project
        /// </summary>
        private IWorkingContext m_WorkingContext;

        /// <summary>
        /// mView is the graphical representation of the data as a table in the dialog /// </summary>
        private INcmGridViewData m_View;

        /// <summary>
        /// mGridCommandTarget is the CommandTarget of the class and is handed to the grid /// </summary>
        private ICommandTarget m_GridCommandTarget;

        /// <summary>
        /// m_SortedList is the list of items sorted by the current sort criteria
        /// </summary>
        private List<NcmGridItem> m_SortedList;

        /// <summary>
        /// mSortedByColumn holds the column by which the grid is sorted
        /// </summary>
        private NcmGridColumnDescription m_SortedByColumn;

        /// <summary>
        /// mSortOrder holds a flag if sorting is ccending (false) or decending (true)
        /// </summary>
        private bool m_SortOrderReversed;

        /// <summary>
        /// m_FilteredList is the list of items fitting the filter criteria
        /// </summary>
        private List<NcmGridItem> m_FilteredList;

        /// <summary>
        /// mFilterPredicates holds the delegates for the filter criteria
        /// </summary>
        private List<Func<NcmGridItem, bool>> m_FilterPredicates;

        /// <summary>
        /// m_ExpandedList is the list of items filtered by the current expansion criteria
        /// </summary>
        private List<NcmGridItem> m_ExpandedList;

        #endregion

        #region constructor

        /// <summary>
        /// The constructor initializes everything in a way that the data from the container becomes processed in a way
        /// that it can be inserted to the Grid when a table should be build.
        /// </summary>
        /// <param name="container">Is the main member of this class which prepares the data as requested in the startup parameters </param>
        /// <param name="workingCtxProvider">Used to obtain the IWorkingContext used by the inline dlg /// </param>
        public NcmGridController(NcmGridContainer container, IServiceProvider workingCtxProvider)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            m_State = State.Init;

            m_Container = container;
            m_Container.CommitEvent += OnCommit;

            m_SortedList = null;
            m_SortedByColumn = null;
            m_SortOrderReversed = false;
            m_FilteredList = null;
            m_FilterPredicates = new List<Func<NcmGridItem, bool>>();

            m_Factory = m_Container.Factory;
            if (m_Factory != null)
            {
                m_Factory.SelectionQuery += OnSelectionQuery;
                m_FilterPredicates = m_Factory.FilterList();
            }

            m_WorkingCtxProvider = workingCtxProvider;
            m_WorkingContext = m_WorkingCtxProvider.GetService(typeof(IWorkingContext)) as IWorkingContext;

            RegisterCommandTarget();

            m_State = State.Idle;
        }

        #endregion

        #region general

        public INcmGridViewData View
        {
            get
            {
                if (m_View != null)
                {
                    return m_View;
                }

                // Columns are created before the view is built, and ListenToChange is turned on
                // only once a view exists; UnlinkView turns it off again.
                m_Factory.CreateColumns(true);

                m_View = new NcmGridVirtualView(this, m_WorkingCtxProvider, m_Factory);

                m_Container.ListenToChange = true;
                SetGridLayoutDefaultInputRow();
                SetGridEnableState();
                return m_View;
            }
        }

        /// <summary>
        /// garbage collection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// garbage collection helper
        /// </summary>
        /// <param name="explicitDisposing"></param>
        public void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
            {
                if (m_View != null)
                {
                    m_View.Dispose();
                    m_View = null;
                }

                if (m_Factory != null)
                {
                    m_Factory.Dispose();
                    m_Factory = null;
                }

                if (m_Container != null)
                {
                    m_Container.Dispose();
                    m_Container = null;
                }

                m_WorkingContext = null;

                if (m_SortedList != null)
                {
                    m_SortedList.Clear();
                }

                if (m_FilteredList != null)
                {
                    m_FilteredList.Clear();
                }

                if (m_FilterPredicates != null)
                {
                    m_FilterPredicates.Clear();
                }

                if (m_ExpandedList != null)
                {
                    m_ExpandedList.Clear();
                }
            }
        }

        /// <summary>
        /// Refresh tells the controller to refresh all data fitting to the current settings (filter, sort, expansion).
        /// Columns should be reloaded (for whatever external reason), but the selection should be done by the items
        /// (this can be important as the row indices might change while the committed items stay the same).
        /// </summary>
        /// <param name="refreshColumns">true: reinitializes the header of the grid /// </param>
        /// <param name="selectByItems">true: the selection will be remembered by (item, column)-tupels instead of (rowIndex, columnIndex)-tupels /// </param>
        public void Refresh(bool refreshColumns = false, bool selectByItems = false)
        {
            RefreshView(refreshColumns, selectByItems);
        }

        /// <summary>
        /// ClearSelection tells the grid to select nothing
        /// </summary>
        public void ClearSelection()
        {
            if (View != null)
            {
                View.ClearSelection();
            }
        }

        /// <summary>
        /// SelectItems chooses all belonging cells for eachitem, expanded rows are ignored
        /// If makeVisible is true, the (last selected)object` is made visible by scrolling
        /// </summary>
        public void SelectItems(IEnumerable<NcmGridItem> selection, bool makeVisible)
        {
            if (selection == null)
            {
                return;
            }

            // make filtering / removing more efficient
            HashSet<NcmGridItem> selectionSet = new HashSet<NcmGridItem>();
            foreach (NcmGridItem item in selection)
            {
                selectionSet.Add(item);
            }

            // find selection indices
            List<int> selectionIndices = new List<int>();
            // Only the visible, expanded list is searched, so selected items inside collapsed
            // parents or filtered out are skipped.
            for (int i = 0; i < m_ExpandedList.Count; i++)
            {
                if (selectionSet.Contains(m_ExpandedList[i]))
                {
                    selectionIndices.Add(i);
                }
            }
            object[] rows = new object[selectionIndices.Count];
            for (int i = 0; i < selectionIndices.Count; i++)
            {
                rows[i] = View.RowFromIndex(selectionIndices[i]);
            }
            // The whole row is selected by passing AllColumns.
            View.PeGrid.Body.SelectionManager.CreateSelection(AreaDescription.AllColumns, rows, makeVisible);
        }

        /// <summary>
        /// SetFilter applies the given predicates in addition to those defined by the factory.
        /// </summary>
        public void SetFilter(List<Func<NcmGridItem, bool>> predicates)
        {
            // Starts again from the factory's own predicates, so predicates from an earlier
            // SetFilter call are replaced, not added to.
            m_FilterPredicates = m_Factory.FilterList();

            if (predicates != null)
            {
                foreach (Func<NcmGridItem, bool> predicate in predicates)
                {
                    m_FilterPredicates.Add(predicate);
                }
            }

            ApplyFilter();
        }

        /// <summary>
        /// GetControl is a method following the concept of AnchorMapper, but this instance is not part of the mapping process itself.
        /// It is more or less a hidden entry of the PeGrid Grid in an NcmGridController
        /// </summary>
        /// <returns></returns>
        public Control GetControl()
        {
            return View.PeGrid;
        }

        public Grid Grid()
        {
            return View.PeGrid;
        }

        /// <summary>
        /// ReactsOnAttributeChange is used to check if a change sent to a dialog has any impact to this object.
        /// </summary>
        /// <param name="attribute"></param>
        public bool ReactsOnAttributeChange(string attribute)
        {
            // IsSessionReadOnly is accepted even while storing, so a change in read-only state
            // always reaches the grid.
            if ("IsSessionReadOnly".Equals(attribute))
            {
                return true;
            }

            if ((m_State & State.Storing) != 0)
            {
                return false;
            }

            return m_Container.AttributeName.Equals(attribute);
        }

        /// <summary>
        /// OnObjectChanged is the response to ReactsOnAttributeChange.
        /// It refreshes the view if requested by the factory and initializes the entity of this instance when suitable.
        /// </summary>
        public void OnObjectChanged()
        {
            if (m_Container == null || m_Container.ConfigObject == null || m_Container.ConfigObject.ConfigObject.CoreObject.IsDeleted
                || m_Container.ConfigObject.ConfigObject.HwcnBasicsFacade.EngineeringSystemState.HasFlag(global::Siemens.Welrator.HwConfiguration.Basics.Basics.EngineeringSystemStates.IsDisposing)
                || m_Container.ConfigObject.ConfigObject.HwcnBasicsFacade.EngineeringSystemState.HasFlag(global::Siemens.Welrator.HwConfiguration.Basics.Basics.EngineeringSystemStates.IsLoading))
            {
                return;
            }

            if (m_View != null)
            {
                RefreshView(false, false);
            }
        }

        /// <summary>
        /// OnDragBegin answers to drag events
        /// </summary>
        /// <param name="args"></param>
        /// <param name="selectedRows"></param>
        public void OnDragBegin(BeginDragEventArgs args, List<NcmGridItem> selectedRows)
        {
            if (args == null)
            {
                return;
            }

            if (m_Factory.OnDragBegin(args, selectedRows))
            {
                args.DataObject.SetData(this.GetType(), this);
            }
            else
            {
                args.DataObject = null;
            }
        }

        /// <summary>
        /// OnDragOver answers to dragover events. It allows to specify the drop target (as item and column name) and the drop effect.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="targetRow"></param>
        /// <param name="targetColumn"></param>
        public void OnDragOver(DragEventArgs args, NcmGridItem targetRow, string targetColumn)
        {
            if (args == null)
            {
                return;
            }

            if (args.Data != null)
            {
                NcmGridController dragContainer = args.Data.GetData(this.GetType()) as NcmGridController;
                m_Factory.OnDragOver(args, targetRow, targetColumn, this == dragContainer);
            }
            else
            {
                m_Factory.OnDragOver(args, targetRow, targetColumn, false);
            }
        }

        /// <summary>
        /// OnDragDrop answers to dragdrop events. It allows to react on the drop.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="targetRow"></param>
        /// <param name="targetColumn"></param>
        public void OnDragDrop(DragEventArgs args, NcmGridItem targetRow, string targetColumn)
        {
            if (args == null)
            {
                return; 
            }

            NcmGridController dragContainer = args.Data.GetData(this.GetType()) as NcmGridController;
            m_Factory.OnDragDrop(args, targetRow, targetColumn, this == dragContainer);
        }

        #endregion

        #region view

        /// <summary>
        /// RefreshView refreshes the view and updates its enable state and default input row
        /// </summary>
        /// <param name="refereshColumns"></param>
        /// <param name="mapSelectionFromItems"></param>
        public void RefreshView(bool refereshColumns, bool mapSelectionFromItems)
        {
            if (m_View != null)
            {
                m_View.Refresh(refereshColumns, mapSelectionFromItems);
                SetGridEnableState();
                SetGridLayoutDefaultInputRow();
            }
        }

        /// <summary>
        /// ConfigGrid sets up the representation data for the grid.
        /// ConfigGrid is only used in the construction of the GridContainer and is only called after the grid has become an UI instance.
        /// Changes in the grid (e.g. after a new initialization due to a transition between static and dynamic mode) have to lead to a new ConfigGrid as well.
        /// ConfigGrid sets header, columns, special behaviours, selections and such.
        /// CustomizeGrid has to be used to prepare all data in ConfigGrid.
        /// </summary>
        /// <param name="grid">The grid to configure.</param>
        public void ConfigGrid(Grid grid)
        {
            if (m_View == null)
            {
                return;
            }

            int colCount = m_Factory.ColumnDescs.Count;
            for (int i = 0; i < colCount; i++)
            {
                NcmGridColumnDescription colDesc = m_Factory.Column(i);
                colDesc.ConfigView(View);
                colDesc.ConfigGrid(grid);
            }

            grid.GridLayout.GridBorder = m_Factory.HasGridBorder();

            ((IGridEdit)grid.Body).ButtonClicked -= OnButtonClicked;
            ((IGridEdit)grid.Body).ButtonClicked += OnButtonClicked;

            if (m_Factory.SupportsDragAndDrop())
            {
                grid.AllowDrag = true;
            }

            m_Factory.OnGridRebuild();
        }

        /// <summary>
        /// CustomizeGrid customizes the grid components. Especially the interaction options (resizing, movement, selection and such) are handled
        /// Better use ConfigGrid when code does not need to access a visible grid object.
        /// </summary>
        /// <param name="grid">The grid to configure.</param>
        public void CustomizeGrid(Grid grid)
        {
            // The language handler is registered before the null-grid check, so it is attached
            // even when no grid is passed. UnlinkView removes it.
            ISettingsService settingService = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.SettingsService") as ISettingsService;
            if (settingService != null)
            {
                settingService.AddSettingChangedEventHandler(UILanguageSettingId, OnUiLanguageChanged);
            }

            if (grid == null)
            {
                return;
            }
            grid.Width = 700;

            grid.ColumnHeader.ColumnHeaderVisible = m_Factory.ShowColumnHeader();
            grid.RowHeader.RowHeaderVisible = m_Factory.ShowRowHeader();

            if (m_Factory.IsRowOriented())
            {
                grid.GridViewMode = ViewMode.RowBased;
                if (grid.Body != null && grid.Body.SelectionManager != null)
                {
                    grid.Body.SelectionManager.SelectionMode = m_Factory.EnableMultipleSelection() ? SelectionMode.MultipleRows : SelectionMode.SingleRow;
                    grid.Body.SelectionManager.StartSelection += OnStartSelectionCell;
                    grid.Body.SelectionManager.Select += OnSelectionCell;
                    grid.Body.GridLayout.WholeHorizontalRoom = !m_Factory.ShowResizeHelpColumn();
                }
                if (grid.ColumnHeader != null && grid.ColumnHeader.SelectionManager != null)
                {
                    grid.ColumnHeader.SelectionManager.SelectionMode = SelectionMode.None;
                }
            }
            else
            {
                grid.GridViewMode = ViewMode.ColumnBased;
                if (grid.Body != null && grid.Body.SelectionManager != null)
                {
                    grid.Body.SelectionManager.StartSelection += OnStartSelectionCell;
                    grid.Body.SelectionManager.Select += OnSelectionCell;
                    grid.Body.SelectionManager.SelectionMode = (m_Factory.EnableMultipleSelection()) ? SelectionMode.MultipleColumns : SelectionMode.SingleColumn;
                    grid.Body.GridLayout.WholeHorizontalRoom = !m_Factory.ShowResizeHelpColumn();
                }
                if (grid.ColumnHeader != null && grid.ColumnHeader.SelectionManager != null)
                {
                    grid.ColumnHeader.SelectionManager.StartSelection += OnStartSelectionColumn;
                    grid.ColumnHeader.SelectionManager.Select += OnSelectionColumn;
                    grid.ColumnHeader.SelectionManager.SelectionMode = m_Factory.EnableMultipleSelection() ? SelectionMode.MultipleCells : SelectionMode.SingleCell;
                }
            }

            if (grid.RowHeader != null && grid.RowHeader.SelectionManager != null)
            {
                grid.RowHeader.SelectionManager.StartSelection += OnStartSelectionRow;
                grid.RowHeader.SelectionManager.Select += OnSelectionRow;
                grid.RowHeader.SelectionManager.SelectionMode = m_Factory.EnableMultipleSelection() ? SelectionMode.MultipleRows : SelectionMode.SingleRow;
            }

            if (grid.ColumnHeader != null)
            {
                grid.ColumnHeader.Sorting = true;
                grid.ColumnHeader.SortRequested += OnSortRequested;
            }

            grid.Body.GridLayout.DefaultInputRow = m_Factory.UsesDefaultInputRow();
        }

        /// <summary>
        /// OnSortRequested handles requests to sort the grid content.
        /// </summary>
        private void OnSortRequested(object sender, SortEventArgs e)
        {
            NcmGridColumnDescription column = m_Factory.Column(e.SortColumn.Identifier);

            // A null or non-sortable column leaves the sort state and the header arrow unchanged.
            if (column == null || !column.Sortable)
            {
                return;
            }

            // sorting by / changing direction of current criteria
            if (m_SortedByColumn == null)
            {
                m_SortedByColumn = column;
                m_SortOrderReversed = false;
                e.SortColumn.SortOrder = ColumnSortOrder.Ascending;
            }
            else if (m_SortedByColumn == column)
            {
                // third click (original order restored)
                if (m_SortOrderReversed)
                {
                    m_SortedByColumn = null;
                    m_SortOrderReversed = false;
                    e.SortColumn.SortOrder = ColumnSortOrder.None;
                }
                // second click (descending sorting)
                else
                {
                    m_SortOrderReversed = true;
                    e.SortColumn.SortOrder = ColumnSortOrder.Descending;
                }
            }
            // sorting by different criteria
            else
            {
                m_SortedByColumn = column;
                m_SortOrderReversed = false;
                e.SortColumn.SortOrder = ColumnSortOrder.Ascending;
            }

            // sort and refresh
            Refresh();
        }

        /// <summary>
        /// ApplySort sorts the container data by the current sort column and then applies the filter
        /// </summary>
        private void ApplySort()
        {
            if (m_SortedByColumn != null)
            {
                Comparison<NcmGridItem> compareMethod = m_SortedByColumn.CompareMethod;
                // Sorting uses a copy so the container's data keeps its original order, which a
                // third header click restores.
                m_SortedList = new List<NcmGridItem>(m_Container.Data);
                if (compareMethod != null)
                {
                    m_SortedList.Sort(compareMethod);
                    if (m_SortOrderReversed)
                    {
                        m_SortedList.Reverse();
                    }
                }
            }
            else
            {
                // With no sort column, the sorted list is the container's own list, so later
                // identity checks against it detect this sharing.
                m_SortedList = m_Container.Data;
            }
            ApplyFilter();
        }

        #endregion

        #region commands

        /// <summary>
        /// Add adds the default item.
        /// </summary>
        public void HandleAddDefault(object additionalArgument)
        {
            NameObjectCollection args = additionalArgument as NameObjectCollection;
            if (args == null)
            {
                throw new ArgumentException("AddDefaultInCommand called with additional arguments of invalid type");
            }

            NcmGridItem newEntry = m_Factory.Default();
            m_Container.Data.Add(newEntry);

            // The sorted and filtered lists may be the same instance as the container data or the
            // sorted list. Adding only when they differ keeps the new entry from appearing twice
            // in one list.
            if (m_Container.Data != m_SortedList)
            {
                m_SortedList.Add(newEntry);
            }
            if (m_SortedList != m_FilteredList)
            {
                m_FilteredList.Add(newEntry);
            }
            // The new entry is always appended at the end of the visible list, even when a sort or
            // filter is active; it is placed properly on the next ApplySort.
            m_ExpandedList.Add(newEntry);
        }

        /// <summary>
        /// AddDefault executes a straight forward command to add the a new entry.
        /// </summary>
        public void AddDefault()
        {
            NameObjectCollection arguments = new NameObjectCollection(1);
            SetUpCommand("NcmGrid_Cmd_AddRow", arguments);
        }

        /// <summary>
        /// IsRemoveAllowed checks a specific list of objects if deletion is possible or not.
        /// </summary>
        /// <param name="toDelete">List of items to delete</param>
        /// <returns>True if all objects can be removed</returns>
        public bool IsRemoveAllowed(IList<NcmGridPropertyContainer> toDelete)
        {
            if (toDelete == null)
            {
                return false;
            }

            List<NcmGridItem> deleteItems = new List<NcmGridItem>();
            foreach (NcmGridPropertyContainer container in toDelete)
            {
                if (container != null)
                {
                    deleteItems.Add(container.Owner);
                }
            }

            return m_Factory.IsRemoveAllowed(deleteItems);
        }

        /// <summary>
        /// Remove executes a command to remove a list of specific objects.
        /// </summary>
        /// <param name="deleteWantedRows">List of rows to delete</param>
        /// <param name="confirmDeleteAction">An Action which is called after removing the objects, e.g. removing the whole row in a grid. Can be null</param>
        public void Remove(IList<NcmGridRow> deleteWantedRows, Action<IList<NcmGridRow>> confirmDeleteAction)
        {
            SetUpCommand("NcmGrid_Cmd_Delete", new object[] { deleteWantedRows, confirmDeleteAction });
        }

        /// <summary>
        /// HandleRemove deletes a list of specific objects and notifies the factory for clean up operations afterwards.
        /// </summary>
        /// <param name="additionalArguments">List of rows to delete, will only contain actually deleted items after the method call, and the confirm action</param>
        /// <returns>True if at least one item actually has been removed</returns>
        public bool HandleRemove(object additionalArguments)
        {
            object[] args = additionalArguments as object[];
            if (args == null || args.Length != 2)
            {
                throw new ArgumentException("additionalArguments does not contain 2 paramters");
            }

            IList<NcmGridRow> deleteRows = args[0] as IList<NcmGridRow>;
            if (deleteRows == null)
            {
                return false;
            }

            // A veto by the factory cancels the whole batch before any item's OnDelete runs.
            if (!IsRemoveAllowed(deleteRows.Select(row => row.Container).ToList()))
            {
                return false;
            }

            HashSet<NcmGridItem> deleted = new HashSet<NcmGridItem>();
            // The loop runs backwards so RemoveAt(i) does not shift rows that are still to be
            // visited; after the loop, deleteRows holds only rows whose item accepted OnDelete.
            for (int i = deleteRows.Count() - 1; i >= 0; i--)
            {
                NcmGridItem item = deleteRows[i].Item;
                if (item.OnDelete(m_WorkingContext))
                {
                    deleted.Add(item);
                }
                else
                {
                    deleteRows.RemoveAt(i);
                }
            }

            // performed here for multi-deletion
            m_Container.Data.RemoveAll(deleted.Contains);

            var action = args[1] as Action<IList<NcmGridRow>>;
            // The confirm action receives only the rows that were actually deleted, because
            // refused rows were removed from the list above.
            action?.Invoke(deleteRows);

            m_Factory.OnPostDelete(deleted);

            if (m_Factory.RefreshGridAfterDelete() && View != null)
            {
                // A persistent container re-sorts and refreshes rows only, while a non-persistent
                // one goes through a full view refresh.
                if (m_Container.IsPersistent)
                {
                    ApplySort();
                    View.RefreshRow();
                }
                else
                {
                    Refresh();
                }
            }
            else
            {
                // When no refresh is wanted, the deleted items are removed from each derived list.
                // A list shared with the container data is already clean, so RemoveAll does
                // nothing there.
                m_SortedList.RemoveAll(deleted.Contains);
                m_FilteredList.RemoveAll(deleted.Contains);
                ExpandList();
            }
            return true;
        }

        /// <summary>
        /// HandleSetValue sets a new value issued from the grid and denoted by the additional argument NameObjectCollection.
        /// Used to allow overriding values from outside (by restoring the setValueOutsideCommand function). If the function returns true, the value
        /// must be changed now, if it returns false,
        /// the change request has to be forwarded to the grid via command.
        /// </summary>
        /// <param name="additionalArguments">contains the sender and the NcmGridPropertySetEventArgs to be handled</param>
        /// <returns>result </returns>
        public bool HandleSetValue(object additionalArguments)
        {
            NameObjectCollection args = additionalArguments as NameObjectCollection;
            if (args == null)
            {
                return false;
            }

            NcmGridPropertySetEventArgs data = args["NcmGrid_Cmd_SetValue_Arguments"] as NcmGridPropertySetEventArgs;
            if ((data == null) || (data.Method == null))
            {
                return false;
            }

            // Handled is set before the setter runs, so OnPropertyAdapterSetValue ignores the
            // event if it is raised again.
            data.Handled = true;
            List<NcmGridSetting> settings = null;
            // Extra cell settings are applied only when the write succeeded.
            data.Written = data.Method(data.Item, data.Value, ref settings);
            if (data.Written && (settings != null))
            {
                OnCellConfig(args["NcmGrid_Cmd_SetValue_Sender"], new NcmGridConfigCellEventArgs(settings));
            }
            return true;
        }

        #endregion

        #region load and store

        /// <summary>
        /// Load changes the state and initializes the first load in the container afterwards.
        /// </summary>
        public void Load()
        {
            // Skips re-reading from the configuration object while a commit refresh is running;
            // sorting, filtering and expansion are rebuilt in either case.
            if ((m_State & State.ReloadBlocked) == 0)
            {
                m_Container.ReadFromConfigObject();
            }
            ApplySort();
        }

        /// <summary>
        /// Store calls the store method in the grid container
        /// </summary>
        public void Store()
        {
            // Storing makes ReactsOnAttributeChange return false for the container's own
            // attribute, so writing the data does not trigger a reload of the same grid.
            m_State |= State.Storing;
            // If WriteToConfigObject throws, the Storing flag stays set, because it is not cleared
            // in a finally block.
            m_Container.WriteToConfigObject();
            m_State &= ~State.Storing;
        }

        #endregion
        #region further functionality

        /// <summary>
        /// GetColumnWidths returns the current column widths settings
        /// </summary>
        /// <returns>Array with column widths</returns>
        public int[] GetColumnWidths()
        {
            Grid grid = View.PeGrid;
            int[] widths = new int[grid.Body.Columns.Count];

            int i = 0;
            foreach (Column col in grid.Body.Columns)
            {
                widths[i++] = col.Width;
            }
            return widths;
        }

        /// <summary>
        /// SetColumnWidths restores the given column widths settings.
        /// </summary>
        /// <param name="widths">Array with column widths settings</param>
        public void SetColumnWidths(int[] widths)
        {
            Grid grid = View.PeGrid;

            // A widths array shorter than the current column count is ignored completely, not
            // applied in part.
            if (grid == null || grid.Body == null || grid.Body.Columns == null || widths == null || widths.Length < grid.Body.Columns.Count)
            {
                return;
            }

            int i = 0;

            foreach (Column col in grid.Body.Columns)
            {
                col.Width = widths[i++];
            }
        }

        /// <summary>
        /// GetTooltip with the given reference to the column and row the tooltip is requested for, ascertains the necessary tooltip and hands it back.
        /// </summary>
        public void GetTooltip(string column, object row, ToolTipMessageEventArgs e)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            NcmGridPropertyContainer cont = row as NcmGridPropertyContainer;
            NcmGridItem item = null;
            if (cont != null)
            {
                item = cont.Owner;
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (m_Factory != null && m_Factory.ColumnDescs != null)
            {
                NcmGridColumnDescription currColumn = null;
                foreach (var colDesc in m_Factory.ColumnDescs)
                {
                    if (colDesc.Header == column)
                    {
                        currColumn = colDesc;
                        break;
                    }
                }
                if (currColumn != null)
                {
                    var tooltipMethod = currColumn.ProvideTooltip;
                    if (tooltipMethod != null)
                    {
                        tooltipMethod(column, item, e);
                    }
                }
                else if (column == "_rowheadercolumn_")
                {
                    m_Factory.ProvideRowTooltip(item, e);
                }
            }
        }

        /// <summary>
        /// GetItemHash provides the result of the GetItemHash method from the container.
        /// </summary>
        /// <param name="columnIdentifier">Column identifier</param>
        /// <param name="container">Property container (used to identify the item)</param>
        /// <returns>The item hash table</returns>
        public ItemHashtable GetItemHash(string columnIdentifier, NcmGridPropertyContainer container)
        {
            if (container != null)
            {
                return m_Factory.GetItemHash(columnIdentifier, container.Owner);
            }
            return null;
        }

        /// <summary>
        /// ItemName is a getter for a localized name of the items in grid content
        /// </summary>
        /// <returns>the translated item name for the items in the grid.</returns>
        public string ItemName()
        {
            return m_Factory.ItemName;
        }

        public void OnDialogDestroy()
        {
            // Only references are dropped here; the view itself is not disposed.
            m_WorkingCtxProvider = null;
            m_View = null;
        }

        public void UnlinkView()
        {
            ISettingsService settingsService = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.SettingsService") as ISettingsService;
            if (settingsService != null)
            {
                settingsService.RemoveSettingChangedEventHandler(UILanguageSettingId, OnUiLanguageChanged);
            }

            m_View = null;
            m_Container.ListenToChange = false;
        }

        #endregion

        #region hierarchy

        // hierarchy internals and notation:
        // .Children contain the sub-data objects for any of the containers data objects (list of NcmGridItem-objects).
        // .Expanded is a property of each NcmGridItem-object and stands for itself
        // m_ExpandedList contains the expanded subrows of any item

        /// <summary>
        /// HasChildRow uses the existence of the list in the .Children
        /// </summary>
        /// <param name="index"></param>
        public bool HasChildRow(int index)
        {
            // Only the upper bound is checked; a negative index would throw from the list indexer.
            if (m_ExpandedList.Count > index && m_ExpandedList[index].Children != null)
            {
                return m_ExpandedList[index].Children.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// ExpandRow adds the sub-objects contained in `.Children` to the grid content and changes the `.Expanded` field of the item of the row.
        /// </summary>
        /// <param name="index"></param>
        public int ExpandRow(int index, Func<List<NcmGridItem>, bool> preInsertCallback)
        {
            if (m_ExpandedList.Count > index && !m_ExpandedList[index].Expanded && m_ExpandedList[index].Children != null)
            {
                // Visible descendants of already expanded children are included, so a re-expanded
                // row restores its whole open subtree.
                List<NcmGridItem> expandItems = ProduceExpandedList(m_ExpandedList[index].Children).ToList();
                // The callback can veto the expansion; in that case neither the Expanded flag nor
                // the list changes, and 0 is returned.
                if (preInsertCallback != null && !preInsertCallback(expandItems))
                {
                    return 0;
                }

                m_ExpandedList[index].Expanded = true;
                m_ExpandedList.InsertRange(index + 1, expandItems);
                return expandItems.Count;
            }

            return 0;
        }

        /// <summary>
        /// Yields each item followed, recursively, by the visible descendants of expanded children.
        /// Example: A(expanded) with children B and C, and B(expanded) with child D, gives A? no —
        /// for the list [B, C] it gives B, D, C.
        /// </summary>
        private IEnumerable<NcmGridItem> ProduceExpandedList(List<NcmGridItem> items)
        {
            foreach (NcmGridItem child in items)
            {
                yield return child;
                if (child.Expanded)
                {
                    foreach (NcmGridItem grandchild in this.ProduceExpandedList(child.Children))
                    {
                        yield return grandchild;
                    }
                }
            }
        }

        /// <summary>
        /// IsRowExpanded uses the `.Expanded` field to determine the state
        /// </summary>
        /// <param name="index"></param>
        /// <returns>true, if the row is expanded</returns>        
        public bool IsRowExpanded(int index)
        {
            if (m_ExpandedList.Count > index)
            {
                return m_ExpandedList[index].Expanded;
            }

            return false;
        }

        /// <summary>
        /// CollapseRow removes all visible sub-objects of the row at the specified index from the grid content.
        /// Collapsing an already collapsed row does not have any effect.
        /// </summary>
        /// <param name="index"></param>
        public int CollapseRow(int index)
        {
            if (m_ExpandedList.Count > index && m_ExpandedList[index].Expanded)
            {
                // Removes the whole visible subtree, including grandchildren, while their own
                // Expanded flags stay set, so a later expand restores them.
                int numChildren = CountExpandedChildren(index);
                m_ExpandedList.RemoveRange(index + 1, numChildren);
                m_ExpandedList[index].Expanded = false;
                return numChildren;
            }

            return 0;
        }

        /// <summary>
        /// IsRowCollapsed uses the `.Expanded` field to determine the state
        /// </summary>
        /// <param name="index"></param>
        /// <returns>true, if the row is collapsed</returns>
        public bool IsRowCollapsed(int index)
        {
            if (m_ExpandedList.Count > index)
            {
                return !m_ExpandedList[index].Expanded;
            }
            return false;
        }

        /// <summary>
        /// NumberOfChildren spares the calls to ExpandedList and Owner when the InheritedSettings method is called
        /// </summary>
        /// <param name="container">the container for which the children should be counted</param>
        /// <returns></returns>
        public int NumberOfChildren(NcmGridPropertyContainer container)
        {
            if (container == null)
            {
                return 0;
            }

            NcmGridItem owner = container.Owner;
            // Throws if the owner exists but its Children list is null; only a null owner gives 0.
            return owner?.Children.Count ?? 0;
        }

        /// <summary>
        /// SetGridEnableState hands over to the grid the result of IsGridEnabled().
        /// </summary>
        public void SetGridEnableState()
        {
            if (m_View != null && m_Container != null)
            {
                if (m_Container.Factory != null)
                {
                    m_View.Enabled = m_Container.Factory.IsGridEnabled();
                }
            }
        }

        /// <summary>
        /// SetGridLayoutDefaultInputRow tells the grid if it shall display the default row
        /// </summary>
        public void SetGridLayoutDefaultInputRow()
        {
            if (m_View != null && m_Container != null && m_Container.Factory!= null)
            {
                m_View.DefaultInputRow = m_Container.Factory.UsesDefaultInputRow() && (!m_Container.MaxRowCountAchieved);
            }
        }

        /// <summary>
        /// CountExpandedChildren returns the number of subobjects of the row at index which are currently visible (which may be different from the actual number of exibited children)
        /// </summary>
        /// <param name="index">The index of the row for which the children shall be counted.</param>
        /// <returns>The number of subobjects of the row at index.</returns>
        public int CountExpandedChildren(int index)
        {
            // Counts the rows directly after index that have a deeper HierarchyLevel. This relies
            // on m_ExpandedList being in depth-first order, as ProduceExpandedList builds it.
            // Example: levels 0,1,2,1,0 at index 0 give 3.
            int level = m_ExpandedList[index].HierarchyLevel;
            int count = m_ExpandedList.Count;
            int rowIdx = index + 1;
            while (rowIdx < count && (m_ExpandedList[rowIdx].HierarchyLevel > level))
            {
                ++rowIdx;
            }
            return rowIdx - index - 1;
        }

        #endregion

        #region contextmenu

        /// <summary>
        /// EditRowHeaderContextMenu delegates the edit commands for a context menu for a specific item in the row at column header level.
        /// </summary>
        /// <param name="contextMenu">context menu to modify</param>
        /// <param name="container">external container of the context menu</param>
        public void EditRowHeaderContextMenu(IContextMenu contextMenu, NcmGridPropertyContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            NcmGridItem item = container.Owner;
            if (item == null)
            {
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "container.Owner"));
            }
            if (m_Container != null && m_Container.Factory != null)
            {
                m_Container.Factory.EditRowHeaderContextMenu(contextMenu, item);
            }
        }

        /// <summary>
        /// EditColumnHeaderContextMenu delegates the edit commands for a context menu for a specific item in the column header level.
        /// </summary>
        /// <param name="contextMenu">context menu to modify</param>
        /// <param name="columnIdentifier">new identifier of the column</param>
        public void EditColumnHeaderContextMenu(IContextMenu contextMenu, string columnIdentifier)
        {
            if (m_Container != null && m_Container.Factory != null)
            {
                m_Container.Factory.EditColumnHeaderContextMenu(contextMenu, columnIdentifier);
            }
        }

        /// <summary>
        /// EditContextMenu delegates the edit commands for a context menu for a specific item.
        /// </summary>
        /// <param name="contextMenu">context menu to modify</param>
        /// <param name="container">external container of the context menu</param>
        /// <param name="columnIdentifier">new identifier of the column</param>
        public void EditContextMenu(IContextMenu contextMenu, NcmGridPropertyContainer container, string columnIdentifier)
        {
            if (m_Container == null || m_Container.Factory == null)
            {
                return;
            }

            if (container != null)
            {
                NcmGridItem item = container.Owner;
                if (item == null)
                {
                    throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "container.Owner"));
                }
                m_Container.Factory.EditContextMenu(contextMenu, item, columnIdentifier);
            }
            else
            {
                m_Container.Factory.EditContextMenu(contextMenu, null, columnIdentifier);
            }
        }

        #endregion

        #region privatemethods

        /// <summary>
        /// helpers to setupcommand
        /// </summary>
        /// <returns></returns>
        private void SetUpCommand(string commandID, object additionalArgument)
        {
            // Description texts use the item name from the factory when one exists; unknown
            // command IDs get the plain name through the "{0}" pattern.
            NameObjectCollection arguments = new NameObjectCollection(4);

            string itemChangedPattern = "{0}";
            string itemNameArgument = NcmGridResource.GridItemDefaultName;
            if (m_Container != null && m_Container.Factory != null)
            {
                itemNameArgument = m_Container.Factory.ItemName;
            }

            switch (commandID)
            {
                case "NcmGrid_Cmd_SetValue":
                case "NcmGrid_Cmd_Store":
                    itemChangedPattern = NcmGridResource.ItemChanged;
                    break;
                case "NcmGrid_Cmd_AddRow":
                    itemChangedPattern = NcmGridResource.ItemAdded;
                    break;
                case "NcmGrid_Cmd_Delete":
                    itemChangedPattern = NcmGridResource.ItemDeleted;
                    break;
            }

            arguments.Add("NcmGrid_Cmd_ArgumentSimpleDescription", string.Format(itemChangedPattern, itemNameArgument));
            arguments.Add("NcmGrid_Cmd_ArgumentDetailedDescription", string.Format(itemChangedPattern, itemNameArgument));
            // These two keys begin with a space. Any code that reads these arguments must use the
            // same exact strings.
            arguments.Add(" NcmGrid_Cmd_ArgumentTooltip", string.Format(itemChangedPattern, itemNameArgument));

            if (additionalArgument != null)
            {
                arguments.Add(" NcmGrid_Cmd_AdditionalArgument", additionalArgument);
            }

            // Marks these commands as not needing input validation.
            arguments.Add(Automation.Basics.Constants.InputValidationConstants.RequiresInputValidationCommandArgsKey, false);

            Helper.SetUpCommand(m_WorkingContext, m_GridCommandTarget, commandID, null, arguments);
        }

        /// <summary>
        /// RegisterCommandTarget registers the command target for an ui instance
        /// </summary>
        private void RegisterCommandTarget()
        {
            if (m_GridCommandTarget == null)
            {
                m_GridCommandTarget = new NcmGridControllerCommandTarget(this);
            }
        }

        /// <summary>
        /// OnPropertyAdapterSetValue sends a change of the value of a cell to the Factory to allow it to initialize itself to a new state
        /// </summary>
        private void OnPropertyAdapterSetValue(object sender, NcmGridPropertySetEventArgs e)
        {
            // Guards against handling the same set event twice, once directly and once through the
            // command path.
            if (e.Handled == true)
            {
                return;
            }
            e.Handled = true;

            NameObjectCollection args = new NameObjectCollection(2);
            args.Add("NcmGrid_Cmd_SetValue_Sender", sender);
            args.Add("NcmGrid_Cmd_SetValue_Arguments", e);

            // With SetOutsideCommand, the value is written and stored at once, without an undoable
            // command; otherwise a SetValue command carries the change.
            if (m_Factory.SetOutsideCommand)
            {
                HandleSetValue(args);
                m_Container.WriteToConfigObject();
            }
            else
            {
                SetUpCommand("NcmGrid_Cmd_SetValue", args);
            }
        }

        /// <summary>
        /// OnCommit makes initialize a call to update the grid ui data after a store operation was performed. (But not in this class but the container)
        /// </summary>
        private void OnCommit(object sender, NcmGridCommitEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            // When undoing, no new Store command is created, so the undo does not record itself as
            // a fresh change.
            if (!e.Undoing)
            {
                SetUpCommand("NcmGrid_Cmd_Store", e);
            }

            // The ReloadBlocked bit is captured before it is set so the finally block can restore
            // it for a nested commit instead of clearing it unconditionally.
            State oldState = m_State & State.ReloadBlocked;
            m_State |= State.ReloadBlocked;
            try
            {
                // Load runs during this refresh, but with ReloadBlocked set it skips
                // ReadFromConfigObject, so the just-committed data is re-sorted and re-filtered,
                // not re-read from the configuration object.
                RefreshView(true, true);
            }
            finally
            {
                // Clears ReloadBlocked unless it was already set on entry; every other flag is
                // left untouched because the mask keeps all other bits.
                m_State &= ~State.ReloadBlocked | oldState;
            }
            // Marking the event handled means a second delivery of the same commit returns early
            // without creating a duplicate command.
            e.Handled = true;
        }

        /// <summary>
        /// OnCellConfig is used to redirect common effects between property adapters in a row, mainly the ConveyHashtable
        /// </summary>
        private void OnCellConfig(object sender, NcmGridConfigCellEventArgs e)
        {
            NcmGridPropertyContainer cont = sender as NcmGridPropertyContainer;
            if (cont == null)
            {
                return;
            }
            foreach (NcmGridSetting ga in e.Settings)
            {
                string setting = ga.CellSetting;
                if ("NcmGrid_CellConfig_Hashtable" == setting)
                {
                    NcmGridHashAdapter hash = cont[GetColName(ga.Column)] as NcmGridHashAdapter;
                    if (hash == null)
                    {
                        continue;
                    }
                    hash.ReplaceHashtable(ga.Setting as ItemHashtable, true);
                }
                else if ("NcmGrid_CellRefresh" == setting)
                {
                    ItemHashtable hashtable = ga.Setting as ItemHashtable;
                    if (hashtable != null)
                    {
                        foreach (string columnName in hashtable.Values)
                        {
                            NcmGridPropertyAdapter gb = cont[GetColName(columnName)];
                            if (gb != null)
                            {
                                gb.ReValidate();
                            }
                        }
                    }
                    else
                    {
                        cont.UpdateAllExcept(GetColName(ga.Column));
                    }
                }
                else if ("NcmGrid_RowsRefresh" == setting)
                {
                    IEnumerable<NcmGridRow> enumerable = View.Rows();
                    foreach (NcmGridRow gc in enumerable)
                    {
                        if (!gc.IsLazy && gc.Container != cont)
                        {
                            gc.Container.UpdateAll();
                        }
                    }
                    cont.UpdateAllExcept(GetColName(ga.Column));
                }
                else if ("NcmGrid_ColumnRefresh" == setting)
                {
                    IEnumerable<NcmGridRow> enumerable = View.Rows();
                    if (enumerable != null)
                    {
                        foreach (NcmGridRow gd in enumerable)
                        {
                            NcmGridPropertyContainer cont2 = gd.Container;
                            if (cont2 != cont)
                            {
                                NcmGridPropertyAdapter ge = cont2[GetColName(ga.Column)];
                                if (ge != null)
                                {
                                    ge.ReValidate();
                                }
                            }
                        }
                    }
                }
                else if ("NcmGridRow_Collaps" == setting)
                {
                    // A child that has no children of its own collapses its parent row. Any other
                    // row collapses itself.
                    if ((cont.Owner.Parent != null) && ((cont.Owner.Children == null) || (cont.Owner.Children.Count == 0)))
                    {
                        IEnumerable<NcmGridRow> viewRows = View.Rows();
                        if (viewRows == null)
                        {
                            continue;
                        }
                        NcmGridItem parentOfToCollapse = cont.Owner.Parent;
                        foreach (NcmGridRow viewRow in viewRows)
                        {
                            if (viewRow.Item == parentOfToCollapse)
                            {
                                View.CollapseRow(viewRow);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < m_ExpandedList.Count; i++)
                        {
                            if (m_ExpandedList[i] == cont.Owner)
                            {
                                View.CollapseRow(View.RowFromIndex(i));
                                break;
                            }
                        }
                    }
                }
                else if ("NcmGridRow_Expand" == setting)
                {
                    for (int i = 0; i < m_ExpandedList.Count; ++i)
                    {
                        if (m_ExpandedList[i] == cont.Owner)
                        {
                            View.ExpandRow(View.RowFromIndex(i));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetColName maps a column name to the header used by the grid
        /// </summary>
        private string GetColName(string columnName)
        {
            // Null or empty names are returned unchanged; otherwise the column's UsedHeader is
            // returned when one is set.
            if (string.IsNullOrEmpty(columnName))
            {
                return columnName;
            }
            string retval = columnName;
            NcmGridColumnDescription column = m_Factory.Column(columnName);
            if ((column != null) && (column.UsedHeader != null))
            {
                retval = column.UsedHeader;
            }
            return retval;
        }

        /// <summary>
        /// OnButtonClicked conveys an onButtonClicked Event to the factory of the grid.
        /// If it signals a value change it reacts with the effected command immediately.
        /// </summary>
        private void OnButtonClicked(object sender, EditorEventArgs args)
        {
            NcmGridRow ownerRow = args.RowIdentifier as NcmGridRow;
            if (ownerRow == null)
            {
                return;
            }

            NcmGridPropertyContainer container = ownerRow.Container;
            if (container == null)
            {
                return;
            }
            
            // A true result from the factory records the click as an undoable SetValue command
            // with no extra argument.
            if (m_Container.Factory.OnButtonClicked(sender, args, container.Owner))
            {
                SetUpCommand("NcmGrid_Cmd_SetValue", null);
            }
        }

        /// <summary>
        /// OnUiLanguageChanged refreshes the grid column headers but not the grid content.
        /// </summary>
        private void OnUiLanguageChanged(object sender, SettingChangedEventArgs e)
        {
            if (m_Factory != null)
            {
                m_State |= State.UpdatingUI;
                try
                {
                    // The widths are saved before the columns are rebuilt and restored afterwards,
                    // because rebuilding the headers would otherwise reset widths the user set.
                    int[] oldWidths = GetColumnWidths();
                    m_Factory.CreateColumns(true);
                    RefreshView(true, false);
                    SetColumnWidths(oldWidths);
                }
                finally
                {
                    m_State &= ~State.UpdatingUI;
                }
            }
        }

        /// <summary>
        /// OnSelectionQuery forwards the NcmGridSelectionQueryArgs as SelectionData of PEGridView
        /// </summary>
        private void OnSelectionQuery(object sender, NcmGridSelectionQueryArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            Grid grid = View.PeGrid;
            if (grid == null)
            {
                return;
            }

            e.Handled = true;
            
            // scan the view selection
            ArrayList selections = grid.RowHeader?.SelectionManager?.Selection?.SelectionAreaList;
            HashSet<NcmGridItem> selectedAndContainedItems = new HashSet<NcmGridItem>();
            if (selections != null)
                {
                foreach (AreaDescription area in selections)
                {
                    // Only full-row selections or row-header selections count as selected items;
                    // partial cell areas are handled below as cells.
                    if (area.ColumnIdentifiers.Length == m_Factory.ColumnDescs.Count || area.ColumnIdentifiers[0] == "_rowheadercolumn_")
                    {
                        foreach (var rowIdentifier in (object[])area.RowIdentifiers)
                        {
                            NcmGridRow rr = rowIdentifier as NcmGridRow;
                            if (rr != null)
                            {
                                NcmGridItem item = rr.Container.Owner;
                                if (item != null)
                                {
                                    selectedAndContainedItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            e.Rows = new NcmGridSelection<NcmGridItem>(selectedAndContainedItems, m_ExpandedList, true);

            HashSet<string> selectedColumnNames = new HashSet<string>();
            if (grid.ColumnHeader?.SelectionManager?.Selection != null)
            {
                selections = grid.ColumnHeader.SelectionManager.Selection.SelectionAreaList;
                if (selections != null)
                {
                    // Column-header selections appear as areas with a single row identifier that
                    // is not an NcmGridRow.
                    foreach (AreaDescription area in selections.OfType<AreaDescription>().Where(desc => (((object[])desc.RowIdentifiers).Length == 1) && !(((object[])desc.RowIdentifiers)[0] is NcmGridRow)))
                    {
                        foreach (string colName in area.ColumnIdentifiers)
                        {
                            selectedColumnNames.Add(colName);
                        }
                    }
                }
            }
            List<string> columnNames = m_Factory.ColumnDescs.Select(desc => desc.Header).ToList();
            e.Columns = new NcmGridSelection<string>(selectedColumnNames, columnNames, false);

            List<KeyValuePair<NcmGridItem, string>> selectedCells = new List<KeyValuePair<NcmGridItem, string>>();
            if (grid.Body?.SelectionManager?.Selection != null)
            {
                selections = grid.Body.SelectionManager.Selection.SelectionAreaList;
                if (selections != null)
                {
                    foreach (AreaDescription area in selections)
                    {
                        foreach (string colName in area.ColumnIdentifiers)
                        {
                            foreach (NcmGridRow rr in ((IEnumerable)area.RowIdentifiers).OfType<NcmGridRow>())
                            {
                                NcmGridItem item = rr.Container.Owner;
                                // Cells already covered by a selected row or column are left out,
                                // so each selection reaches only one of Rows, Columns or Cells.
                                if (item != null && !selectedAndContainedItems.Contains(item) &&
                                    !selectedColumnNames.Contains(colName))
                                {
                                    selectedCells.Add(new KeyValuePair<NcmGridItem, string>(item, colName));
                                }
                            }
                        }
                    }
                }
            }
            e.Cells = new NcmGridSelection<KeyValuePair<NcmGridItem, string>>(selectedCells, null, false);

            e.SetSelectedItems(e.Rows.Content);
        }

        /// <summary>
        /// OnStartSelectionColumn answers to starting selection events triggered in the column header of the grid.
        /// </summary>
        private void OnStartSelectionColumn(object sender, SelectEventArgs args)
        {
            m_Factory.OnStartSelection(args, SelectionSource.ColumnHeader);
        }

        /// <summary>
        /// OnSelectionColumn answers to selection events committed in the column header of the grid.
        /// </summary>
        private void OnSelectionColumn(object sender, SelectEventArgs args)
        {
            m_Factory.OnSelection(args, SelectionSource.ColumnHeader);
        }

        /// <summary>
        /// OnStartSelectionRow answers to starting selection events triggered in the row header of the grid.
        /// </summary>
        private void OnStartSelectionRow(object sender, SelectEventArgs args)
        {
            // A set of the top-level container data. Items that are not in it are child rows and
            // count as unconfirmed.
            HashSet<NcmGridItem> items = new HashSet<NcmGridItem>(m_Container.Data);   // for faster access
            HashSet<NcmGridItem> selectedConfirmedItems = new HashSet<NcmGridItem>();
            HashSet<NcmGridItem> selectedUnconfirmedItems = new HashSet<NcmGridItem>();

            foreach (AreaDescription area in args.SelectedAreas.SelectionAreaList)
            {
                // only select full row areas or row header areas, otherwise neglect silently
                if (area.ColumnIdentifiers.Length == m_Factory.ColumnDescs.Count || area.ColumnIdentifiers[0] == "_rowheadercolumn_")
                {
                    foreach (var rowIdentifier in (object[])area.RowIdentifiers)
                    {
                        // break when default input row is selected and row selection is disallowed
                        NcmGridRow ownerRow = rowIdentifier as NcmGridRow;
                        if (ownerRow == null)
                        {
                            // Selecting the default input row cancels the whole row selection. Any
                            // other identifier that is not a row is treated as an error.
                            if (rowIdentifier.Equals("_defaultRow_"))
                            {
                                args.ContinueSelection = false;
                                return;
                            }
                            else
                            {
                                throw new ArgumentException("Selected row is neither NcmGridRow nor \"_defaultRow_\"");
                            }
                        }

                        NcmGridItem item = ownerRow.Item;

                        if (item == null)
                        {
                            continue;
                        }

                        if (items.Contains(item))
                        {
                            selectedConfirmedItems.Add(item);
                        }
                        else
                        {
                            selectedUnconfirmedItems.Add(item);
                        }
                    }
                }
            }
            
            // When children selection is blocked, a child row is accepted only if its parent is
            // selected as well.
            if (m_Factory.BlockChildrenSelection())
            {
                // check, if any of the unconfirmed items is a child whose parent is not yet selected and break, if such an item is found
                foreach (NcmGridItem item in selectedUnconfirmedItems)
                {
                    NcmGridItem parent = item.Parent;
                    if (!selectedConfirmedItems.Contains(parent) && !selectedUnconfirmedItems.Contains(parent))
                    {
                        args.ContinueSelection = false;
                        return;
                    }
                }
            }

            m_Factory.OnStartSelection(args, SelectionSource.RowHeader);
        }

        /// <summary>
        /// OnSelectionRow answers to selection events committed in the row header of the grid.
        /// </summary>
        private void OnSelectionRow(object sender, SelectEventArgs args)
        {
            m_Factory.OnSelection(args, SelectionSource.RowHeader);
        }

        /// <summary>
        /// OnStartSelectionCell answers to starting selection events triggered in the body of the grid.
        /// </summary>
        private void OnStartSelectionCell(object sender, SelectEventArgs args)
        {
            m_Factory.OnStartSelection(args, SelectionSource.Cell);
        }

        /// <summary>
        /// OnSelectionCell answers to selection events committed in the body of the grid.
        /// </summary>
        private void OnSelectionCell(object sender, SelectEventArgs args)
        {
            m_Factory.OnSelection(args, SelectionSource.Cell);
        }

        /// <summary>
        /// ApplyFilter re-initializes the filtered list using the current filter predicate list and then calls ExpandList to refresh
        /// the expanded list.
        /// </summary>
        private void ApplyFilter()
        {
            if (m_FilterPredicates.Count == 0)
            {
                // With no predicates, the filtered list shares the sorted list instance;
                // HandleAddDefault depends on this sharing.
                m_FilteredList = m_SortedList;
            }
            else
            {
                m_FilteredList = m_SortedList.Where(item => m_FilterPredicates.All(predicate => predicate(item))).ToList();
            }
            ExpandList();
        }

        /// <summary>
        /// ExpandList checks if any items in the filtered list support hierarchical objects and initializes the expanded list accordingly.
        /// </summary>
        private void ExpandList()
        {
            // A flat copy is enough when nothing in the filtered list is expanded. Otherwise the
            // expanded descendants are inserted depth-first after their parent.
            if (m_Factory.HierarchySupported() && m_FilteredList.Any(t => t.Expanded))
            {
                m_ExpandedList = this.ProduceExpandedList(m_FilteredList).ToList();
            }
            else
            {
                m_ExpandedList = new List<NcmGridItem>(m_FilteredList);
            }
        }

        /// <summary>
        /// GetPropertyAdapterContainers produces the property adapter containers used internally to decorate the displayed data. They are also used before the grid is initialized
        /// in order to have all data (especially hash tables) available when needed.
        /// </summary>
        /// <returns>List of property adapter containers.</returns>
        public List<NcmGridPropertyContainer> GetPropertyAdapterContainers()
        {
            List<NcmGridPropertyContainer> retVal = new List<NcmGridPropertyContainer>();

            if (m_ExpandedList != null)
            {
                NcmGridPropertyContainer container;
                NcmGridItemFactory factory = m_Container.Factory;

                int rowCount = m_ExpandedList.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    container = factory.GetPropertyContainer(m_ExpandedList[i], OnPropertyAdapterSetValue);
                    if (container != null)
                    {
                        container.UpdateCellProperties += OnCellConfig;
                        container.InitPropertyAdapterConditionals();
                        retVal.Add(container);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// FillRows fills the passed list of rows with property containers, beginning at the start of the visible items.
        /// </summary>
        /// <param name="startIndex">Index at which to begin.</param>
        /// <param name="rows">Row array to fill.</param>
        public void FillRows(int startIndex, NcmGridRow[] rows, List<NcmGridPropertyContainer> reusableContainers, int fromOffset = 0)
        {
            if (m_Factory.DisablePropertyContainerReuse)
            {
                for (int rowsOffset = fromOffset, myIndex = startIndex + fromOffset; rowsOffset < rows.Length; rowsOffset++, myIndex++)
                {
                    // Rows beyond the end of the visible list are set to null so the grid shows no
                    // stale rows.
                    if (myIndex >= m_ExpandedList.Count)
                    {
                        // too many rows, prune them
                        for (; rowsOffset < rows.Length; rowsOffset++)
                        {
                            rows[rowsOffset] = null;
                        }
                        break;
                    }
                    NcmGridItem item = m_ExpandedList[myIndex];
                    if (rows[rowsOffset] != null)
                    {
                        if (rows[rowsOffset].IsLazy)
                        {
                            // Lazy rows get only the item; their property container is created
                            // later.
                            rows[rowsOffset].Item = item;
                        }
                        else
                        {
                            this.SetPropertyAdapterForItem(rows[rowsOffset], item, true);
                        }
                    }
                    else
                    {
                        rows[rowsOffset] = new NcmGridRow(item, this) { Index = myIndex };
                    }
                }
            }
            else
            {
                // Reusable containers are matched to items by Owner. ToDictionary throws if two
                // containers share one owner.
                Dictionary<NcmGridItem, NcmGridPropertyContainer> containerOfItem = reusableContainers != null && reusableContainers.Count > 0 ? reusableContainers.ToDictionary(propContainer => propContainer.Owner) : new Dictionary<NcmGridItem, NcmGridPropertyContainer>();
                for (int rowsOffset = fromOffset, myIndex = startIndex + fromOffset; rowsOffset < rows.Length; rowsOffset++, myIndex++)
                {
                    if (myIndex >= m_ExpandedList.Count)
                    {
                        // too many rows, prune them
                        for (; rowsOffset < rows.Length; rowsOffset++)
                        {
                            rows[rowsOffset] = null;
                        }
                        break;
                    }
                    NcmGridItem item = m_ExpandedList[myIndex];
                    if (rows[rowsOffset] != null)
                    {
                        if (containerOfItem.ContainsKey(item))
                        {
                            rows[rowsOffset].Container = containerOfItem[item];
                        }
                        else
                        {
                            rows[rowsOffset].Item = item;
                        }
                    }
                    else
                    {
                        rows[rowsOffset] = new NcmGridRow(item, this) { Index = myIndex };
                    }
                }
            }
        }

        /// <summary>
        /// SetPropertyAdapterForItem hands over control over initialisation of an existing row to the adapter container
        /// </summary>
        /// <param name="row">row of the grid to set property adapter for</param>
        /// <param name="item">item which the row instance does belong to</param>
        /// <param name="callInit">Should be set to true, if the grid row does not choose to recycle rows, unless re-initialization is done manually or 
        /// implicetly by grid or data.</param>
        public void SetPropertyAdapterForItem(NcmGridRow row, NcmGridItem item, bool callInit)
        {
            NcmGridPropertyContainer container = m_Factory.GetPropertyContainer(item, OnPropertyAdapterSetValue);
            row.Container = container;
            if (container != null)
            {
                container.UpdateCellProperties += OnCellConfig;
                if (callInit)
                {
                    container.InitPropertyAdapterConditionals();
                }
            }
        }

        /// <summary>
        /// UpdateIndices assigns the correct (current) indices to new rows. Unnumberred rows stay unchanged.
        /// </summary>
        /// <param name="startIndex">first row to (re)numerate</param>
        /// <param name="unnumberredRows">set of rows to renumber</param>
        public void UpdateIndices(int startIndex, Dictionary<NcmGridItem, NcmGridRow> unnumberredRows)
        {
            for (int i = startIndex; i < m_ExpandedList.Count; i++)
            {
                NcmGridRow row;
                if (unnumberredRows.TryGetValue(m_ExpandedList[i], out row))
                {
                    row.Index = i;
                }
            }
        }

        /// <summary>
        /// GetItemIndexed provides the object at the specified index of the row which is either visible, or null in case of an out-of-bounds-row-index
        /// </summary>
        public NcmGridItem GetItemIndexed(int index)
        {
            if (index < m_ExpandedList.Count && index >= 0)
            {
                return m_ExpandedList[index];
            }
            return null;
        }

        #endregion

        public int RowCount()
        {
            return m_ExpandedList.Count;
        }
    }
}
