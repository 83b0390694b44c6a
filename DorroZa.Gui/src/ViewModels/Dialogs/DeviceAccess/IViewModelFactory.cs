/*
 * Builds the credential editor for one project's devices.
 */
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
    public interface IViewModelFactory
    {
        IViewModel Create(IProject project);
    }
}
