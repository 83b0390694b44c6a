/*
 * Builds a display view model for one simulator connection.
 */
using DorroZa.Simulator.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.Simulator
{
    public interface IPhysicalConnectionFactory
    {
        IPhysicalConnection Create(Connection connection);
    }
}
