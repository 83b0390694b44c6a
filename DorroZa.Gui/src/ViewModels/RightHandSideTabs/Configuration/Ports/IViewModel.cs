/*
 * Groups the Ethernet and SHDSL port configuration view models.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports
{
    public interface IViewModel
    {
        Ethernet.IViewModel Ethernet { get; }
        Shdsl.IViewModel Shdsl { get; }
    }
}
