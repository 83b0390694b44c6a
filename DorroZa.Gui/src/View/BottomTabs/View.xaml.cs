/*
 * Builds the bottom tab strip and, outside the designer, adds a Simulator tab bound to the
 * simulator view model only when the command-line switches request a simulation run.
 */
using Microsoft.Practices.ServiceLocation;
using DorroZa.ApplicationServices;
using DorroZa.Gui.Controls;
using DorroZa.Gui.ViewModels.BottomTabs.Simulator;

namespace DorroZa.Gui.View.BottomTabs
{
    /// <summary>
    ///     Interaction logic for View.xaml
    /// </summary>
    public partial class View
    {
        public View()
        {
            InitializeComponent();

            // In design mode the service locator lookups below are skipped.
            if (GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
                return;

            if (ServiceLocator.Current.GetInstance<ICommandLineSwitches>().RunSimulation)
            {
                var simulator = new DockedTabItem
                {
                    Content = new Simulator.View
                        {
                            DataContext = ServiceLocator.Current.GetInstance<IViewModel>()
                        },
                    Header = "Simulator"
                };
                TabControl.Items.Add(simulator);
            }
        }
    }
}
