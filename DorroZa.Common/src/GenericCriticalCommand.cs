using System;
using System.Threading;

namespace DorroZa.Common
{
    /// <summary>
    /// A class that can be used for executing non-cancellable critical commands.
    /// </summary>
    public class GenericCriticalCommand : GenericCommand, ICriticalCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericCriticalCommand"/> class.
        /// </summary>
        /// <param name="description">The description of that that will happen upon cancellation while this command is executing or was executed and has changed a configuration.</param>
        /// <param name="prepare">The prepare function.</param>
        /// <param name="execute">The execute function.</param>
        /// <param name="apply">The apply function.</param>
        /// <param name="exception">The exception function.</param>
        public GenericCriticalCommand(string description, Action prepare = null, Action<ICommandStatusReporter> execute = null, Action apply = null, Action<Exception> exception = null)
            : base(prepare, execute, apply, exception)
        {
            // The description says what would be left behind if the command were cancelled during
            // or after execution.
            DescriptionOfCriticality = description;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericCriticalCommand"/> class.
        /// </summary>
        /// <param name="description">The description of that that will happen upon cancellation while this command is executing or was executed and has changed a configuration.</param>
        /// <param name="prepare">The prepare function.</param>
        /// <param name="execute">The execute function.</param>
        /// <param name="apply">The apply function.</param>
        /// <param name="exception">The exception function.</param>
        public GenericCriticalCommand(string description, Action prepare = null, Action<ICommandStatusReporter, WaitHandle> execute = null, Action apply = null, Action<Exception> exception = null)
            : base(prepare, execute, apply, exception)
        {
            DescriptionOfCriticality = description;
        }

        /// <summary>
        /// Gets the description of criticality.
        /// </summary>
        /// <value>The description of criticality.</value>
        public string DescriptionOfCriticality { get; }
    }

    /// <summary>
    /// A class that can be used for executing non-cancellable critical commands.
    /// </summary>
    /// <typeparam name="T">THe type specified which is returned by the execute part of the critical command.</typeparam>
    public class GenericCriticalCommand<T> : GenericCommand<T>, ICriticalCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericCriticalCommand{T}"/> class.
        /// </summary>
        /// <param name="description">The description of that that will happen upon cancellation while this command is executing or was executed and has changed a configuration.</param>
        /// <param name="prepare">The prepare function.</param>
        /// <param name="execute">The execute function.</param>
        /// <param name="apply">The apply function.</param>
        /// <param name="exception">The exception function.</param>
        public GenericCriticalCommand(string description, Action prepare = null, Func<ICommandStatusReporter, T> execute = null, Action<T> apply = null, Action<Exception> exception = null)
            : base(prepare, execute, apply, exception)
        {
            // Same as the non-generic form, but execute returns a value of type T that is passed
            // on to apply.
            DescriptionOfCriticality = description;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericCriticalCommand{T}"/> class.
        /// </summary>
        /// <param name="description">The description of that that will happen upon cancellation while this command is executing or was executed and has changed a configuration.</param>
        /// <param name="prepare">The prepare function.</param>
        /// <param name="execute">The execute function.</param>
        /// <param name="apply">The apply function.</param>
        /// <param name="exception">The exception function.</param>
        public GenericCriticalCommand(string description, Action prepare = null, Func<ICommandStatusReporter, WaitHandle, T> execute = null, Action<T> apply = null, Action<Exception> exception = null)
            : base(prepare, execute, apply, exception)
        {
            DescriptionOfCriticality = description;
        }

        /// <summary>
        /// Gets the description of criticality.
        /// </summary>
        /// <value>The description of criticality.</value>
        public string DescriptionOfCriticality { get; }
    }
}
