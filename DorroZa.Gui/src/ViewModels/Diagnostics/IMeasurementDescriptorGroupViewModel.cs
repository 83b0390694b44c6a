/*
 * A descriptor group whose children are typed as abstract descriptors, so they can be concrete
 * descriptors or nested groups. It also has a flag for gathering measurements for the group.
 */
using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IMeasurementDescriptorGroupViewModel : IAbstractMeasurementDescriptorViewModel
    {
        bool IsGatheringGroupMeasurements { get; }

        ObservableCollection<IAbstractMeasurementDescriptorViewModel> ChildDescriptors { get; }
    }
}
