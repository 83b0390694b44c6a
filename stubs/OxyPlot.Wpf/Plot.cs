// Stands in for OxyPlot.Wpf's Plot and Series (not served on NuGet), as far as
// OxyPlotBindableSeriesBehavior uses them: a plot control holding a collection of series elements.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();
    }

    public class Series : FrameworkElement
    {
    }
}
