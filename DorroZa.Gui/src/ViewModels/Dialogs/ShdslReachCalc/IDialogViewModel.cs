/*
 * SHDSL reach plot builder. The user picks an environment, a cable diameter and a colour from the
 * available lists, and AddSeries adds a curve to Plot. Legends lists added series, and
 * RemoveSeries removes them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        IPlotViewModel Plot { get; }
        IList<IEnvironment> AvailableEnvironments { get; }
        IEnvironment SelectedEnvironment { get; set; }
        IList<ICableDiameter> AvailableCableDiameters { get; }
        ICableDiameter SelectedCableDiameter { get; set; }
        IList<Color> AvailableColors { get; }
        Color SelectedColor { get; set; }
        ICommand AddSeries { get; }

        ICommand RemoveSeries { get; }

        ObservableCollection<ILegend> Legends { get; }
    }
}
