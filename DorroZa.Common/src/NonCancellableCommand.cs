namespace DorroZa.Common
{
    /// <summary>
    /// Class that can be used as base class by commands that cannot be cancelled. Just override DoExecute (and optionally DoPrepare and DoApply) and your code will
    /// be invoked as needed, cancellation notifications will just be ignored.
    /// </summary>
    public abstract class NonCancellableCommand : ICommand
    {
        /// <summary>
        /// Sub-method that gets called when the actual command execution takes place. This method is called on the worker thread.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter, used for displaying finer grained status update.</param>
        protected abstract void DoExecute(ICommandStatusReporter commandStatusReporter);

        /// <summary>
        /// Performs preparations for the subsequent execution. This method will be called on the caller's thread.
        /// </summary>
        public void Prepare()
        {
            // Prepare, Execute and Apply only forward to the Do* methods. Subclasses cannot change
            // the cancellation members, which always report false.
            DoPrepare();
        }

        /// <summary>
        /// Called to execute the command in a worker thread given the specified command status reporter for reporting status.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        public void Execute(ICommandStatusReporter commandStatusReporter)
        {
            DoExecute(commandStatusReporter);
        }

        /// <summary>
        /// Synchronizes the command execution, if any. This method will be called on the caller's thread.
        /// </summary>
        public void Apply()
        {
            DoApply();
        }

        /// <summary>
        /// Sub-method that gets called in preparation of the command execution. This method is called on the main thread.
        /// </summary>
        protected virtual void DoPrepare()
        {
        }
        
        /// <summary>
        /// Sub-method that gets called when the command has executed and results should be applied. This method is called on the main thread.
        /// </summary>
        protected virtual void DoApply()
        {
        }

        /// <summary>
        /// Cancels the command prior or during execution. This method will be called on the caller's thread.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Checks if the command execution has been cancelled. This method will be called on worker threads.
        /// </summary>
        /// <value><c>true</c> if cancelled; otherwise, <c>false</c>.</value>
        public bool IsCancelled => false;

        /// <summary>
        /// Gets a value indicating whether this command can be cancelled or not.
        /// </summary>
        /// <value><c>true</c> if cancellable; otherwise, <c>false</c>.</value>
        public bool IsCancellable => false;
    }
}
