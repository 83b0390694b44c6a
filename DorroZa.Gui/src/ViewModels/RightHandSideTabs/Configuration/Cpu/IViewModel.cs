using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu
{
    /// <summary>
    /// Edits CPU limits for a list of devices.
    /// </summary>
    public interface IViewModel
    {
        ObservableCollection<IDeviceModel> Nodes { get; set; }
        ObservableCollection<IDeviceModel> SelectedItems { get; set; }
        bool IsBusy { get; }
        
        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }
        
        ICommand Apply { get; }
        ICommand Remove { get; }

        void AddSelectedTaldeVikNodesToSelection();
        /// <summary>
        /// Checked before AddSelectedTaldeVikNodesToSelection so the add can be offered only when it is
        /// allowed.
        /// </summary>
        bool CanAddSelectedTaldeVikNodesToSelection();
    }
}
