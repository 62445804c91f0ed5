// Stand-in for the host's command processor service, loaded by this class name.
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;

namespace Siemens.Automation.CommonServices
{
    /// <summary>
    /// Makes commands and executes each at once through its target.
    /// </summary>
    public sealed class CommandProcessor : DlcBase, ICommandProcessor
    {
        /// <inheritdoc/>
        public ICommand CreateCommand(string commandId)
        {
            if (string.IsNullOrEmpty(commandId))
            {
                throw new ArgumentNullException(nameof(commandId));
            }

            return new Command(commandId) { WorkingContext = WorkingContext };
        }

        /// <summary>
        /// Executes the command through the target set on it (the caller chose it, so IsResponsible, which serves routing, is not asked); without a target the result is Unknown.
        /// </summary>
        public CommandResult Execute(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (command.CommandTarget == null)
            {
                return new CommandResult(CommandReturnCodes.Unknown);
            }

            return command.CommandTarget.Execute(command);
        }

        private sealed class Command : ICommand
        {
            public Command(string commandId)
            {
                CommandID = commandId;
                Arguments = new NameObjectCollection();
                CommandObjects = new List<object>();
            }

            public string CommandID { get; }

            public IWorkingContext WorkingContext { get; set; }

            public NameObjectCollection Arguments { get; set; }

            public ICommandTarget CommandTarget { get; set; }

            public List<object> CommandObjects { get; set; }
        }
    }
}
