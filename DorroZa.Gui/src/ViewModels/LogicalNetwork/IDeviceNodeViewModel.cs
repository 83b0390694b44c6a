/*
 * Node view model whose Model is re-declared with the narrower IDeviceNode type.
 */
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork {
    public interface IDeviceNodeViewModel : INodeViewModel {
        new IDeviceNode Model { get; }
    }
}
