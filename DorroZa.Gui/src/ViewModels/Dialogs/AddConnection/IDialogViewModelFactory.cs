/*
 * A source and target node yield the two-sided dialog; a single node yields the one-device
 * variant.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(IDeviceNode source, IDeviceNode target);

        IDorroZaDialogViewModel Create(IDeviceNode deviceNode);
    }
}
