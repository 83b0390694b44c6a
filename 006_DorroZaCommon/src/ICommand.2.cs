namespace DorroZa.Common
{
	/// <summary>
	/// Covariant in T, so a command returning a derived type can be used where a base result type
	/// is expected.
	/// </summary>
	public interface ICommand<out T> : ICommandBase
	{
		T Execute(ICommandStatusReporter commandStatusReporter);
	}
}
