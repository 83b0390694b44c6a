namespace DorroZa.Common
{
    /// <summary>
    /// A null implementation of <see cref="ICommandStatusReporter"/> that will simply discard everything and do nothing.
    /// </summary>
    public class NullCommandStatusReporter : ICommandStatusReporter
    {
        /// <summary>
        /// Reports the progress.
        /// </summary>
        /// <param name="percent">The percent.</param>
        /// <param name="status">The status.</param>
        public void ReportProgress(int percent, string status)
        {
        }
    }
}
