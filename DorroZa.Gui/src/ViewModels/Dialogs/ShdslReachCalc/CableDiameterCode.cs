/*
 * Cable diameter choices used as one key for reach data lookup.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public enum CableDiameterCode
    {
        Pe035,
        Pe040,
        Pe050,
        Pe060,
        Pe080,
        Pe140
    }
}
