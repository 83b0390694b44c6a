/*
 * Creates a MAC filter port for a given connection mode.
 */
using DorroZa.Services.TaldeVik.Fdb;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IPortFactory
    {
        IPort Create(ConnectionMode connectionMode);
    }
}
