/*
 * Declares the routing hardening view model along with the routing protocols and authentication
 * modes it names. Responses are DeviceWithVlans entries with a selected subset, and the fill group
 * holds a key and a key id.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing
{
    public enum ProtocolName
    {
        RIP = 0,
        OSPF = 1
    }

    public enum ProtocolAuthentication
    {
        NoAuthentication = 0,
        PlainText = 1,
        Md5 = 2
    }

    public interface IViewModel
    {
        ObservableCollection<DeviceWithVlans> Responses { get; set; }
        ObservableCollection<DeviceWithVlans> SelectedEntries { get; }

        bool IsIdle { get; }
        bool IsScanning { get; }
        bool IsApplying { get; }
        bool HasResults { get; }

        ICommand Scan { get; }
        ICommand Clear { get; }
        ICommand Apply { get; }
        ICommand Fill { get; }

        string FillKey { get; set; }
        /// <summary>
        /// Being a byte, the key id ranges from 0 to 255.
        /// </summary>
        byte FillKeyId { get; set; }
        ICommand RemoveSelectedEntries { get; }
    }
}
