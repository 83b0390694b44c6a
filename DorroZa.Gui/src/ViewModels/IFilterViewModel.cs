/*
 * Backs the filter panel with observable filter roots, a command to select a filter and a
 * filtering mode selector.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Gui.ViewModels.Filtering;

namespace DorroZa.Gui.ViewModels
{
    public interface IFilterViewModel
    {
        ObservableCollection<Root> Roots { get; }

        ICommand SelectFilter { get; }

        IFilteringModeSelectorViewModel FilteringModeSelector { get; }
    }
}
