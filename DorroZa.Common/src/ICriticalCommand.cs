/*
 * Untyped and typed command variants that carry text describing their criticality.
 */
namespace DorroZa.Common
{
	public interface ICriticalCommand : ICommand
	{
		string DescriptionOfCriticality { get; }
	}

	public interface ICriticalCommand<out T> : ICommand<T>
	{
		string DescriptionOfCriticality { get; }
	}
}
