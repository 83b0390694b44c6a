/*
 * Builds the copy dialog for one source and one target vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigCopy
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(IVendorDeviceNode sourceNode, IVendorDeviceNode targetNode);
    }
}
