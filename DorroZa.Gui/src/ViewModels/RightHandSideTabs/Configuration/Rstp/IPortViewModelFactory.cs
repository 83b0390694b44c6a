/*
 * Builds an RSTP port view model from a port and its aggregate parent port.
 */
using DorroZa.Services.TaldeVik.Stp;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
    public interface IPortViewModelFactory
    {
        IPortViewModel Create(Port port, AggregatePort parentPort);
    }
}
