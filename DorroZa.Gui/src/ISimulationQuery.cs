/*
 * Asks, through a single call that returns a bool, whether simulation mode applies.
 */
namespace DorroZa.Gui
{
    public interface ISimulationQuery
    {
        bool QuerySimulationMode();
    }
}
