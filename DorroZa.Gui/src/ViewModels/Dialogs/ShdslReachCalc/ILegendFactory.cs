/*
 * Builds a legend entry from a diameter, an environment and a series.
 */
using OxyPlot.Series;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface ILegendFactory
    {
        ILegend Create(ICableDiameter cableDiameter, IEnvironment environment, LineSeries series);
    }
}
