/*
 * Needs the original node, the replacement node and the project settings to build the replacement
 * dialog.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.Replace
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(IVendorDeviceNode originalNode, IVendorDeviceNode newNode, IProjectSettings projectSettings);
    }
}
