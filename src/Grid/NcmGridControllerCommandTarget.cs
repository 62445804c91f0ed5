/*
 * Routes grid commands to an NcmGridController. Execute checks the command and its working
 * context, switches on the command ID, and calls the matching controller handler. It then calls
 * Store and SetGridLayoutDefaultInputRow in that order, where the handler's result allows it.
 * Descriptions, undo behaviour and UI state are answered without the controller. Because
 * IsResponsible returns false, UpdateCommandUI never makes a command visible.
 */
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
	using System;
	using Siemens.Automation.Basics;
	using Siemens.Automation.CommonServices;
	using Siemens.Welrator.HwConfiguration.Basics.Basics.BaseDefinitions;
	using Siemens.Welrator.HwConfiguration.Basics.BusinessLogic.Base;

    /// <summary>
    /// Implements a default command target with some basic generic commands for the grid. <see cref="ICommandTarget"/>
    /// Available commands:
    /// - SetValue
    /// - AddRow
    /// - Delete
    /// - Store
    /// </summary>
    internal class NcmGridControllerCommandTarget : ICommandTarget
    {
        /// <summary>
        /// Controller that every command case delegates to; the constructor sets it and nothing
        /// replaces it afterwards.
        /// </summary>
        private NcmGridController m_Controller;

        public NcmGridControllerCommandTarget(NcmGridController controller)
        {
            m_Controller = controller;
        }

		#region ICommandTarget
		public String CreateMacro(ICommand command)
        {
            return null;
        }

		public CommandResult Execute(ICommand command)
		{
			// Unknown remains the return code for a null command, a missing or detached working
			// context, or an unrecognised command ID. Only the four known cases set OK.
			CommandResult result = new CommandResult(CommandReturnCodes.Unknown);
			if (command == null)
			{
				return result;
			}
			if (command.WorkingContext == null || command.WorkingContext.IsDetached == true)
			{
				return result;
			}
			String commandValue = command.CommandID;
			switch (commandValue)
			{
				#region case NcmGrid_Cmd_SetValue
				case "NcmGrid_Cmd_SetValue":
					// ReturnValue tells whether the controller accepted the value, while the
					// return code is OK either way. Callers must read ReturnValue to detect a
					// rejected edit.
					result.ReturnValue = false;
					if (this.m_Controller.HandleSetValue(command.Arguments[" NcmGrid_Cmd_AdditionalArgument"]))
					{
						this.m_Controller.Store();
						this.m_Controller.SetGridLayoutDefaultInputRow();
						result.ReturnValue = true;
					}
					result.ReturnCode = CommandReturnCodes.OK;
					break;
				#endregion case NcmGrid_Cmd_SetValue
				case "NcmGrid_Cmd_AddRow":
					// Unlike SetValue and Delete, adding a row stores and resets the input row
					// without checking any handler result.
					this.m_Controller.HandleAddDefault(command.Arguments[" NcmGrid_Cmd_AdditionalArgument"]);
					this.m_Controller.Store();
					this.m_Controller.SetGridLayoutDefaultInputRow();
					result.ReturnCode = CommandReturnCodes.OK;
					result.ReturnValue = true;
					break;
				#region case NcmGrid_Cmd_Delete
				case "NcmGrid_Cmd_Delete":
					// Store and the layout reset run only when the removal succeeded, yet the
					// command reports OK and true in both cases.
					if (this.m_Controller.HandleRemove(command.Arguments[" NcmGrid_Cmd_AdditionalArgument"]))
					{
						this.m_Controller.Store();
						this.m_Controller.SetGridLayoutDefaultInputRow();
					}
					result.ReturnCode = CommandReturnCodes.OK;
					result.ReturnValue = true;
					break;
				#endregion case NcmGrid_Cmd_Delete
				#region case NcmGrid_Cmd_Store
				case "NcmGrid_Cmd_Store":
					// With no argument the controller stores directly. A commit args object first
					// receives the command's working context, then RunCommit runs, and its Store
					// flag decides whether the controller stores. An argument of any other type
					// does nothing but still reports OK.
					if (command.Arguments[" NcmGrid_Cmd_AdditionalArgument"] == null)
					{
						this.m_Controller.Store();
					}
					else
					{
						if (command.Arguments[" NcmGrid_Cmd_AdditionalArgument"] is NcmGridCommitEventArgs)
						{
							NcmGridCommitEventArgs commitEventArgs = command.Arguments[" NcmGrid_Cmd_AdditionalArgument"] as NcmGridCommitEventArgs;
							commitEventArgs.WorkingContext = command.WorkingContext;
							commitEventArgs.RunCommit();
							if (commitEventArgs.Store)
							{
								this.m_Controller.Store();
							}
						}
					}
					result.ReturnCode = CommandReturnCodes.OK;
					result.ReturnValue = true;
					break;
				#endregion case NcmGrid_Cmd_Store
				default:
					break;
			}
			return result;
		}

		public void GetDescription(ICommand command, out MultiLanguageString simpleDescription, out MultiLanguageString detailedDescription, out MultiLanguageString tooltipText)
		{
			// A null command yields empty texts. Otherwise each text is read from a command
			// argument with as String, so a missing or non-string argument passes null into the
			// MultiLanguageString conversion.
			if (command != null)
			{
				simpleDescription = command.Arguments["NcmGrid_Cmd_ArgumentSimpleDescription"] as String;
				detailedDescription = command.Arguments["NcmGrid_Cmd_ArgumentDetailedDescription"] as String;
				tooltipText = command.Arguments[" NcmGrid_Cmd_ArgumentTooltip"] as String;
			}
			else
			{
				simpleDescription = String.Empty;
				detailedDescription = String.Empty;
				tooltipText = String.Empty;
			}
		}

		public TargetUndoBehavior GetUndoBehavior(ICommand command)
		{
			return TargetUndoBehavior.UndoChangesUsingTransaction;
		}

		public bool IsResponsible(ICommand command)
		{
			return false;
		}

		public bool UpdateCommandUI(ICommand command, ICommandUIUpdate updateUI)
		{
			if (command == null)
			{
				return false;
			}

			if (command.WorkingContext == null || command.WorkingContext.IsDetached == true)
			{
				return false;
			}

			// IsResponsible returns false, so when updateUI is given the command is always hidden
			// and disabled.
			bool visible = this.IsResponsible(command);

			if (updateUI == null)
			{
				return visible;
			}

			if (visible == true)
			{
				updateUI.Visible = true;
				updateUI.Enabled = true;
			}
			else
			{
				updateUI.Visible = false;
				updateUI.Enabled = false;
			}

			return visible;
		}
		#endregion ICommandTarget
	}
}
