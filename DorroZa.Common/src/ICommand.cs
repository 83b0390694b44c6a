/*
 * Execute runs a command with a status reporter; the generic form also returns a covariant result.
 */
namespace DorroZa.Common
{
    public interface ICommand : ICommandBase
    {
        void Execute(ICommandStatusReporter commandStatusReporter);
    }
}

namespace DorroZa.Common
{
	public interface ICommand<out T> : ICommandBase
	{
		T Execute(ICommandStatusReporter commandStatusReporter);
	}
}
