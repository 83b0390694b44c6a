/*
 * Builds the configuration manager for one network.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(INetwork network);
    }
}
