namespace DorroZa.Common
{
    /// <summary>
    /// Execution reports status through the supplied reporter.
    /// </summary>
    public interface ICommand : ICommandBase
    {
        void Execute(ICommandStatusReporter commandStatusReporter);
    }
}
