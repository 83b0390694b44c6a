/*
 * Creates a port view model from an FRNT service Port and the AggregatePort that holds it.
 */
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface IPortViewModelFactory
    {
        IPortViewModel Create(Port port, AggregatePort parentPort);
    }
}
