/*
 * One plotted curve: its colour, cable diameter, environment and OxyPlot LineSeries, with a
 * settable selection flag.
 */
using System.Windows.Media;
using OxyPlot.Series;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface ILegend
    {
        Color Color { get; }
        ICableDiameter CableDiameter { get; }
        IEnvironment Environment { get; }
        LineSeries Series { get; }
        bool IsSelected { get; set; }
    }
}
