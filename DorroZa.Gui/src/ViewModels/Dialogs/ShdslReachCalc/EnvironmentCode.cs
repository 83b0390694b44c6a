/*
 * Noise levels that, together with cable diameter, key a reach data set.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public enum EnvironmentCode
    {
        NoNoise,
        LightNoise,
        MediumNoise
    }
}
