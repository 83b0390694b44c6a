/*
 * Pairs an OxyPlot plot model with its plot controller.
 */
using OxyPlot;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IPlotViewModel
    {
        PlotModel Model { get; }
        IPlotController Controller { get; }
    }
}
