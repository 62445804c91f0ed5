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
        /// Executes the command through its target when the target is responsible for it; otherwise the result is Unknown.
        /// </summary>
        public CommandResult Execute(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (command.CommandTarget == null || !command.CommandTarget.IsResponsible(command))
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
