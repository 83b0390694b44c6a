using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IDorroZaConnectionViewModelFactory
    {
        /// <summary>
        /// The source must be a DorroZa node, while the target can be any device node.
        /// </summary>
        IDorroZaConnectionViewModel Create(
            IDorroZaConnection connection,
            IDorroZaNodeViewModel source,
            IDeviceNodeViewModel target);
    }
}
