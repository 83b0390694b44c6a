/*
 * Creates a coupling view model for the given FRNT port view model.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface ICouplingViewModelFactory
    {
        ICouplingViewModel Create(IPortViewModel port);
    }
}
