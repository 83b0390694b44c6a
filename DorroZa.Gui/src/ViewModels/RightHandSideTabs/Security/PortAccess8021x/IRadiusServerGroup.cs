/*
 * A RADIUS group entry holds its member servers and a text form of them in ServersAsString.
 */
using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public interface IRadiusServerGroup : IRadiusSettingsEntry
    {
        ObservableCollection<IRadiusServer> Servers { get; set; }
        string ServersAsString { get; }
    }
}
