/*
 * Device node view model with change notification. It exposes the device's IP, hostname, location
 * and chassis ID formatted as a MAC address. It also carries flags for newly detected devices, IP
 * conflicts and whether hostname and location are shown.
 */
using System.ComponentModel;
using System.Windows;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IDeviceNodeViewModel : INetworkNodeViewModel, INotifyPropertyChanged
    {
        bool IsNewlyDetected { get; }
        bool IPConflict { get; }
        string LldpChassisIdAsMAC { get; }
        string Location { get; }
        bool ShowHostnameAndLocation { get; }
        string Hostname { get; }
        string IPAddress { get; }
    }
}
