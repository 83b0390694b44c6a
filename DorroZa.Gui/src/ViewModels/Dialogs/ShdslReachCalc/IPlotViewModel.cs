/*
 * OxyPlot model plus the controller that handles plot interaction.
 */
using OxyPlot;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface IPlotViewModel
    {
        PlotModel Model { get; }
        IPlotController Controller { get; }
    }
}
