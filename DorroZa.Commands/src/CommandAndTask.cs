using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents an association between an (awaited) command instance, and its executing task.
    /// </summary>
    /// <typeparam name="TCommand">The command type.</typeparam>
    public class CommandAndTask<TCommand> where TCommand : ICommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAndTask{T}"/> class.
        /// </summary>
        /// <param name="command">The command instance.</param>
        /// <param name="task">The command's executing task.</param>
        public CommandAndTask(TCommand command, Task task)
        {
            // The task is stored as given; this type neither starts nor awaits it, so callers
            // decide whether it is already running.
            Command = command;
            Task = task;
        }

        /// <summary>
        /// Gets the command instance.
        /// </summary>
        public TCommand Command { get; }

        /// <summary>
        /// Gets the command's executing task.
        /// </summary>
        public Task Task { get; }
    }
}
