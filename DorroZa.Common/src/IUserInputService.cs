/*
 * Exposes the state of the Control modifier as a bool.
 */
namespace DorroZa.Common
{
	public interface IUserInputService
	{
		bool ControlModifier { get; }
	}
}
