/*
 * Groups the right-hand tab view models, from selected device to CLI, with a flag that tells
 * whether to show the CLI tab.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs
{
    public interface IViewModel
    {
        SelectedDevice.IViewModel SelectedDevice { get; }
        BasicSetup.IViewModel BasicSetup { get; }
        FirmwareUpgrade.IViewModel FirmwareUpgrade { get; }
        Configuration.IViewModel Configuration { get; }
        Security.IViewModel Security { get; }
        Cli.IViewModel Cli { get; }
        bool ShowCli { get; }
    }
}
