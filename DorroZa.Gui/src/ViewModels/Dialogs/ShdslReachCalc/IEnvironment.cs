/*
 * Pairs a display label with its noise environment code.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface IEnvironment
    {
        string Label { get; }
        EnvironmentCode Code { get; }
    }
}
