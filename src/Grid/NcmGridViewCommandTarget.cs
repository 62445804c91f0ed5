using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Command handling and mapping for the NCM Grid.
    /// </summary>
    internal class NcmGridViewCommandTarget : ICommandTarget
    {
        private INcmGridViewData m_View;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view</param>
        public NcmGridViewCommandTarget(INcmGridViewData view)
        {
            this.m_View = view;
        }

        /// <summary>
        /// Create a command macro.
        /// </summary>
        /// <param name="command">A command object.</param>
        /// <returns>Always null.</returns>
        public string CreateMacro(ICommand command)
        {
            // No macro recording is supported.
            return null;
        }

        /// <summary>
        /// Overloaded exec method to perform the command.<br></br>
        /// The method handles standard commands for the ncm grid view:<br></br>
        /// id == "Common.Delete"
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        /// <returns>Command result.</returns>
        public CommandResult Execute(ICommand command)
        {
            // Returns success even when nothing is done; only a handled delete returns ok with
            // ReturnValue true.
            CommandResult result = new CommandResult(CommandReturnCodes.success);

            if (command == null)
            {
                return result;
            }

            // Commands without a live working context are ignored here, in IsResponsible and in
            // UpdateCommandUI.
            if (command.WorkingContext == null || command.WorkingContext.IsDetached)
            {
                return result;
            }

            string cmdId = command.CommandID;

            if (cmdId == "Common.Delete")
            {
                // The same focus check as IsResponsible, because Execute can be called without it.
                if (this.m_View.HasFocus())
                {
                    this.m_View.DeleteSelection();
                    result.ReturnCode = CommandReturnCodes.ok;
                    result.ReturnValue = true;
                }
            }

            return result;
        }

        /// <summary>
        /// overloaded method that returns command description - called after exec returns success!
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="simpleDescription">A description, that is part of a macro.</param>
        /// <param name="detailedDescription">Detailed description.</param>
        /// <param name="tooltipText">Tooltip text.</param>
        public void GetDescription(ICommand command, out MultiLanguageString simpleDescription,
            out MultiLanguageString detailedDescription, out MultiLanguageString tooltipText)
        {
            if (command != null)
            {
                if (command.CommandID == "Common.Delete")
                {
                    // The resource text is a format string; RowName fills its first placeholder.
                    string delDesc = string.Format(NcmGridResource.ItemDeleted, this.m_View.RowName());
                    simpleDescription = delDesc;
                    detailedDescription = delDesc;
                    tooltipText = delDesc;
                    return;
                }
            }

            simpleDescription = new MultiLanguageString(string.Empty);
            detailedDescription = new MultiLanguageString(string.Empty);
            tooltipText = new MultiLanguageString(string.Empty);
        }

        /// <summary>
        /// Method is used to get the undo behavior of the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>Enum indicating the undo status.</returns>
        public TargetUndoBehavior GetUndoBehavior(ICommand command)
        {
            // Undo is not supported, including for the delete command.
            return TargetUndoBehavior.UndoNotSupported;
        }

        /// <summary>
        /// Finds a target that can handle the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>True if target is responsible, false otherwise.</returns>
        public bool IsResponsible(ICommand command)
        {
            bool result = false;

            if (command == null)
            {
                return result;
            }

            if (command.WorkingContext == null || command.WorkingContext.IsDetached)
            {
                return result;
            }

            string cmdId = command.CommandID;

            if (cmdId == "Common.Delete")
            {
                if (this.m_View.HasFocus())
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Overloaded method that updates the visual state of the command - usually called before menu is opened.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="updateUI">The command UI.</param>
        /// <returns>True if successful.</returns>
        public bool UpdateCommandUI(ICommand command, ICommandUIUpdate updateUI)
        {
            if (command == null)
            {
                return false;
            }

            if (command.WorkingContext == null || command.WorkingContext.IsDetached)
            {
                return false;
            }

            // IsResponsible repeats the null and context checks; the command is shown and enabled
            // only when deletion is also allowed.
            bool handled = this.IsResponsible(command) && this.m_View.DeleteSelectionAllowed();

            // A null UI still gets the handled state, but nothing visual is changed.
            if (updateUI == null)
            {
                return handled;
            }

            if (handled)
            {
                updateUI.Visible = true;
                updateUI.Enabled = true;
            }
            else
            {
                updateUI.Visible = false;
                updateUI.Enabled = false;
            }

            return handled;
        }
    }
}
