/*
 * Describes the view model for one connection between a source and a target device. It holds an
 * image and a label for each end, the port associations, a remove command, and a signal-strength
 * fetch that can be awaited and cancelled.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public interface IConnectionViewModel
    {
        ImageSource SourceDeviceImage { get; }
        ImageSource TargetDeviceImage { get; }
        string SourceDeviceLabel { get; }
        string TargetDeviceLabel { get; }
        ObservableCollection<IPortAssociationViewModel> PortAssociations { get; }
        ICommand RemoveConnection { get; }
        Task GetSignalStrengthsAsync(CancellationToken cancellationToken);
    }
}
