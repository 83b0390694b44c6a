using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// The lax and bus topologies check the same devices by different rules.
    /// </summary>
    public interface ITopologyFactory
    {
        ITopology CreateLaxTopology(ObservableCollection<IDeviceViewModel> devices);
        ITopology CreateBusTopology(ObservableCollection<IDeviceViewModel> devices);
    }
}
