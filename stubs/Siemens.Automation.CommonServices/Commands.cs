// Stand-in for the host's command contracts (commands, targets, results, UI update).
using System.Collections.Generic;
using Siemens.Automation.Basics;

namespace Siemens.Automation.CommonServices
{
    /// <summary>
    /// A command made by the command processor and executed by its target.
    /// </summary>
    public interface ICommand
    {
        /// <summary>Gets the command's id.</summary>
        string CommandID { get; }

        /// <summary>Gets or sets the context the command runs in.</summary>
        IWorkingContext WorkingContext { get; set; }

        /// <summary>Gets or sets the command's arguments.</summary>
        NameObjectCollection Arguments { get; set; }

        /// <summary>Gets or sets the target that executes the command.</summary>
        ICommandTarget CommandTarget { get; set; }

        /// <summary>Gets or sets the objects the command works on.</summary>
        List<object> CommandObjects { get; set; }
    }

    /// <summary>
    /// Executes the commands it is responsible for.
    /// </summary>
    public interface ICommandTarget
    {
        /// <summary>Executes the command.</summary>
        CommandResult Execute(ICommand command);
    }

    /// <summary>
    /// Makes and executes commands.
    /// </summary>
    public interface ICommandProcessor
    {
        /// <summary>Makes a command with the given id.</summary>
        ICommand CreateCommand(string commandId);

        /// <summary>Executes the command through its target.</summary>
        CommandResult Execute(ICommand command);
    }

    /// <summary>
    /// The outcome of a command.
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandResult"/> class.
        /// </summary>
        public CommandResult(CommandReturnCodes returnCode)
        {
            ReturnCode = returnCode;
        }

        /// <summary>Gets or sets the return code.</summary>
        public CommandReturnCodes ReturnCode { get; set; }

        /// <summary>Gets or sets the value the command gives back.</summary>
        public object ReturnValue { get; set; }
    }

    /// <summary>
    /// Return codes of commands; the code spells the success code in two ways.
    /// </summary>
    public enum CommandReturnCodes
    {
        /// <summary>Not executed, or the outcome is unknown.</summary>
        Unknown,

        /// <summary>Executed.</summary>
        OK,

        /// <summary>Executed successfully.</summary>
        success,

        /// <summary>Executed.</summary>
        ok
    }

    /// <summary>
    /// How a target's command is undone.
    /// </summary>
    public enum TargetUndoBehavior
    {
        /// <summary>The changes are undone through the transaction.</summary>
        UndoChangesUsingTransaction,

        /// <summary>The command cannot be undone.</summary>
        UndoNotSupported
    }

    /// <summary>
    /// The menu entry or button of a command.
    /// </summary>
    public interface ICommandUIUpdate
    {
        /// <summary>Gets or sets whether it is shown.</summary>
        bool Visible { get; set; }

        /// <summary>Gets or sets whether it can be used.</summary>
        bool Enabled { get; set; }
    }
}
