/*
 * Exposes communication data for the selected device, with validity, idle and pause flags.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails
{
    public interface IViewModel
    {
        Data Data { get; }

        bool IsIdle { get; }
        bool IsValid { get; }

        bool IsPaused { get; set; }
    }
}
