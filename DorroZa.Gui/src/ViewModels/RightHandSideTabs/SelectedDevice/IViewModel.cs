/*
 * Exposes the current selected-device view model and whether one exists.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice
{
    public interface IViewModel
    {
        ISelectedViewModel Selected { get; }
        bool HasSelection { get; }
    }
}
