using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.UserManagement;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.CommonServices;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.FirewallEditor
{
    /// <summary>
    /// Raised when the grid selection changes; the arguments carry the property container query for
    /// the new selection.
    /// </summary>
    public delegate void NcmGridSelectionChanged(object sender, NcmPropertyContainerSelectionQueryArgs e);
    /// <summary>
    /// Asks the grid to refresh; rebuild set to true requests a full rebuild instead of a plain
    /// refresh.
    /// </summary>
    public delegate void RefreshNcmGrid(bool rebuild);
    /// <summary>
    /// Asks the grid to select the given item.
    /// </summary>
    public delegate void SelectNcmGridItem(NcmGridItem item);

    /// <summary>
    /// Represents the interface for the firewall editor handling.
    /// </summary>
    public interface INcmFirewallEditorHandling
    {
        /// <summary>
        /// Shows the editor if the core object is of the correct type.
        /// </summary>
        /// <param name="coreObject">Core object that represented by the opened editor</param>
        /// <param name="umService">ISecUM that hold all user management data.</param>
        /// <returns>True when operation succeeded, otherwise false</returns>
        bool ShowEditor(ICoreObject coreObject, ISecUM umService);

        /// <summary>
        /// Updates the ui for the editor to enable or disable commands.
        /// </summary>
        /// <param name="commandId">Id of the command to be updated.</param>
        /// <param name="updateUi">Ui where the command is registered.</param>
        /// <param name="gridContainer">Grid container of the editor.</param>
        /// <param name="container">Container of additional properties.</param>
        /// <returns>True when operation succeeded, otherwise false</returns>
        bool UpdateCommandUi(string commandId, ICommandUIUpdate updateUi, NcmGridContainer gridContainer, NcmGridPropertyContainer container);

        /// <summary>
        /// Executes the command for the supplied id.
        /// </summary>
        /// <param name="commandId">Id of the command to be executed.</param>
        /// <param name="controller">Grid controller.</param>
        /// <param name="gridContainer">Grid container of the editor.</param>
        /// <param name="container">Container of additional properties.</param>
        /// <returns>Signal the UI if execution was successful.</returns>
        CommandResult Execute(string commandId, IGridController controller, NcmGridContainer gridContainer, NcmGridPropertyContainer container);

        /// <summary>
        /// Creates the grid factory needed for the controller.
        /// </summary>
        /// <param name="selectionChangedEvent">Delegate called if the selection changed</param>
        /// <param name="refreshGrid">Delegate to signal and request a refresh of the grid.</param>
        /// <param name="selectItem">Delegate to select particular item.</param>
        /// <returns>The grid factory to configure the grid items.</returns>
        NcmGridItemFactory GridFactory(NcmGridSelectionChanged selectionChangedEvent,
                                       RefreshNcmGrid refreshGrid,
                                       SelectNcmGridItem selectItem);


        /// <summary>
        /// Redraws the grid based on the elements.
        /// </summary>
        /// <returns>True when redraw was successful, otherwise false</returns>

        bool RedrawGrid();
    }
}
