/*
 * Pairs a display label with its cable diameter code.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface ICableDiameter
    {
        string Label { get; }
        CableDiameterCode Code { get; }
    }
}
